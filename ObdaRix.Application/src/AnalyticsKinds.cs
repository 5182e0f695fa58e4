namespace ObdaRix.Application;

/// <summary>The screens whose appearing is counted.</summary>
public enum AnalyticsScreen
{
    StatusMenu,
    SettingsGeneral,
    SettingsDisplay,
    SettingsSound,
    SettingsCamera,
    SettingsConnection,
    SettingsAccount,
    SettingsToolbox,
    SettingsAdvanced,
    SettingsAbout,
    Acknowledgements,
    Paywall,
    LicenceCheck,
    SignIn,
    ScreenshotEditor,
    Recording,
    Transfers,
}

/// <summary>The codec a stream used, with whether the BC7 tile layer ran over it.</summary>
public enum AnalyticsEncoding
{
    Raw,
    H264,
    Hevc,
    H264Bc7,
    HevcBc7,
}

/// <summary>A count of frames, bucketed.</summary>
public enum FrameCountBucket
{
    None,
    UpToTen,
    UpToHundred,
    UpToThousand,
    OverThousand,
}

/// <summary>A frame rate, bucketed.</summary>
public enum FrameRateBucket
{
    Under20,
    From20To30,
    From30To45,
    From45To55,
    AtLeast55,
}

/// <summary>The markup tools whose first use on a capture is counted.</summary>
public enum AnnotationTool
{
    Arrow,
    Text,
    Rectangle,
    Oval,
    Line,
    Pencil,
    Highlighter,
    Pixelate,
    Steps,
}

/// <summary>What was done with a finished capture or recording.</summary>
public enum CaptureActionKind
{
    Save,
    Copy,
    Share,
    Drag,
    Text,
    Cancel,
    LastCapture,
    SaveRecording,
    SaveGif,
    CopyRecording,
    ShareRecording,
    CloseRecordingCard,
}

/// <summary>What a notice asked the person to look at.</summary>
public enum AttentionKind
{
    /// <summary>A cable to the display became available.</summary>
    CableAvailable,
}

/// <summary>What a display decodes, as the BC7 plan counts it.</summary>
public enum Bc7DisplayClass
{
    NoHardwareDecode,
    H264,
    BoxedH264,
    Hevc,
}

/// <summary>What made the app ask a display for its files.</summary>
public enum FilesAskTrigger
{
    SwitchTurnedOn,
    AskAgain,
}

/// <summary>Where a codec cannot be used.</summary>
public enum CodecBlock
{
    /// <summary>The display does not decode it.</summary>
    Display,
    /// <summary>This computer has no encoder for it.</summary>
    ThisPc,
}
