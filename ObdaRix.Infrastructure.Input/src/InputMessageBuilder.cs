using System.Collections.Generic;

using ObdaRix.Application;

using ObdaRix.Domain;



using ObdaRix.Infrastructure.Input.Native;



namespace ObdaRix.Infrastructure.Input;



/// <summary>

/// Turns pointer, wheel, pen and touch updates into input messages. It tracks held buttons, the

/// pen and touch contacts per display, so one display cannot break into input another holds:

/// <see cref="Forget"/> drops that state when its release can no longer be delivered

/// </summary>

/// <remarks>

/// It has no lock of its own: callers serialize access to it, as <see cref="InputPoster"/> does

/// </remarks>



internal sealed class InputMessageBuilder
{
	/// <summary>
	/// Ten touch slots; the slot index doubles as the injected pointer id and as a bit in the
	/// per-frame masks, so it has to stay below 32.
	/// </summary>
	private const int capacity = 10;

	private readonly SdInputMessage[] batch = new SdInputMessage[capacity];
	private readonly ContactSlot?[] slots = new ContactSlot?[capacity];

	private int buttonsDown;
	private InstallationId? buttonsHolder;
	private InstallationId? penHolder;
	private bool penInRange, penDown;


	/// <summary>

	/// Whether a button, the pen or a touch contact is currently held

	/// </summary>

	public bool Holding => buttonsDown != 0 || penInRange || Array.Exists(slots, slot => slot.HasValue);



	/// <summary>

	/// Drops the state of held buttons, the pen and touch contacts, when the input that began it

	/// can no longer be delivered its release

	/// </summary>

	public void Forget()
	{
		buttonsDown = 0;
		penHolder = buttonsHolder = null;
		penDown = penInRange = false;

		Array.Clear(slots);
	}



	/// <summary>

	/// Builds the messages of a pointer update: a press, a release, or else a plain move,

	/// in one batch
	/// </summary>

	/// <param name="display">The display the update came from</param>
	/// <param name="update">The pointer update</param>
	/// <param name="time">System time of the input in milliseconds, 0 if unknown</param>
	public ReadOnlySpan<SdInputMessage> Pointer(
		InstallationId display, PointerUpdate update, uint time)
	{
		// While another display holds a button, this display's pointer is dropped, moves included.
		if (HeldByOther(display))
			return ReadOnlySpan<SdInputMessage>.Empty;



		// Relative updates go as kind 11 and absolute ones as kind 3; the press, release and move
		// below all share that kind.
		uint kind = update.Relative ? 11u : 3u;

		int count = 0;



		if (update.Pressed is { } pressed)
		{
			batch[count++] = Message(
				kind, Button(pressed), update.X, update.Y,
				1u, time);

			// A bit per button, indexed by the enum value: with Right at 1, a right press sets bit
			// 1, giving 0b10.
			buttonsDown |= 1 << (int)pressed;
		}



		// A release is only sent for a button this builder saw go down, so a stray up never
		// reaches the target.
		if (update.Released is { } released && (buttonsDown & (1 << (int)released)) != 0)
		{
			batch[count++] = Message(
				kind, Button(released), update.X, update.Y,
				2u, time);

			buttonsDown &= ~(1 << (int)released);
		}



		// With no button sent, the update still moves the pointer.
		if (count == 0)
			batch[count++] = Message(kind, 0, update.X, update.Y, 0u, time);



		// The holder follows the last display to touch a button, and it is cleared once every
		// button is up.
		buttonsHolder = buttonsDown != 0 ? display : null;



		return batch.AsSpan(0, count);
	}



	/// <summary>

	/// Builds the message of a wheel movement, unless another display holds a button

	/// </summary>

	public ReadOnlySpan<SdInputMessage> Wheel(InstallationId display, WheelDelta delta)
	{
		if (delta is { Vertical: 0, Horizontal: 0 } || HeldByOther(display))
			return ReadOnlySpan<SdInputMessage>.Empty;



		batch[0] = Message(
			4u, 0,
			delta.Horizontal, delta.Vertical, 0, 0);



		return batch.AsSpan(0, 1);
	}



	/// <summary>

	/// Builds the message of a pen update, unless the pen is in range for another display.

	/// Pressure is only sent while the pen is in contact, and nothing is sent while the pen

	/// stays out of range

	/// </summary>

	public ReadOnlySpan<SdInputMessage> Pen(
		InstallationId display, PenUpdate update, uint time)
	{
		// While this display's pen is out of range, any display may take the pen.
		if (penInRange && penHolder != display)
			return ReadOnlySpan<SdInputMessage>.Empty;



		bool contact = update.State.HasFlag(PenState.InContact);

		bool inRange = contact || update.State.HasFlag(PenState.InRange);



		uint flags = 0;



		if (update.State.HasFlag(PenState.Cancelled))
		{
			// A switched pen is lifted (up flag only when it was down) and leaves range this
			// update, whatever its other flags say.
			flags |= 32u | (penDown ? 2u : 0);

			inRange = contact = false;

		}
		else
		{
			flags |= Transition(contact, penDown);

			flags |= inRange ? 4u : 0;
			flags |= update.State.HasFlag(PenState.Barrel) ? 8u : 0;
			flags |= update.State.HasFlag(PenState.Eraser) ? 16u : 0;
		}



		// Taken before the state below is overwritten, so the update that leaves range still sends
		// one last message.
		bool wasInRange = penInRange || penDown;



		penDown = contact;
		penInRange = inRange;



		penHolder = inRange ? display : null;

		if (!inRange && !wasInRange)
			return ReadOnlySpan<SdInputMessage>.Empty;



		PenInjection injection = PenUnits.Injection(update.Pose);



		batch[0] = Message(
			1u, 0, (int)Math.Floor(update.X), (int)Math.Floor(update.Y), flags, time);



		// Pressure is zeroed while hovering, even when the pose reports some.
		batch[0].Pressure = contact ? injection.Pressure : 0;

		batch[0].TiltX = injection.TiltX;

		batch[0].TiltY = injection.TiltY;
		batch[0].Rotation = injection.Rotation;



		return batch.AsSpan(0, 1);
	}



	/// <summary>

	/// Builds the messages of a touch frame: each contact of the display takes a slot while it

	/// is down, contacts the display no longer mentions are lifted and cancelled, and contacts

	/// held by other displays are repeated so the frame stays complete

	/// </summary>

	public ReadOnlySpan<SdInputMessage> Touch(
		InstallationId display, IReadOnlyList<TouchContact> contacts)
	{
		int count = 0, mentioned = 0, used = 0;



		foreach (var contact in contacts)
		{
			int contactId = contact.Id;



			// Ids outside 0..9 are dropped, and so is a repeat of an id within the same frame,
			// since the first mention already claimed its bit.
			int bit = contactId is >= 0 and < capacity ? 1 << contact.Id : 0;
			if (bit == 0 || (mentioned & bit) != 0)
				continue;



			mentioned |= bit;



			int slot = SlotOf(display, contact.Id);
			bool held = slot >= 0;

			bool live = contact.InContact && !contact.Cancelled;



			if (!held)
			{
				// A contact that is not held and not down has nothing to release, so it takes no
				// slot.
				if (!live)
					continue;

				// Every slot is taken, by held contacts or by this frame, so the contact is
				// dropped.
				if ((slot = FreeSlot(used)) < 0)
					continue;
			}



			uint flags = Transition(live, held) | (live ? 4u : 0)
				| (contact.Cancelled ? 32u : 0);



			batch[count++] = Message(
				2u, (uint)slot, contact.X, contact.Y, flags, 0);



			// Marks the slot as used in this frame, so FreeSlot cannot hand it to another new
			// contact in the same frame.
			used |= 1 << slot;



			slots[slot] = live ? new(display, contact.Id, contact.X, contact.Y) : null;
		}



		// Contacts of this display that the frame no longer mentions are lifted and cancelled

		for (int slot = 0; slot < capacity; slot++)
		{
			// Held contacts of this display that the frame did not mention.
			if (slots[slot] is not { Display: var owner, Contact: var contactId } || owner != display)
				continue;



			if ((mentioned & (1 << contactId)) == 0)
			{
				// 34 is up (2) plus cancel (32), sent at the last known position.
				batch[count++] = Message(
					2u, (uint)slot, slots[slot]!.Value.X, slots[slot]!.Value.Y,
					34u, 0);



				slots[slot] = null;
			}
		}



		// Contacts still held by other displays are repeated, so the frame keeps them down

		for (int slot = 0; slot < capacity && count > 0; slot++)
		{
			// This loop only runs when the frame already has a message, so an empty frame does not
			// replay other displays' contacts.
			if (slots[slot] is not {} claim || claim.Display == display)
				continue;



			batch[count++] = Message(
				2u, (uint)slot, claim.X, claim.Y, 4u, 0);
		}



		// Only the last message ends the frame: the others are marked as followed by more

		for (int at = 0; at < count - 1; at++)
			batch[at].Flags |= 64u;



		return batch.AsSpan(0, count);
	}



	// Whether another display holds a pressed button

	private bool HeldByOther(InstallationId display) => buttonsDown != 0 && buttonsHolder != display;



	/// <summary>

	/// The slot that holds this contact of the display, or -1 when it holds none

	/// </summary>

	private int SlotOf(InstallationId display, int contact)
	{
		for (int at = 0; at < capacity; at++)
			if (slots[at] is { Display: var owner, Contact: var id } && owner == display && id == contact)
				return at;



		return -1;
	}



	/// <summary>

	/// An unused slot for a new contact, skipping the ones taken by this frame, or -1
	/// </summary>

	private int FreeSlot(int used)
	{
		for (int at = 0; at < capacity; at++)
			if (slots[at] is null && (used & (1 << at)) == 0)
				return at;



		return -1;
	}



	private static uint Button(PointerButton button) => button switch
	{
		PointerButton.Primary => 0u,
		PointerButton.Secondary => 1u,
		PointerButton.Middle => 2u,
		PointerButton.Back => 3u,
		_ => 4u
	};



	/// <summary>

	/// The down or up flag of a transition—neither of them if unchanged

	/// </summary>

	private static uint Transition(bool contact, bool wasDown) =>
		contact == wasDown ? 0u : contact ? 1u : 2u;



	private static SdInputMessage Message(
		uint kind, uint pointerId, int x, int y, uint flags, uint time) => new()
	{
		Magic = 0x50494453u,
		Version = 0x00010007u,
		Kind = kind,
		PointerId = pointerId,
		Flags = flags,
		X = x, Y = y,
		Time = time
	};



	private readonly record struct ContactSlot(InstallationId Display, int Contact, int X, int Y);
}
