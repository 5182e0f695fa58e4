/*
 * Exposes the Pro tour's localized strings as read-only properties over a TextCatalog passed in
 * through the primary constructor. Each property looks up its key with Get on every read, so
 * nothing is cached and a catalog change shows up on the next read. PencilReady alone fills a
 * value into a formatted entry. The class holds no state of its own besides the catalog.
 */
using ObdaRix.Domain;

namespace ObdaRix.Text;

/// <summary>
/// The Pro tour's steps: their titles and captions, and the notices shown on a step that needs a obdarix.
/// </summary>
public sealed class ProTourText(TextCatalog text)
{
    public string Title => text.Get("proTour.titleWindows");
    public string Files => text.Get("proTour.filesWindows");
    public string FilesCaption => text.Get("proTour.filesCaptionWindows");
    public string PictureInPicture => text.Get("proTour.pictureKey");
    public string PictureInPictureCaption => text.Get("proTour.pictureInPictureCaption");
    public string Control => text.Get("proTour.controlWindows");
    public string ControlCaption => text.Get("proTour.controlCaptionWindows");
    public string SleepAndWake => text.Get("proTour.sleepAndWakeWindows");
    public string SleepAndWakeCaption => text.Get("proTour.sleepAndWakeCaptionWindows");
    public string SignInScreen => text.Get("win.proTour.signInScreen");
    public string SignInScreenCaption => text.Get("win.proTour.signInScreenCaption");
    public string WindowManagement => text.Get("proTour.windowManagementWindows");
    public string WindowManagementCaption => text.Get("proTour.windowsCaptionWindows");
    /// <summary>
    /// Workspaces and Pencil reuse keys owned by other sections (the workspaces group title and the
    /// mobile touch pencil section), so editing those catalog entries changes this tour's text as
    /// well.
    /// </summary>
    public string Workspaces => text.Get("workspaces.groupTitle");
    public string WorkspacesCaption => text.Get("proTour.workspacesCaption");
    public string Screenshots => text.Get("proTour.screenshotsWindows");
    public string ScreenshotsCaption => text.Get("proTour.screenshotsCaption");
    public string Pencil => text.Get("mobile.touch.pencilSection");
    public string PencilCaption => text.Get("proTour.pencilCaption");
    /// <summary>
    /// The display name is the only argument to the format entry, so the entry's text decides where
    /// the name appears.
    /// </summary>
    public string PencilReady(string display) => text.Format("proTour.pencilReady", display);

    public string NeedsPicture => text.Get("proTour.needsPicture");
    public string NeedsDisplay => text.Get("proTour.needsDisplay");
    public string NeedsMacDisplay => text.Get("proTour.needsMacDisplay");
    public string NeedsMacAsDisplay => text.Get("proTour.needsMacAsDisplay");
    public string NeedsPencilDisplay => text.Get("proTour.needsPencilDisplay");
    public string TryIt => text.Get("proTour.tryItWindows");
    public string TurnOn => text.Get("proTour.turnOnWindows");
    public string TakeScreenshot => text.Get("proTour.takeScreenshotWindows");
    /// <summary>
    /// Like Record, TrialEnded and MoveKey below read keys from other sections (screenshots,
    /// proIntroduction, settings), so these are shared entries rather than tour-only text.
    /// </summary>
    public string Record => text.Get("screenshots.record");
    public string Footnote => text.Get("proTour.footnoteWindows");
    public string TrialEnded => text.Get("proIntroduction.trialEnded");
    public string MoveKey => text.Get("settings.moveQuestionButton");
    public string SnapKey => text.Get("proTour.snapKey");
    public string CaptureKey => text.Get("proTour.captureKey");
}
