/*
 * Builds the sound dialog's state from a computer status and turns a user's choice into a media
 * call. Show asks the media for every named sound and marks which one is on or starting. It then
 * rebuilds the option list, with Off first, and picks the caption. Choose reads the option list
 * that Show produced, so Show must have run for a choice to take effect.
 */
using System.Collections.Generic;
using System.Linq;
using ObdaRix.Domain;
using ObdaRix.Application;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

// One choice in the sound dialog. A null display means Off.
public sealed record SoundOption(InstallationId? Display, string Title, bool IsEnabled, bool IsSelected);

// The sound dialog: one choice for Off and one for every display's sound, with a display
// that cannot play showing its reason in its option.
public sealed class SoundSettingsViewModel : Observable
{
    private readonly SettingsText text;
    private readonly DisplayMedia media;
    private IReadOnlyList<SoundOption> options;
    private string caption;
    private bool isBusy;

    public SoundSettingsViewModel(SettingsText text, DisplayMedia media)
    {
        this.text = text;
        this.media = media;
        options = [];
        caption = text.SoundCaption;
    }

    public IReadOnlyList<SoundOption> Options
    {
        get => options;
        private set => Set(ref options, value);
    }

    public string Caption
    {
        get => caption;
        private set => Set(ref caption, value);
    }

    public bool IsBusy
    {
        get => isBusy;
        private set => Set(ref isBusy, value);
    }

    // The caption is the first line any sound has to say, starting with the one that is
    // playing or starting.
    public void Show(ComputerStatus status)
    {
        // When no sound is on or starting, FirstOrDefault returns a default tuple with a null
        // sound, and the Off option is selected.
        IReadOnlyList<(string Name, DisplaySound Sound)> all = media.NamedSounds(status);
        (string Name, DisplaySound Sound) playing =
            all.FirstOrDefault(entry => entry.Sound.Fact is SoundFact.On or SoundFact.Starting);
        // This is set before the options are built because the Off entry and Option read the busy
        // field. While any sound is starting, every option is disabled.
        IsBusy = all.Any(entry => entry.Sound.Fact is SoundFact.Starting);

        List<SoundOption> next = [new(null, text.Off, !isBusy, playing.Sound is null)];
        next.AddRange(all.Select(entry => Option(entry.Name, entry.Sound, entry.Sound == playing.Sound)));
        // Records compare by value, so Options is reassigned only when some option actually
        // differs.
        if (!options.SequenceEqual(next))
        {
            Options = next;
        }

        // The playing sound is tried first and appears again in all. That is harmless, since only
        // the first non-null line is taken.
        IEnumerable<(string Name, DisplaySound Sound)> shown = playing.Sound is null
            ? all
            : all.Prepend(playing);
        Caption = shown.Select(entry => Line(entry.Sound, entry.Name)).FirstOrDefault(line => line is not null)
            ?? text.SoundCaption;
    }

    public void Choose(InstallationId? display)
    {
        InstallationId? chosen = options.FirstOrDefault(option => option.IsSelected)?.Display;
        // Returns when the display is already selected, or when no enabled option carries it, so a
        // disabled or unlisted display does nothing.
        if (display == chosen || options.All(option => option.Display != display || !option.IsEnabled))
        {
            return;
        }

        // Choosing a display turns its sound on. Choosing Off (null) turns off the selected
        // display's sound, and nothing happens when none is selected.
        if (display is InstallationId installation)
        {
            media.ChooseSound(installation, true);
        }
        else if (chosen is InstallationId previous)
        {
            media.ChooseSound(previous, false);
        }
    }

    private SoundOption Option(string name, DisplaySound sound, bool isSelected)
    {
        string? reason = UnavailableReason(sound.Fact);
        // PcHasNoOutput gives no reason text, yet it still disables the option; the caption
        // explains it instead.
        bool enabled = reason is null && sound.Fact is not
            SoundFact.Unavailable { Reason: SoundUnavailableReason.PcHasNoOutput };
        return new SoundOption(sound.Display, text.Option(name, reason), enabled && !isBusy, isSelected);
    }

    private string? UnavailableReason(SoundFact fact) => fact switch
    {
        SoundFact.NotConnected => text.NotConnectedReason,
        SoundFact.Unavailable { Reason: SoundUnavailableReason.DisplayNeedsUpdate } => text.NeedsUpdateReason,
        SoundFact.Unavailable { Reason: SoundUnavailableReason.DisplayCannotPlay } => text.CannotPlayReason,
        _ => null,
    };

    // What a sound has to say, if anything.
    private string? Line(DisplaySound sound, string name) => sound.Fact switch
    {
        SoundFact.Unavailable { Reason: SoundUnavailableReason.PcHasNoOutput } => text.PcHasNoSoundOutput,
        SoundFact.Unavailable { Reason: SoundUnavailableReason.DisplayNeedsUpdate } => text.SoundNeedsUpdate(name),
        SoundFact.Unavailable => text.SoundCannotPlay(name),
        SoundFact.On when sound.IsDisplayMuted => text.SoundMuted(name),
        SoundFact.NotConnected { IsSwitchedOn: true } => text.SoundPlaysWhenConnected(name),
        _ => null,
    };
}
