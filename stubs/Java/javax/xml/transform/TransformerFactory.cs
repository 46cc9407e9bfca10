// Stand-in for javax.xml.transform (JAXP, as the IKVM runtime supplied it): TransformerFactory.
namespace javax.xml.transform
{
	public sealed class TransformerFactory : java.lang.Object
	{
		private TransformerFactory()
		{
		}

		public static TransformerFactory newInstance() => new TransformerFactory();

		// The identity transform, which the connector uses to write DOM trees to files.
		public Transformer newTransformer() => new Transformer();
	}
}
