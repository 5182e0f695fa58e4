namespace ObdaRix.Presentation;
/// <summary>
/// Visual tone for an inline link-button.
/// </summary>
public enum LinkTone { Neutral, Positive, Warning, Active }
