/*
 * Turns catalog keys into the labels, captions, reasons and messages of a settings screen,
 * including its advanced section, by wrapping one TextCatalog and exposing each text as a property
 * or method. Parameterless properties look their key up through text.Get on every read. Most
 * methods that take names, codecs or numbers pass them to text.Format in the order written,
 * leaving placement and number rendering to the catalog. No value is cached, so the class holds no
 * state beyond the catalog reference it is given. Option picks between a bare name and a dashed
 * name-with-reason, and CodecName defers to the catalog's codec naming with this class's Lossless
 * text as its second argument.
 */
using ObdaRix.Domain;

namespace ObdaRix.Text
{
    public sealed class SettingsText
    {
        /// <summary>
        /// The only state: set once by the constructor and read by every member. The constructor
        /// does not check it, so a null catalog surfaces as an exception at the first text read,
        /// not at construction.
        /// </summary>
        private readonly TextCatalog text;

        public SettingsText(TextCatalog text) => this.text = text;

        /// <summary>
        /// Each expression-bodied property reruns its lookup on every access, so callers get
        /// whatever the catalog returns at that moment. Storing one of these strings in a field
        /// freezes that text.
        /// </summary>
        public string Title => text.Get("common.settings");
        public string General => text.Get("settings.general");
        public string Advanced => text.Get("settings.advanced");
        /// <summary>
        /// Sound and Camera read the same keys as ShellText.Sound and ShellText.Camera, so editing
        /// either catalog entry changes both the settings tab and the shell menu.
        /// </summary>
        public string Sound => text.Get("sound.switchTitle");
        public string Camera => text.Get("camera.tabTitle");
        public string About => text.Get("settings.about");
        /// <summary>
        /// The title is the single Format argument for this key. It is not checked here, so a null
        /// title reaches the catalog unchanged.
        /// </summary>
        public string MoreInformationAbout(string title) => text.Format("win.settings.moreInformationAbout", title);
        public string OpenAtStartup => text.Get("win.settings.openAtStartup");
        public string StartupTurnedOffInWindows => text.Get("win.settings.startupTurnedOff");
        public string StartupNotTurnedOn => text.Get("win.settings.startupNotTurnedOn");
        public string StartupNotTurnedOff => text.Get("win.settings.startupNotTurnedOff");
        public string OpenStartupSettings => text.Get("win.settings.openStartupApps");
        public string KeyboardMouse => text.Get("win.settings.keyboardMouse");
        public string KeyboardMouseFooter => text.Get("win.settings.keyboardMouseFooter");
        public string OpenFailed => text.Get("win.settings.openFailed");
        public string CheckForUpdates => text.Get("common.checkForUpdates");
        public string NoDisplays => text.Get("win.settings.noDisplays");
        public string ArrangeDisplays => text.Get("common.arrangeDisplays");
        public string ArrangeCaption => text.Get("win.settings.arrangeCaption");
        public string Resolution => text.Get("settings.resolution");
        public string ChangeSize => text.Get("win.settings.changeSize");
        public string AddDisplay => text.Get("settings.addDisplay");
        public string ForgetDisplay => text.Get("settings.forgetDisplay");
        public string ForgetMessage => text.Get("win.settings.forgetMessage");
        public string Forget => text.Get("common.forget");
        public string Connection => text.Get("settings.connection");
        public string PreferThunderbolt => text.Get("settings.preferThunderbolt");
        public string PreferThunderboltCaption => text.Get("settings.preferThunderboltCaption");
        public string AllowNetwork => text.Get("settings.allowNetwork");
        public string AllowNetworkCaption => text.Get("settings.allowNetworkCaption");
        public string AllowWiFi => text.Get("settings.allowWiFi");
        public string AllowWiFiCaption => text.Get("settings.allowWiFiCaption");
        /// <summary>
        /// PreferredConnection and Transport read keys under the advanced prefix even though they
        /// sit among the connection texts; the order of members here does not decide which catalog
        /// section a text comes from.
        /// </summary>
        public string PreferredConnection => text.Get("advanced.preferredConnection");
        public string Transport => text.Get("advanced.transport");
        public string DisplayLabel => text.Get("role.display");
        public string Cancel => text.Get("common.cancel");
        public string Off => text.Get("common.off");
        public string PlaySoundOn => text.Get("sound.outputTitle");
        public string SoundCaption => text.Get("win.sound.outputCaption");
        public string PcHasNoSoundOutput => text.Get("win.sound.noOutput");
        public string CameraCaption => text.Get("win.camera.caption");
        public string NotConnectedReason => text.Get("sound.reasonNotConnected");
        public string NeedsUpdateReason => text.Get("sound.reasonDisplayNeedsUpdate");
        public string CannotPlayReason => text.Get("sound.reasonCannotPlay");
        public string NoCameraReason => text.Get("camera.reasonNoCamera");
        public string CameraUnsupportedReason => text.Get("camera.reasonUnsupported");

        /// <summary>
        /// Only a null reason returns displayName untouched; any other reason goes to the
        /// format.dashed pattern with the name first and the reason second. For example,
        /// Option("Desk", null) yields "Desk", while a non-null reason yields the catalog's dashed
        /// form of both values, with the separator decided by that catalog entry.
        /// </summary>
        public string Option(string displayName, string unavailableBecause) =>
            unavailableBecause == null ? displayName : text.Format("format.dashed", displayName, unavailableBecause);

        public string SoundCannotPlay(string displayName) => text.Format("sound.cannotPlay", displayName);
        public string SoundNeedsUpdate(string displayName) => text.Format("sound.displayNeedsUpdate", displayName);
        public string SoundMuted(string displayName) => text.Format("sound.muted", displayName);
        public string SoundPlaysWhenConnected(string displayName) => text.Format("sound.playsWhenConnected", displayName);
        /// <summary>
        /// The build number is passed as a long, not as a preformatted string, so digit grouping
        /// and other number rendering depend on how the catalog formats its arguments.
        /// </summary>
        public string Version(string version, long build) => text.Format("about.version", version, build);
        public string VersionOn(string displayName) => text.Format("advanced.versionOn", displayName);
        public string ForgetTitle(string displayName) => text.Format("settings.forgetTitle", displayName);

        public string AdvancedHeader => text.Get("advanced.header");
        public string Encoding => text.Get("advanced.encoding");
        public string Encoder => text.Get("advanced.encoder");
        public string EncoderCaption => text.Get("advanced.encoderCaption");
        public string Automatic => text.Get("common.automatic");
        public string Lossless => text.Get("advanced.lossless");
        public string Hevc => text.Get("advanced.hevc");
        public string H264 => text.Get("advanced.h264");
        public string Bc7 => text.Get("advanced.bc7");
        public string Colour => text.Get("advanced.colour");
        public string ColourStandard => text.Get("advanced.colourStandard");
        public string ColourFull => text.Get("advanced.colourFull");
        public string ColourCaption => text.Get("advanced.colourCaption");
        public string FrameRateCap => text.Get("advanced.frameRateCap");
        public string BitRateLimit => text.Get("advanced.bitRateLimit");
        public string CompressedLevelsOnly => text.Get("advanced.compressedLevelsOnly");
        public string LowLatency => text.Get("advanced.lowLatency");
        public string LowLatencyCaption => text.Get("advanced.lowLatencyCaption");
        public string KeepsMotionSmooth => text.Get("advanced.keepsMotionSmooth");
        public string KeepsMotionSmoothCaption => text.Get("win.advanced.keepsMotionSmoothCaption");
        public string Encryption => text.Get("advanced.encryption");
        public string EncryptConnections => text.Get("advanced.encryptConnections");
        public string EncryptCaption => text.Get("win.advanced.encryptCaption");
        public string EncryptFailed => text.Get("win.advanced.encryptFailed");
        public string ForgetTrustedDisplays => text.Get("advanced.forgetTrustedDisplays");
        public string ForgetTrustedDisplaysTitle => text.Get("advanced.forgetTrustedDisplaysTitle");
        public string ForgetTrustedDisplaysMessage => text.Get("win.advanced.forgetTrustedDisplaysMessage");
        public string TrustedDisplaysForgotten => text.Get("win.advanced.trustedDisplaysForgotten");
        public string ForgetTrustedFailed => text.Get("win.advanced.forgetTrustedFailed");
        public string ResetFailed => text.Get("win.advanced.resetFailed");
        public string Diagnostics => text.Get("advanced.diagnostics");
        public string DiagnosticsCaption => text.Get("win.advanced.diagnosticsCaption");
        public string StatisticsOverlay => text.Get("advanced.statisticsOverlay");
        public string ExportDiagnostics => text.Get("advanced.exportDiagnostics");
        public string ExportMessage => text.Get("win.advanced.exportMessage");
        public string ExportFailed => text.Get("win.advanced.exportFailed");
        public string ShowLogs => text.Get("win.advanced.showLogs");
        public string LogLevel => text.Get("advanced.logLevel");
        public string LogStandard => text.Get("common.standard");
        public string LogDetailed => text.Get("advanced.logDetailed");
        public string ResetToDefaults => text.Get("advanced.resetToDefaults");
        public string ResetAll => text.Get("advanced.resetAll");
        public string ResetAllTitle => text.Get("advanced.resetAllTitle");
        public string ResetAllMessage => text.Get("advanced.resetAllMessage");
        public string Reset => text.Get("common.reset");
        public string DiagnosticsFileName => text.Get("mobile.settings.archiveFileName");
        public string AwaitingDisplay => text.Get("advanced.awaitingDisplay");
        public string ColourEveryLevel => text.Get("advanced.colourEveryLevel");
        public string ColourWhenStill => text.Get("advanced.colourWhenStill");
        /// <summary>
        /// ColourManualCodec takes an encoder name that is already text; a caller holding a
        /// CodecKind can produce it with CodecName at the end of this class.
        /// </summary>
        public string ColourManualCodec(string encoder) => text.Format("advanced.colourManualCodec", encoder);
        public string ColourDisplayCannot(string displayName) => text.Format("advanced.colourDisplayCannot", displayName);
        public string ColourLinkTooSlow => text.Get("advanced.colourLinkTooSlow");
        public string ColourPcCannot => text.Get("win.advanced.colourPcCannot");
        /// <summary>
        /// In the two-argument formats, Bc7NotOffered and CodecDisplay pass displayName first and
        /// codec second, so swapping them at a call site puts each value into the other's
        /// placeholder.
        /// </summary>
        public string Bc7NotOffered(string displayName, string codec) => text.Format("advanced.bc7NotOffered", displayName, codec);
        public string Bc7LinkTooSlow(string codec) => text.Format("advanced.bc7LinkTooSlow", codec);
        public string Bc7ComputerTooSlow(string codec) => text.Format("win.advanced.bc7ComputerTooSlow", codec);
        public string Bc7FullNotCarried(string codec) => text.Format("advanced.bc7FullNotCarried", codec);
        public string CodecThisPc(string codec) => text.Format("win.advanced.codecThisPc", codec);
        public string CodecDisplay(string displayName, string codec) => text.Format("win.advanced.codecDisplay", displayName, codec);
        public string Bc7DisplayCannot(string displayName) => text.Format("win.advanced.bc7DisplayCannot", displayName);
        public string Bc7LinkSlow => text.Get("win.advanced.bc7LinkSlow");
        public string Bc7PcSlow => text.Get("win.advanced.bc7PcSlow");
        public string GraphicsCard => text.Get("win.advanced.graphicsCard");
        public string GraphicsCardCaption => text.Get("win.advanced.graphicsCardCaption");
        public string EncoderInstead(string codec) => text.Format("win.advanced.encoderInstead", codec);
        /// <summary>
        /// The chosen encoder comes first and the codec second. Both are plain strings, so nothing
        /// here checks that they differ or that either one is set.
        /// </summary>
        public string EncoderDidNotStart(string chosen, string codec) => text.Format("win.advanced.encoderDidNotStart", chosen, codec);
        public string ThunderboltNotOnDevice => text.Get("win.advanced.thunderboltNotOnDevice");

        /// <summary>
        /// Hands the catalog's codec naming the Lossless text from this class as its second
        /// argument. StatisticsText.Encoding passes the statistics.raw text in that position
        /// instead, so the same CodecKind can be labelled differently in settings and in
        /// statistics.
        /// </summary>
        public string CodecName(CodecKind codec) => text.CodecName(codec, Lossless);
    }
}
