namespace ObdaRix.Presentation;

/// <summary>What the action bar or a key asks of a taken capture.</summary>
public enum CaptureCommand { Close, Copy, CopyText, Save, SaveAs, Pin, Share }
