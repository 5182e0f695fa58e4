/*
 * Keyboard input as one of three events: key down, key up or text.
 */
namespace ObdaRix.Domain
{
	public abstract record KeyboardEvent
	{
		/// <summary>
		/// Private, so only these nested records can derive.
		/// </summary>
		private KeyboardEvent () { }

		public sealed record KeyDown (ushort Usage, bool CapsLock) : KeyboardEvent;
		public sealed record KeyUp (ushort Usage) : KeyboardEvent;
		public sealed record Text (string Value) : KeyboardEvent;
	}
}
