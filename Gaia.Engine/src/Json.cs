/*
 * Parses JSON text into JsonObject and JsonArray trees by recursive descent and writes them back
 * as tab-indented text. Parsing shares static state: str holds the text, index is the cursor each
 * Parse method advances, and builder collects tokens, so parse and write calls must not overlap,
 * for example from different threads. ParseValue dispatches on the next character to objects,
 * arrays, strings, numbers or the words true, false and null, and numbers become a boxed int or
 * float. Writing walks the tree through AppendValue, AppendObject and AppendArray into the same
 * builder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;


namespace Gaia.Engine
{
	/// <summary>
	/// This is a simple Json reading and writing class.
	/// Json objects are read into JsonObject and JsonArray instances.
	/// Values can be accessed on these using the typical . and [] notation
	/// For example rootObject.Get<JsonArray>("someArray")[0].Get<JsonObject>("name").Get<string>("value");
	/// If you'd rather just convert the json to native C# classes
	/// please use a serializer like Newtonsoft.Json.
	/// </summary>
	public static class Json
	{
		static int index;
		static string str;
		static StringBuilder builder = new StringBuilder();
		/// <summary>
		/// Builds an exception whose message starts with the 1-based line and column of index,
		/// found by scanning str up to it; for the text "{", a newline, then " x" with index 3, the
		/// message starts with (2:2).
		/// </summary>
		static Exception ReadError(string err)
		{
			int line = 1, col = 1;
			for (int i = 0; i < index; i++)
			{
				if (str[i] == '\n')
				{
					line++;
					col = 1;
				}
				else
					col++;
			}

			return new Exception($"({line}:{col}) {err}");
		}

		private static bool CanRead { get { return index < str.Length; } }
		private static void SkipWhitespace()
		{
			while (CanRead && char.IsWhiteSpace(str[index]))
				index++;
		}

		/// <summary>
		/// Collects letters only, so the caller can compare the whole word with true, false and
		/// null.
		/// </summary>
		private static string ParseWord()
		{
			builder.Clear();
			while (CanRead && char.IsLetter(str[index]))
				builder.Append(str[index++]);
			return builder.ToString();
		}

		/// <summary>
		/// Returns true and fills floatVal when a fraction is present, and otherwise fills intVal
		/// and returns false. A fraction needs a digit after the dot, and an exponent is only read
		/// after a fraction: "-2.5e3" gives -2500f, "7" gives 7, and from "5." only 5 is taken and
		/// the dot is left in place.
		/// </summary>
		private static bool ParseNumber(out int intVal, out float floatVal)
		{
			builder.Clear();
			if (str[index] == '-')
			{
				builder.Append('-');
				index++;
			}

			while (CanRead && char.IsDigit(str[index]))
				builder.Append(str[index++]);

			if (index + 1 < str.Length && str[index] == '.' && char.IsDigit(str[index + 1]))
			{
				builder.Append('.');
				index++;

				while (CanRead && char.IsDigit(str[index]))
					builder.Append(str[index++]);

				if (CanRead && (str[index] == 'E' || str[index] == 'e'))
				{
					builder.Append(str[index++]);
					while (CanRead && (char.IsDigit(str[index]) || str[index] == '+' || str[index] == '-'))
						builder.Append(str[index++]);
				}

				intVal = 0;
				floatVal = float.Parse(builder.ToString(), CultureInfo.InvariantCulture);
				return true;
			}

			else
			{
				floatVal = 0;
				// A lone minus sign reaches int.Parse as "-" and throws FormatException, and
				// digits beyond the int range throw OverflowException.
				intVal = int.Parse(builder.ToString());
				return false;
			}
		}

		/// <summary>
		/// Accepts either quote character and ends only at the same one, so the other quote is kept
		/// as a literal; text that runs out before the closing quote throws.
		/// </summary>
		private static string ParseString()
		{
			builder.Clear();
			char quote = str[index];
			index++;

			bool escape = false;
			while (CanRead)
			{
				if (escape)
				{
					escape = false;
					char c = str[index++];
					switch (c)
					{
						case 'b':
							builder.Append('\b');
							break;
						case 'f':
							builder.Append('\f');
							break;
						case 'n':
							builder.Append('\n');
							break;
						case 'r':
							builder.Append('\r');
							break;
						case 't':
							builder.Append('\t');
							break;
						case '"':
							builder.Append('"');
							break;
						case '\\':
							builder.Append('\\');
							break;
						case '/':
							builder.Append('/');
							break;
						case 'u':
							// Reads exactly four hex digits after the u and appends them as one
							// UTF-16 code unit.
							builder.Append((char)int.Parse(str.Substring(index, 4), NumberStyles.HexNumber));
							index += 4;
							break;
						default:
							throw ReadError("Unexpected escape sequence: \\" + str[index - 1]);
					}
				}
				else if (str[index] == '\\')
				{
					escape = true;
					index++;
				}
				else if (str[index] == quote)
				{
					index++;
					return builder.ToString();
				}
				else
					builder.Append(str[index++]);
			}
			throw ReadError("Error parsing string.");
		}

		/// <summary>
		/// Skips whitespace on both sides of the value, so callers find the next delimiter at
		/// index.
		/// </summary>
		private static object ParseValue()
		{
			SkipWhitespace();
			if (!CanRead)
				throw ReadError("Error parsing value.");

			object val = null;
			if (str[index] == '{')
				val = ParseObject();
			else if (str[index] == '[')
				val = ParseArray();
			else if (str[index] == '"' || str[index] == '\'')
				val = ParseString();

			else if (char.IsDigit(str[index]) || str[index] == '-')
			{
				int intVal;
				float floatVal;
				if (ParseNumber(out intVal, out floatVal))
					val = floatVal;
				else
					val = intVal;
			}

			else if (char.IsLetter(str[index]))
			{
				string word = ParseWord();
				switch (word)
				{
					case "true": val = true; break;
					case "false": val = false; break;
					case "null": val = null; break;
					default: throw ReadError("Unexpected identifier: " + word);
				}
			}
			else
				throw ReadError("Unexpected token when parsing value: " + str[index]);

			SkipWhitespace();
			return val;
		}

		/// <summary>
		/// Starts on the '[' and consumes through ']'. A comma is required before every entry but
		/// the first; a trailing comma, as in [1,], reaches ']' inside ParseValue and throws.
		/// </summary>
		private static JsonArray ParseArray()
		{
			JsonArray arr = new JsonArray();
			index++;
			SkipWhitespace();

			bool first = true;
			while (CanRead && str[index] != ']')
			{
				if (first)
					first = false;
				else
				{
					if (str[index] != ',')
						throw ReadError("Expected comma between array entries.");
					index++;
					SkipWhitespace();
				}

				arr.Add(ParseValue());
			}

			// Text that ends before the closing ']' lands here.
			if (!CanRead)
				throw ReadError("Error parsing array.");

			index++;
			return arr;
		}

		/// <summary>
		/// Same loop as ParseArray, for key: value pairs. Keys must be quoted strings, and a
		/// missing key quote or colon throws a plain Exception without a position.
		/// </summary>
		private static JsonObject ParseObject()
		{
			JsonObject obj = new JsonObject();
			index++;
			SkipWhitespace();

			bool first = true;
			while (CanRead && str[index] != '}')
			{
				if (first)
					first = false;
				else
				{
					if (str[index] != ',')
						throw ReadError("Expected comma between array entries.");
					index++;
					SkipWhitespace();
				}

				if (str[index] != '"' && str[index] != '\'')
					throw new Exception("Expected string key.");

				string key = ParseString();
				SkipWhitespace();

				if (!CanRead || str[index] != ':')
					throw new Exception("Expected ':'");

				index++;
				SkipWhitespace();
				if (!CanRead)
					throw ReadError("Error parsing object.");

				var val = ParseValue();
				obj.Set(key, val);
				SkipWhitespace();
			}
			if (!CanRead || str[index] != '}')
				throw ReadError("Error parsing object.");

			index++;
			return obj;
		}


		/// <summary>
		/// Resets the shared cursor and text, then requires the first non-whitespace character to
		/// be '{'; characters after the closing brace are not examined.
		/// </summary>
		public static JsonObject ParseObject(ref string str)
		{
			index = 0;
			Json.str = str;
			SkipWhitespace();
			if (!CanRead || str[index] != '{')
				throw ReadError("Error parsing object.");

			var obj = ParseObject();
			// Reached only on success; after an exception the text stays referenced until the next
			// parse.
			Json.str = null;
			return obj;
		}

		public static JsonObject ParseObject(string str)
		{
			return ParseObject(ref str);
		}

		/// <summary>
		/// Same as ParseObject, but reads the whole file as text first.
		/// </summary>
		public static JsonObject LoadObjectFile(string file)
		{
			index = 0;
			Json.str = File.ReadAllText(file);
			SkipWhitespace();
			if (!CanRead || str[index] != '{')
				throw ReadError("Error parsing object.");

			var obj = ParseObject();
			Json.str = null;
			return obj;
		}

		public static JsonArray ParseArray(ref string str)
		{
			index = 0;
			Json.str = str;
			SkipWhitespace();
			if (!CanRead || str[index] != '[')
				throw ReadError("Error parsing array.");

			var arr = ParseArray();
			Json.str = null;
			return arr;
		}

		public static JsonArray ParseArray(string str)
		{
			return ParseArray(ref str);
		}

		public static JsonArray LoadArrayFile(string file)
		{
			index = 0;
			Json.str = File.ReadAllText(file);
			SkipWhitespace();
			if (!CanRead || str[index] != '[')
				throw ReadError("Error parsing array.");

			var arr = ParseArray();
			Json.str = null;
			return arr;
		}

		/// <summary>
		/// Always writes double quotes and escapes only the characters listed below; '/' and other
		/// control characters are copied as they are.
		/// </summary>
		private static void AppendString(string str)
		{
			builder.Append('"');
			for (int i = 0; i < str.Length; i++)
			{
				switch (str[i])
				{
					case '\b':
						builder.Append("\\b");
						break;
					case '\f':
						builder.Append("\\f");
						break;
					case '\n':
						builder.Append("\\n");
						break;
					case '\r':
						builder.Append("\\r");
						break;
					case '\t':
						builder.Append("\\t");
						break;
					case '\"':
						builder.Append("\\\"");
						break;
					case '\\':
						builder.Append("\\\\");
						break;
					default:
						builder.Append(str[i]);
						break;
				}
			}
			builder.Append('"');
		}

		/// <summary>
		/// prefix is the current indentation and is passed on to nested objects and arrays.
		/// </summary>
		private static void AppendValue(object val, ref string prefix)
		{
			// Only int, float, string, bool, JsonObject, JsonArray and null are accepted; any
			// other type, double or long included, throws.
			if (val is int)
				builder.Append(val);

			else if (val is float)
			{
				// ".0" is added to whole floats, so 3f is written as "3.0" and 1E+20f as "1.0E+20", and
				// they read back as floats rather than ints.
				var str = ((float)val).ToString(CultureInfo.InvariantCulture);
				if (str.IndexOf('.') < 0)
					str = str.Insert(str.IndexOf('E') < 0 ? str.Length : str.IndexOf('E'), ".0");
				builder.Append(str);
			}

			else if (val is string)
				AppendString(val as string);

			else if (val is bool)
				builder.Append(val.Equals(true) ? "true" : "false");

			else if (val is JsonObject)
				AppendObject(val as JsonObject, ref prefix);

			else if (val is JsonArray)
				AppendArray(val as JsonArray, ref prefix);

			else if (val == null)
				builder.Append("null");

			else
				throw new Exception("Unexpected value type in json: " + val.GetType());
		}

		/// <summary>
		/// An empty object is written as {}; otherwise each pair goes on its own line, indented one
		/// tab deeper than prefix, pairs are separated by a comma and newline, and the closing
		/// brace returns to prefix. Example: a single pair a = 1 at top level gives {, a tabbed
		/// line "a": 1, then }.
		/// </summary>
		private static void AppendObject(JsonObject obj, ref string prefix)
		{
			builder.Append('{');
			if (obj.Count > 0)
			{
				var p = prefix + '\t';
				builder.AppendLine();

				bool first = true;
				foreach (var pair in obj.Values)
				{
					if (first)
						first = false;
					else
						builder.Append(",\n");

					builder.Append(p);
					AppendString(pair.Key);
					builder.Append(": ");
					AppendValue(pair.Value, ref p);
				}

				builder.AppendLine();
				builder.Append(prefix);
			}
			builder.Append('}');
		}

		/// <summary>
		/// Same layout as AppendObject, with values and no keys.
		/// </summary>
		private static void AppendArray(JsonArray arr, ref string prefix)
		{
			builder.Append('[');
			if (arr.Count > 0)
			{
				var p = prefix + '\t';
				builder.AppendLine();

				bool first = true;
				for (int i = 0; i < arr.Count; i++)
				{
					if (first)
						first = false;
					else
						builder.Append(",\n");

					builder.Append(p);
					AppendValue(arr[i], ref p);
				}

				builder.AppendLine();
				builder.Append(prefix);
			}

			builder.Append(']');
		}

		/// <summary>
		/// Clears the shared builder first, so it must not run while another write is in progress.
		/// </summary>
		public static string Stringify(this JsonObject obj)
		{
			builder.Clear();
			string prefix = "";
			AppendObject(obj, ref prefix);
			return builder.ToString();
		}

		public static string Stringify(this JsonArray arr)
		{
			builder.Clear();
			string prefix = "";
			AppendArray(arr, ref prefix);
			return builder.ToString();
		}

		public static void SaveToFile(this JsonObject obj, string file)
		{
			builder.Clear();
			string prefix = "";
			AppendObject(obj, ref prefix);
			File.WriteAllText(file, builder.ToString());
		}
		public static void SaveToFile(this JsonArray arr, string file)
		{
			builder.Clear();
			string prefix = "";
			AppendArray(arr, ref prefix);
			File.WriteAllText(file, builder.ToString());
		}
	}

	/// <summary>
	/// Growable list of parsed values: values holds entries in slots 0 to Count - 1, and every slot
	/// from Count on is kept null.
	/// </summary>
	public class JsonArray : IEnumerable
	{
		object[] values;
		public int Count { get; private set; }

		public JsonArray(int capacity)
		{
			values = new object[capacity];
		}

		public JsonArray() : this(4)
		{

		}

		public object this[int i]
		{
			get
			{
				if (i < 0 || i >= Count)
					throw new ArgumentOutOfRangeException("i");

				return values[i];

			}
			set
			{
				if (i < 0 || i >= Count)
					throw new ArgumentOutOfRangeException("i");

				values[i] = value;
			}
		}

		/// <summary>
		/// Grows capacity by doubling from at least 1 until it covers count, so a 4-slot array
		/// resized to 9 gets 16 slots, and the new entries read as null. Shrinking nulls the
		/// dropped slots, and a count of 0 empties the array.
		/// </summary>
		public void Resize(int count)
		{
			if (count < 0)
				throw new ArgumentException("Array size must be > 0", "count");

			if (count > Count)
			{
				if (count > values.Length)
				{
					var cap = Math.Max(values.Length, 1);
					while (count > cap)
						cap *= 2;
					Array.Resize(ref values, cap);
				}
				Count = count;
			}
			else if (count < Count)
			{
				for (int i = count; i < Count; i++)
					values[i] = null;
				Count = count;
			}
		}

		public void Add(object val)
		{
			// Doubles when full, with a floor of 4, so an array created with capacity 0 can still
			// grow.
			if (Count == values.Length)
				Array.Resize(ref values, Math.Max(Count * 2, 4));
			values[Count++] = val;
		}

		public object Get(int i)
		{
			if (i < 0 || i >= Count)
				throw new ArgumentOutOfRangeException("i");

			return values[i];
		}

		/// <summary>
		/// Compares with object.Equals, so a boxed int 3 matches 3 but not 3f.
		/// </summary>
		public int IndexOf(object val)
		{
			for (int i = 0; i < Count; i++)
			{
				if (Equals(values[i], val))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Shifts later entries left by one and nulls the old last slot.
		/// </summary>
		public void RemoveAt(int i)
		{
			if (i < 0 || i >= Count)
				throw new ArgumentOutOfRangeException("i");

			if (i < Count - 1) // if not last element
			{
				for (int j = i + 1; j < Count; j++)
					values[j - 1] = values[j];

				values[Count - 1] = null;
			}
			else
				values[i] = null;
			Count--;
		}

		public void Remove(object val)
		{
			var index = IndexOf(val);
			if (index >= 0)
				RemoveAt(index);
		}

		/// <summary>
		/// Skips entries that are not T and returns default(T) when none matches.
		/// </summary>
		public T FindFirst<T>(Predicate<T> pred)
		{
			for (int i = 0; i < Count; i++)
			{
				if (values[i] is T && pred((T)values[i]))
					return (T)values[i];
			}
			return default(T);
		}

		public void Clear()
		{
			for (int i = 0; i < Count; i++)
				values[i] = null;
			Count = 0;
		}

		public IEnumerable<object> Values
		{
			get
			{
				for (int i = 0; i < Count; i++)
					yield return values[i];
			}
		}

		/// <summary>
		/// Filters by runtime type, so GetValues&lt;int&gt;() skips floats even when they hold
		/// whole numbers.
		/// </summary>
		public IEnumerable<T> GetValues<T>()
		{
			int i = 0;
			while (i < Count)
			{
				if (values[i] is T)
					yield return (T)values[i];
				i++;
			}
		}

		public IEnumerable<JsonObject> Objects
		{
			get
			{
				var i = 0;
				while (i < Count)
				{
					if (values[i] is JsonObject)
						yield return values[i] as JsonObject;
					i++;
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return values[i];
		}
	}
}
