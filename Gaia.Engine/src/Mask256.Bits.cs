namespace Gaia.Engine
{
public unsafe partial struct Mask256
{
	/// <summary>
	/// Bit index lives in word index / 64 at position index % 64.
	/// </summary>
	public void Set(int index, bool value)
	{
		if (value)
			flags[index >> 6] |= 1UL << (index & 63);
		else
			flags[index >> 6] &= ~(1UL << (index & 63));
	}

	public bool IsSet(int index)
	{
		return (flags[index >> 6] & (1UL << (index & 63))) != 0;
	}

	/// <summary>
	/// True when every bit set in mask is also set here.
	/// </summary>
	public bool Contains(ref Mask256 mask)
	{
		for (int i = 0; i < 4; i++)
		{
			if ((flags[i] & mask.flags[i]) != mask.flags[i])
				return false;
		}
		return true;
	}
}

}
