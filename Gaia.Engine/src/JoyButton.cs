namespace Gaia.Engine
{
	/// <summary>
	/// Gamepad buttons.
	/// </summary>
	public enum JoyButton
	{
		A,
		B,
		X,
		Y,
		Back,
		Start,
		LeftShoulder,
		RightShoulder,
	}
}
