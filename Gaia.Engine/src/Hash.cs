namespace Gaia.Engine
{
	public static class Hash
	{
		/// <summary>
		/// Folds value into a running hash, for example hash = Hash.Value(hash, x) from a start of 17.
		/// </summary>
		public static int Value<T>(int hash, T value)
		{
			return unchecked(hash * 31 + value.GetHashCode());
		}
	}
}
