// Stand-in for json-simple 1.1 (org.json.simple): JSONArray, a JSON array as a java.util.ArrayList.
namespace org.json.simple
{
	public class JSONArray : java.util.ArrayList
	{
		public JSONArray()
		{
		}

		// The JSON text, e.g. [1,"x",null].
		public override string toString() => JsonText.Of(this);
	}
}
