namespace ObdaRix.Domain;

/// <summary> A direction a window is moved in from the keyboard. </summary>
public enum MoveDirection { Left, Right, Up, Down }
