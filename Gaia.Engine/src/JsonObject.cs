using System;
using System.Collections.Generic;

namespace Gaia.Engine
{
	/// <summary>
	/// String-keyed JSON values, kept in insertion order so they are written back in that order.
	/// </summary>
	public class JsonObject
	{
		private OrderedDictionary<string, object> values = new OrderedDictionary<string, object>();

		public int Count { get { return values.Count; } }

		public IEnumerable<KeyValuePair<string, object>> Values { get { return values; } }

		/// <summary>
		/// Setting an existing key replaces its value in place.
		/// </summary>
		public void Set(string key, object value)
		{
			values[key] = value;
		}

		/// <summary>
		/// Returns default(T) for a missing key or a null value.
		/// </summary>
		public T Get<T>(string key)
		{
			return Get(key, default(T));
		}

		public T Get<T>(string key, T defaultValue)
		{
			return TryGet(key, out T value) ? value : defaultValue;
		}

		/// <summary>
		/// Numbers are converted to T, so an int value reads as a float.
		/// </summary>
		public bool TryGet<T>(string key, out T value)
		{
			if (!values.TryGetValue(key, out var obj) || obj == null)
			{
				value = default(T);
				return false;
			}
			value = obj is T t ? t : (T)Convert.ChangeType(obj, typeof(T));
			return true;
		}
	}
}
