// Stand-in for javax.xml.parsers (JAXP, as the IKVM runtime supplied it): DocumentBuilderFactory.
namespace javax.xml.parsers
{
	public sealed class DocumentBuilderFactory : java.lang.Object
	{
		private DocumentBuilderFactory()
		{
		}

		public static DocumentBuilderFactory newInstance() => new DocumentBuilderFactory();

		public DocumentBuilder newDocumentBuilder() => new DocumentBuilder();

		// Documents are never validated against a DTD (see DocumentBuilder), which is what the connector asks for.
		public void setValidating(bool validating)
		{
		}

		// Any feature is accepted. DocumentBuilder never resolves external entities nor loads an external DTD,
		// which is all that the three features the connector sets (external-general-entities,
		// external-parameter-entities, load-external-dtd, each false) ask for.
		public void setFeature(string name, bool value)
		{
		}
	}
}
