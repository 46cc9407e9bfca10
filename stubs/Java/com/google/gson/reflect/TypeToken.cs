// Stand-in for Gson (com.google.gson.reflect): TypeToken, which names the Java type Gson is to read.
namespace com.google.gson.reflect
{
	// Not generic: the connector's subclasses carry their type argument only in the IKVM [Signature]
	// attribute, e.g. "Lcom/google/gson/reflect/TypeToken<Ljava/util/List<Ljava/lang/Long;>;>;", and
	// getType() reads it from there.
	public class TypeToken : java.lang.Object
	{
		private const string Prefix = "Lcom/google/gson/reflect/TypeToken<";
		private const string Suffix = ">;";

		protected TypeToken()
		{
		}

		public java.lang.reflect.Type getType()
		{
			var attribute = (IKVM.Attributes.SignatureAttribute)System.Attribute.GetCustomAttribute(GetType(), typeof(IKVM.Attributes.SignatureAttribute), false);
			string signature = attribute?.Signature;
			if (signature == null || signature.Length <= Prefix.Length + Suffix.Length
				|| !signature.StartsWith(Prefix, System.StringComparison.Ordinal) || !signature.EndsWith(Suffix, System.StringComparison.Ordinal))
				throw new java.lang.RuntimeException("Missing type parameter.");
			return new SignatureType(signature.Substring(Prefix.Length, signature.Length - Prefix.Length - Suffix.Length));
		}

		// A type as its Java signature, e.g. "Ljava/util/List<Ljava/lang/String;>;".
		internal sealed class SignatureType : java.lang.Object, java.lang.reflect.Type
		{
			internal readonly string Signature;

			internal SignatureType(string signature)
			{
				Signature = signature;
			}
		}
	}
}
