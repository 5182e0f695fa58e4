/*
 * Enumerations for the onboarding flows, the steps within them, and the Pro introduction's licence
 * states.
 */
namespace ObdaRix.Application;

public enum OnboardingFlow
{
    FirstRun,
    AddDisplay,
    ProIntroduction
}

public enum OnboardingStep
{
    Welcome,
    Connect,
    SpeedTest,
    Camera,
    ProTour,
    Account,
    Done
}

public enum ProIntroductionState
{
    Trial,
    Pro,
    Ended
}
