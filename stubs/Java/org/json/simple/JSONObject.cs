// Stand-in for json-simple 1.1 (org.json.simple): JSONObject, a JSON object as a java.util.HashMap.
namespace org.json.simple
{
	public class JSONObject : java.util.HashMap
	{
		public JSONObject()
		{
		}

		// The JSON text, e.g. {"a":1,"b":"x"}.
		public override string toString() => JsonText.Of(this);
	}
}
