namespace ObdaRix.Presentation;
/// <summary>The four stages of the email sign-in card.</summary>
public enum SignInStage { Methods, Email, Code, SignedIn }
