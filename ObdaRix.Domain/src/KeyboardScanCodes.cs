namespace ObdaRix.Domain;

using System.Collections.Generic;

/// <summary>
/// The Windows scan code of the key that a HID keyboard usage names, and the reverse. A usage that
/// is not in the table has no scan code.
/// </summary>
/// <remarks>
/// The scan codes are Windows' one-byte set 1. Each one is marked as extended where the key
/// needs it.
/// </remarks>
public static class KeyboardScanCodes
{
	/// <summary>The HID usages of caps lock and of the left and right control keys.</summary>
	public const ushort CapsLockUsage = 0x39, LeftControlUsage = 0xE0, RightControlUsage = 0xE4;

	/// <summary>The code of the key the usage names, or <c>null</c> when there is none.</summary>
	public static ScanCode? Of (ushort usage) => Table.TryGetValue (usage, out ScanCode code) ? code : null;

	/// <summary>The usage whose scan code is the given one, or <c>null</c> when there is none.</summary>
	public static ushort? UsageOf (ScanCode code) => Usages.TryGetValue (code, out ushort usage) ? usage : null;

	/// <summary>Whether the usage is a keyboard modifier.</summary>
	public static bool IsModifier (ushort usage) => usage is >= 0xE0 and <= 0xE7;

	/// <summary>
	/// The table's entries keyed by their codes, with <see cref="CapsLock"/> mapped to
	/// <see cref="CapsLockUsage"/>. Where several usages share a code, the first one wins.
	/// </summary>
	private static Dictionary<ScanCode, ushort> Reverse ()
	{
		// Caps lock goes in first so that it wins over any table entry sharing its code.
		Dictionary<ScanCode, ushort> usages = new ()
		{
			[CapsLock] = CapsLockUsage
		};

		// TryAdd keeps the first usage for a code; for example usages 0x31 and 0x32 both map to
		// 0x2B, and 0x31 is kept.
		foreach ((ushort usage, ScanCode code) in Table) usages.TryAdd (code, usage);
		return usages;
	}

	/// <summary>The table from HID usages to scan codes, built from runs of consecutive usages.</summary>
	private static Dictionary<ushort, ScanCode> Build ()
	{
		Dictionary<ushort, ScanCode> table = [];

		// Each run covers consecutive usages, so a code's place in its list fixes its usage: here
		// 0x04 maps to 0x1E and 0x05 to 0x30.
		Run (0x04, false, [0x1E, 0x30, 0x2E, 0x20, 0x12, 0x21, 0x22, 0x23, 0x17, 0x24, 0x25, 0x26, 0x32, 0x31, 0x18, 0x19, 0x10, 0x13, 0x1F, 0x14, 0x16, 0x2F, 0x11, 0x2D, 0x15, 0x2C]);
		Run (0x1E, false, [0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x1C, 0x01, 0x0E, 0x0F, 0x39, 0x0C, 0x0D, 0x1A, 0x1B, 0x2B, 0x2B, 0x27, 0x28, 0x29, 0x33, 0x34, 0x35]);
		Run (0x3A, false, [0x3B, 0x3C, 0x3D, 0x3E, 0x3F, 0x40, 0x41, 0x42, 0x43, 0x44, 0x57, 0x58]);
		Run (0x46, true, [0x37]);
		Run (0x47, false, [0x46, 0x45]);
		// These keys share codes with keypad keys and differ from them only by the extended flag.
		Run (0x49, true, [0x52, 0x47, 0x49, 0x53, 0x4F, 0x51, 0x4D, 0x4B, 0x50, 0x48, 0x45, 0x35]);
		Run (0x55, false, [0x37, 0x4A, 0x4E]);
		Run (0x58, true, [0x1C]);
		Run (0x59, false, [0x4F, 0x50, 0x51, 0x4B, 0x4C, 0x4D, 0x47, 0x48, 0x49, 0x52, 0x53, 0x56]);
		Run (0x65, true, [0x5D]);
		Run (0x67, false, [0x59, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6A, 0x6B, 0x6C, 0x6D, 0x6E, 0x76]);
		Run (0x85, false, [0x7E]);
		Run (0x87, false, [0x73, 0x70, 0x7D, 0x79, 0x7B]);
		Run (0x90, false, [0x72, 0x71]);
		// Left and right modifiers alternate between plain and extended runs, so usages 0xE0 to
		// 0xE7 split into several runs.
		Run (0xE0, false, [0x1D, 0x2A, 0x38]);
		Run (0xE3, true, [0x5B, 0x1D]);
		Run (0xE5, false, [0x36]);
		Run (0xE6, true, [0x38, 0x5C]);

		return table;

		// Adds a run of table entries: consecutive usages from the first one, each with its code and the run's extended flag.
		void Run (ushort firstUsage, bool extended, ushort[] codes)
		{
			for (int offset = 0; offset < codes.Length; offset++)
				table[(ushort) (firstUsage + offset)] = new ScanCode (codes[offset], extended);
		}
	}

	/// <summary>
	/// Declared before the fields that read it, since static fields initialize in text order and
	/// LeftControl and Usages need the table built.
	/// </summary>
	private static readonly Dictionary<ushort, ScanCode> Table = Build ();

	/// <summary>The scan code of the caps lock key.</summary>
	public static readonly ScanCode CapsLock = new (0x3A, false);

	/// <summary>The scan code of the left control key.</summary>
	public static readonly ScanCode LeftControl = Table[0xE0];

	/// <summary>Each scan code's usage.</summary>
	private static readonly Dictionary<ScanCode, ushort> Usages = Reverse ();
}
