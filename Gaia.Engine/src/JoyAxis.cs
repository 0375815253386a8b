namespace Gaia.Engine
{
	/// <summary>
	/// Gamepad axes.
	/// </summary>
	public enum JoyAxis
	{
		LeftX,
		LeftY,
		RightX,
		RightY,
		TriggerLeft,
		TriggerRight,
	}
}
