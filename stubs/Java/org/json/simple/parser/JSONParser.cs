// Stand-in for json-simple 1.1 (org.json.simple.parser): JSONParser, parsing JSON text with System.Text.Json.
using System.Globalization;
using System.Text.Json;

namespace org.json.simple.parser
{
	public class JSONParser : java.lang.Object
	{
		// json-simple has no nesting limit; this one is only there to keep the recursion bounded.
		private static readonly JsonDocumentOptions Options = new JsonDocumentOptions { MaxDepth = 1000 };

		public JSONParser()
		{
		}

		// Objects become JSONObject, arrays JSONArray, strings System.String, integers java.lang.Long, other
		// numbers java.lang.Double, true/false java.lang.Boolean and null null. Malformed or empty text throws
		// ParseException; null text throws NullPointerException.
		public object parse(string s)
		{
			if (s == null)
				throw new java.lang.NullPointerException();
			JsonDocument document;
			try
			{
				document = JsonDocument.Parse(s, Options);
			}
			catch (System.Exception e) when (e is JsonException || e is System.ArgumentException)
			{
				throw new ParseException(e.Message);
			}
			using (document)
				return Value(document.RootElement);
		}

		private static object Value(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var obj = new JSONObject();
					foreach (JsonProperty property in element.EnumerateObject())
						obj.put(property.Name, Value(property.Value));
					return obj;
				case JsonValueKind.Array:
					var array = new JSONArray();
					foreach (JsonElement item in element.EnumerateArray())
						array.add(Value(item));
					return array;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return Number(element.GetRawText());
				case JsonValueKind.True:
					return java.lang.Boolean.valueOf(true);
				case JsonValueKind.False:
					return java.lang.Boolean.valueOf(false);
				default:
					return null;
			}
		}

		// An integer too big for a long fails with NumberFormatException, as Long.valueOf does in json-simple.
		private static object Number(string text)
		{
			if (text.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0)
				return java.lang.Double.valueOf(double.Parse(text, CultureInfo.InvariantCulture));
			return java.lang.Long.valueOf(java.lang.Long.parseLong(text));
		}
	}
}
