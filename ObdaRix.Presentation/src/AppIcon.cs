using ObdaRix.Application;

namespace ObdaRix.Presentation;

/// One application's icon: a bitmap that arrives after the list that names it.
public class AppIcon : Observable
{
    public AppIcon(string name, int size)
    {
        Name = name;
        Dip = size;
        Loaded = Task.CompletedTask;
    }

    public string Name { get; }
    public double Dip { get; }
    /// The glyph stands in for the whole of an icon that cannot be read.
    public double FallbackGlyphSize => Dip * 0.75;
    /// Null while the icon is read, and for one nobody could read.
    public StillPicture? Image { get; private set; }
    public bool HasImage => Image is not null;
    /// <summary>
    /// Also true for an icon that could not be read, so the glyph stays in place of a failed read.
    /// </summary>
    public bool ShowsFallback => Image is null;
    /// An icon of an application that is not installed is shown faded.
    public double Fade => isInstalled ? 1.0 : 0.4;

    /// What the installed check found; until it comes back the icon is
    /// shown as installed.
    private bool isInstalled = true;

    /// Finishes with the icon of this one.
    public Task Loaded { get; internal set; }

    /// <summary>
    /// One raise covers all three, since HasImage and ShowsFallback are read from Image and would
    /// otherwise keep their old values in bindings.
    /// </summary>
    internal void Show(StillPicture? picture)
    {
        Image = picture;
        Raise(nameof(Image), nameof(HasImage), nameof(ShowsFallback));
    }

    /// <summary>
    /// Only Fade is raised: the flag is private and nothing else reads it, so an unchanged answer
    /// raises nothing.
    /// </summary>
    internal void ShowInstalled(bool installed) => Set(ref isInstalled, installed, nameof(Fade));
}
