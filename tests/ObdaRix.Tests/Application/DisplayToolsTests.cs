using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Wire;
using static ObdaRix.Tests.Application.Fakes;
using DesktopControlState = ObdaRix.Wire.DesktopControlState;
using PixelLayout = ObdaRix.Domain.PixelLayout;
using StagePresentationState = ObdaRix.Wire.StagePresentationState;

namespace ObdaRix.Tests.Application;

/// <summary>The Pro tools a connected display offers: its files in File Explorer, picture in picture and control from this PC.</summary>
public sealed class DisplayToolsTests
{
    /// <summary>Pro, files switched on, and Studio streaming and sharing its home folder.</summary>
    private static Rig SharingFiles()
    {
        var rig = new Rig().Start().Pro();
        rig.Files.SetShowsDisplayFiles(true);
        rig.Stream("files");
        return SharesHome(rig);
    }

    /// <summary>Studio shares its home folder over the files channel.</summary>
    private static Rig SharesHome(Rig rig)
    {
        rig.Engine.Say(new FilesSharingState("on"));
        rig.FilesChannels.Opened[^1].Listener.Opened(Rig.Studio, Rig.Key(2));
        rig.FilesChannels.Say(new FilesAccessState("allowed", 7, [new FileRoot(1, "home", "Home", 1_000_000, 500_000)]));
        return rig;
    }

    [Fact]
    public void A_sharing_display_appears_in_File_Explorer_with_its_folders_listed_from_it()
    {
        var rig = SharingFiles();
        var listing = new Listing(FileLocation.RootFolder(1));

        rig.Roots.Connected[Rig.Studio].Listener.List(Rig.Studio, listing);
        var asked = rig.FilesChannels.Sent.OfType<FilesRequest>().Single(request => request.Op == "list");
        rig.FilesChannels.Say(new FilesReply(asked.Id, "ok", [new FileItem(11, "Notes.txt", "file", 12, 0, 0, "djE=")]));

        Assert.Equal("Studio", rig.Roots.Connected[Rig.Studio].Name);
        Assert.Equal([new FileRootFolder(1, "Home", false)], rig.Roots.Shown[Rig.Studio]);
        Assert.Equal((1, "Notes.txt"), (asked.Root, Assert.Single(listing.Entries!).Name));
        Assert.Equal(DisplayFilesState.Available, rig.Files.Current.Single().State);
        Assert.True(rig.Files.Reveal(Rig.Studio).Result);
    }

    [Fact]
    public void An_upload_waiting_for_its_display_shows_as_a_transfer_until_it_is_cancelled()
    {
        var rig = SharingFiles();
        IReadOnlyList<FileTransferRow> rows = [];
        rig.Files.TransfersChanged += (published, _) => rows = published;
        rig.Sessions.Disconnect(Rig.Studio);
        var upload = new Upload(FileLocation.RootFolder(1), "Photo.jpg", 4096);

        rig.Roots.Connected[Rig.Studio].Listener.Upload(Rig.Studio, upload);
        rig.Clock.Advance(TimeSpan.FromMilliseconds(250));
        var row = Assert.Single(rows);
        Assert.Equal(("Photo.jpg", "Studio", FileTransferState.WaitingForDisplay), (row.Name, row.DisplayName, row.State));
        rig.Files.Prioritize(row.Id, true);
        Assert.False(rows.Single().IsPrioritized);

        rig.Files.Cancel(row.Id);
        rig.Clock.Advance(TimeSpan.FromMilliseconds(250));

        Assert.Equal(SyncRootFailure.CancelledByPerson, upload.Failure);
        Assert.Empty(rows);
    }

    [Fact]
    public void Beside_a_raw_picture_files_get_what_the_link_leaves_after_frames_of_four_bytes_a_pixel()
    {
        var rig = new Rig(measured: false) { Offers = [new FormatOffer("raw", "bgra")] };
        var twelveGigabits = BitRate.GigabitsPerSecond(12);
        rig.Known.Save(new KnownDisplay(Rig.Studio, "Studio", false, [Rig.Fast with { SustainedRate = twelveGigabits, BurstRate = twelveGigabits }]));
        rig.Start().Pro().Files.SetShowsDisplayFiles(true);
        rig.Find();
        rig.Answer("files");
        rig.MeasureLink(12_000);
        rig.Accept();
        SharesHome(rig);

        rig.Roots.Connected[Rig.Studio].Listener.Upload(Rig.Studio, new Upload(FileLocation.RootFolder(1), "Photo.jpg", 4096));
        rig.Play(12);

        // 70 % of 12 Gbit/s, less 2560x1600 BGRA frames at 32 bits a pixel, 60 a second.
        Assert.Equal((CodecKind.Raw, PixelLayout.Bgra), (rig.Picture.Codec, rig.Picture.Layout));
        Assert.Contains(rig.Log.Lines, line => line.EndsWith("content at 32 of 536 Mbit/s, unanswered"));
    }

    [Fact]
    public void The_shortcut_toggles_a_display_between_full_screen_and_picture_in_picture()
    {
        var rig = new Rig().Start().Pro().Stream("pictureInPicture");

        rig.WindowKeys.Press(WindowShortcutRow.PictureInPicture, ShortcutKeys.Of(WindowShortcutRow.PictureInPicture).First());
        rig.Engine.Say(new StagePresentationState("pictureInPicture"));
        Assert.True(rig.Desktop.Targets.Single().ShowsPictureInPicture);
        rig.Windows.TogglePictureInPicture(null);

        Assert.Equal(["pictureInPicture", "fullScreen"], rig.Engine.SentOf<StagePresentationRequest>().Select(request => request.Presentation));
    }

    [Fact]
    public void Controlling_a_display_takes_this_PC_keyboard_and_mouse_until_toggled_off()
    {
        var rig = new Rig().Start().Pro().Stream("desktopControl");

        rig.Windows.ToggleControl(null);
        rig.Engine.Say(new DesktopControlState("needsPermission"));
        rig.Engine.Say(new DesktopControlState("active"));
        Assert.NotNull(rig.DesktopInput.Taker);
        Assert.True(rig.Desktop.Targets.Single().IsControlled);

        rig.Windows.ToggleControl(null);

        Assert.Equal([true, false], rig.Engine.SentOf<DesktopControlRequest>().Select(request => request.Active));
        Assert.Null(rig.DesktopInput.Taker);
        Assert.False(rig.Desktop.Targets.Single().IsControlled);
    }

    private sealed class Listing(FileLocation folder) : IFolderListing
    {
        public FileLocation Folder => folder;
        public IReadOnlyList<FileEntry>? Entries { get; private set; }
        public void Complete(IReadOnlyList<FileEntry> entries) => Entries = entries;
        public void Fail(SyncRootFailure failure) { }
    }

    private sealed class Upload(FileLocation parent, string name, ulong size) : IFileUpload
    {
        public SyncRootFailure? Failure { get; private set; }
        public FileLocation Parent => parent;
        public string Name => name;
        public bool IsFolder => false;
        public ulong Size => size;
        public DateTimeOffset Modified => DateTimeOffset.UnixEpoch;
        public ulong? Replaces => null;
        public int Read(ulong offset, Span<byte> into) => 0;
        public bool Complete(FileEntry item, string stored) => true;
        public void Fail(SyncRootFailure failure) => Failure = failure;
    }
}
