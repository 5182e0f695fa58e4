namespace ObdaRix.Domain;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The keys currently held down, in the order they were pressed, and the one among them that may
/// auto-repeat.
/// </summary>
/// <remarks>
/// The key that may auto-repeat is the ordinary key pressed last. Modifiers are held but never
/// repeat. Releasing the repeating key leaves no key repeating, even while other ordinary keys are
/// still held.
/// </remarks>
public sealed class HeldKeys
{
	/// <summary>The key that may auto-repeat, or <c>null</c> when there is none.</summary>
	public ushort? Repeating { get; private set; }

	/// <summary>Records a key down. A key already held is not recorded twice, but an ordinary key still becomes the repeating one.</summary>
	public void Press (ushort usage)
	{
		// A repeated press keeps the key's first place in the press order, so release order stays
		// by first press.
		if (!held.Contains (usage)) held.Add (usage);
		// Pressing a modifier leaves the current repeating key as it is.
		if (!KeyboardScanCodes.IsModifier (usage)) Repeating = usage;
	}

	/// <summary>Whether the key is held down.</summary>
	public bool Holds (ushort usage) => held.Contains (usage);

	/// <summary>Releases the key, returning whether it was held.</summary>
	public bool Release (ushort usage)
	{
		// Cleared before removal so that releasing any key that is repeating stops repeats, even
		// if it was not recorded as held.
		if (Repeating == usage) Repeating = null;
		return held.Remove (usage);
	}

	/// <summary>
	/// Releases every held key and returns them: the ordinary keys first, then the modifiers, each
	/// group in press order.
	/// </summary>
	public IReadOnlyList<ushort> ReleaseAll ()
	{
		// Modifiers come last so that ordinary keys are released while the modifiers that shaped
		// them are still down.
		List<ushort> released = [.. held.Where (usage => !KeyboardScanCodes.IsModifier (usage)), .. held.Where (KeyboardScanCodes.IsModifier)];

		held.Clear ();
		Repeating = null;
		return released;
	}

	// Usages in press order.
	private readonly List<ushort> held = [];
}
