/*
 * Holds 256 flag bits in four ulongs; ToString prints bit 0 first.
 */
namespace Gaia.Engine
{
public unsafe partial struct Mask256
{
	private fixed ulong flags[4];

	public override string ToString()
	{
		string str = string.Empty;
		for (int i = 0; i < 256; i++)
		{
			str += (IsSet(i) ? '1' : '0');
		}
		return str;
	}
}

}
