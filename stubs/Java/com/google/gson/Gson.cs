// Stand-in for Gson (com.google.gson): Gson, reading JSON text as List<String> or List<Long>.
using System.Globalization;
using System.Text.Json;

namespace com.google.gson
{
	public sealed class Gson : java.lang.Object
	{
		public Gson()
		{
		}

		// typeOfT comes from TypeToken.getType(). Null, empty or "null" text gives null; text that is
		// malformed or does not fit the type throws JsonSyntaxException.
		public object fromJson(string json, java.lang.reflect.Type typeOfT)
		{
			if (string.IsNullOrWhiteSpace(json))
				return null;
			// Any other Type, such as a Class, is refused here, while Gson reads into any Type.
			if (!(typeOfT is reflect.TypeToken.SignatureType type))
				throw new java.lang.IllegalArgumentException("Only types from a TypeToken are supported");
			JsonDocument document;
			try
			{
				// JsonDocument parses strictly, so comments, single quotes or unquoted names throw
				// here, although Gson's lenient reader accepts them.
				document = JsonDocument.Parse(json);
			}
			catch (System.Exception e) when (e is JsonException || e is System.ArgumentException)
			{
				throw new JsonSyntaxException(e.Message);
			}
			using (document)
				return Read(document.RootElement, type.Signature);
		}

		// A List (java.util.ArrayList) of String or Long, possibly nested.
		private static object Read(JsonElement element, string signature)
		{
			if (element.ValueKind == JsonValueKind.Null)
				return null;
			if (signature == "Ljava/lang/String;")
				return ReadString(element);
			if (signature == "Ljava/lang/Long;")
				return ReadLong(element);
			const string ListPrefix = "Ljava/util/List<";
			// Only List, String and Long signatures are read, while Gson builds an adapter for any
			// type.
			if (!signature.StartsWith(ListPrefix, System.StringComparison.Ordinal) || !signature.EndsWith(">;", System.StringComparison.Ordinal))
				throw new java.lang.IllegalArgumentException("Unsupported type " + signature);
			if (element.ValueKind != JsonValueKind.Array)
				throw Expected("BEGIN_ARRAY", element);
			string itemSignature = signature.Substring(ListPrefix.Length, signature.Length - ListPrefix.Length - 2);
			var list = new java.util.ArrayList();
			foreach (JsonElement item in element.EnumerateArray())
				list.add(Read(item, itemSignature));
			return list;
		}

		// Numbers keep their JSON text, booleans become "true"/"false".
		private static string ReadString(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return element.GetRawText();
				case JsonValueKind.True:
					return "true";
				case JsonValueKind.False:
					return "false";
				default:
					throw Expected("a string", element);
			}
		}

		// A number or numeric string: "5" gives 5 and 1.0 gives 1, but 1.5 does not fit.
		private static java.lang.Long ReadLong(JsonElement element)
		{
			string text;
			if (element.ValueKind == JsonValueKind.Number)
				text = element.GetRawText();
			else if (element.ValueKind == JsonValueKind.String)
				text = element.GetString();
			else
				throw Expected("a long", element);
			if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l))
				return java.lang.Long.valueOf(l);
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)
				&& d == System.Math.Floor(d) && d >= long.MinValue && d < long.MaxValue)
				return java.lang.Long.valueOf((long)d);
			throw new JsonSyntaxException("java.lang.NumberFormatException: Expected a long but was " + text);
		}

		private static JsonSyntaxException Expected(string expected, JsonElement element)
		{
			// Messages end at the token name, while Gson also gives the line, column and JSON
			// path.
			return new JsonSyntaxException("java.lang.IllegalStateException: Expected " + expected + " but was " + Token(element.ValueKind));
		}

		private static string Token(JsonValueKind kind)
		{
			switch (kind)
			{
				case JsonValueKind.Object:
					return "BEGIN_OBJECT";
				case JsonValueKind.Array:
					return "BEGIN_ARRAY";
				case JsonValueKind.String:
					return "STRING";
				case JsonValueKind.Number:
					return "NUMBER";
				default:
					return "BOOLEAN";
			}
		}
	}
}
