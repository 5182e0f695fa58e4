namespace ObdaRix.Text;

/// <summary>
/// One piece of third-party software: what it is, the licence it is used
/// under, and the notice that licence asks us to carry, quoted in the app.
/// </summary>
public sealed record Acknowledgement(string Component, string Licence, string Notice);

/// <summary>
/// The text of the about window: the app's name, checking for updates, and
/// the acknowledgements to the software the app is built from.
/// </summary>
public sealed class AboutText(TextCatalog text)
{
    /// <summary>
    /// Each property reads the catalogue afresh on every access, so the text follows whatever the
    /// catalogue holds at that moment; nothing is cached here.
    /// </summary>
    public string AppName => text.Get("app.name");
    public string Website => text.Get("about.website");
    public string Copyright => text.Get("about.copyright");

    public string CheckingForUpdates => text.Get("about.checking");
    public string UpToDate => text.Get("about.upToDate");
    public string UpdateCheckFailed => text.Get("about.checkFailed");
    public string UpdatesOff => text.Get("about.updatesOff");

    /// <summary>
    /// This and the acknowledgement keys sit under the "win." prefix while their neighbours do not,
    /// so renaming keys has to keep both forms as they stand.
    /// </summary>
    public string UpdateAvailable => text.Get("win.about.updateAvailable");
    /// <summary>
    /// The version string is passed straight into the catalogue's format, for example "Version 2.4
    /// is available" from "2.4".
    /// </summary>
    public string VersionAvailable(string version) => text.Format("notice.versionAvailable", version);
    public string UpdateNow => text.Get("about.updateNow");

    public string AcknowledgementsButton => text.Get("about.acknowledgementsButton");
    public string AcknowledgementsTitle => text.Get("about.acknowledgements");
    public string AcknowledgementsIntro => text.Get("about.acknowledgementsIntro");

    public string LeaveReview => text.Get("win.reviewPrompt.leaveReview");
    public string Done => text.Get("common.done");

    /// <summary>
    /// Each component with its licence and notice; a component's notice is
    /// found under its own key with "Notice" appended.
    /// </summary>
    public IReadOnlyList<Acknowledgement> Acknowledgements =>
    [
        Entry("win.about.iddSample",      "win.about.msplLicense"),
        Entry("win.about.libsodium",      "win.about.iscLicense"),
        Entry("win.about.lz4",            "win.about.bsd2License"),
        Entry("win.about.winSparkle",     "about.mitLicense"),
        Entry("win.about.nvenc",          "about.mitLicense"),
        Entry("win.about.expat",          "about.mitLicense"),
        Entry("win.about.openssl",        "win.about.opensslLicense"),
        Entry("win.about.ed25519",        "win.about.zlibLicense"),
        Entry("win.about.notifyIcon",     "about.mitLicense"),
        Entry("win.about.win2d",          "about.mitLicense"),
        Entry("win.about.dotnet",         "about.mitLicense"),
        Entry("win.about.webView2",       "win.about.bsd3License"),
        Entry("win.about.tesseract",      "win.about.apacheLicense"),
        Entry("win.about.tesseractOcr",   "win.about.apacheLicense"),
        Entry("win.about.leptonica",      "win.about.bsd2License"),
        Entry("win.about.zlib",           "win.about.zlibLicense"),
        Entry("win.about.libpng",         "win.about.libpngLicense"),
        Entry("win.about.libjpegTurbo",   "win.about.libjpegLicense"),
        Entry("win.about.libtiff",        "win.about.libtiffLicense"),
        Entry("win.about.liblzma",        "win.about.publicDomain"),
        Entry("win.about.runtimeNotices", "win.about.variousLicenses"),
    ];

    /// <summary>
    /// The notice key is the component key with "Notice" appended, so "win.about.lz4" reads its
    /// notice from "win.about.lz4Notice"; a new entry needs both keys in the catalogue. Several
    /// components share one licence key, and the list is rebuilt on every read.
    /// </summary>
    private Acknowledgement Entry(string component, string licence) =>
        new(text.Get(component), text.Get(licence), text.Get(component + "Notice"));
}
