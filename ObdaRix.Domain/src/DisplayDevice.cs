namespace ObdaRix.Domain;

/// <summary>
/// What kind of device the display is.
/// </summary>
public enum DisplayDevice { Mac, IPad, IPhone }
