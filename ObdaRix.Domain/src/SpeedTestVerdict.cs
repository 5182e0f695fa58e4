namespace ObdaRix.Domain;

/// <summary> How a test of the connection's speed came out. </summary>
public enum SpeedTestVerdict { Excellent, Good, Slow }
