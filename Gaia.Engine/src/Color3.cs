namespace Gaia.Engine
{
	/// <summary>
	/// One byte per channel, 0 to 255, and no alpha channel.
	/// </summary>
	public struct Color3
	{
		public byte R;
		public byte G;
		public byte B;
	}
}
