namespace Gaia.Engine
{
	/// <summary>
	/// Keys by position; the values are SDL2 scancodes.
	/// </summary>
	public enum KeyCode
	{
		F = 9,
		L = 15,
		N = 17,
		Q = 20,
		Y = 28,
		Alpha1 = 30,
		Alpha2 = 31,
		Alpha3 = 32,
		Alpha4 = 33,
		Alpha5 = 34,
		Alpha6 = 35,
		Alpha7 = 36,
		Alpha8 = 37,
		Alpha9 = 38,
		Alpha0 = 39,
		Return = 40,
		/// <summary>
		/// The main Enter key, the same as Return.
		/// </summary>
		Enter = Return,
		Escape = 41,
		Backspace = 42,
		Tab = 43,
		Grave = 53,
		F11 = 68,
		Right = 79,
		Left = 80,
		Shift = 225,
		Alt = 226,
		ShiftRight = 229,
		AltRight = 230,
	}
}
