using System;
using System.Text;
using System.Text.Json;

namespace Gaia.Engine
{
/// <summary>
/// Utf8JsonReader is a struct, so it is taken by ref and each Read advances the caller's reader.
/// </summary>
public static class Utf8JsonReaderExtensions
{
	public static string ReadPropertyName(this ref Utf8JsonReader json)
	{
		if (!json.Read())
			throw new Exception("Failed to read json.");
		if (json.TokenType != JsonTokenType.PropertyName)
			throw new Exception("Json token is not a property name.");
		return json.GetString();
	}
	
	public static void ReadStartArray(this ref Utf8JsonReader json)
	{
		// The result of Read is ignored, so at the end of the input the last token type is what
		// gets checked.
		json.Read();
		if (json.TokenType != JsonTokenType.StartArray)
			throw new Exception("Expected start of array.");
	}
	
	public static void ReadEndArray(this ref Utf8JsonReader json)
	{
		json.Read();
		if (json.TokenType != JsonTokenType.EndArray)
			throw new Exception("Expected end of array.");
	}

	public static void ReadStartObject(this ref Utf8JsonReader json)
	{
		json.Read();
		if (json.TokenType != JsonTokenType.StartObject)
			throw new Exception("Expected start of object.");
	}

	public static void ReadEndObject(this ref Utf8JsonReader json)
	{
		json.Read();
		if (json.TokenType != JsonTokenType.EndObject)
			throw new Exception("Expected end of object.");
	}
}

}
