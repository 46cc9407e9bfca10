// Stand-in for javax.xml.transform (JAXP, as the IKVM runtime supplied it): OutputKeys, names of output properties.
namespace javax.xml.transform
{
	public static class OutputKeys
	{
		public const string ENCODING = "encoding";
		public const string OMIT_XML_DECLARATION = "omit-xml-declaration";
		public const string INDENT = "indent";
	}
}
