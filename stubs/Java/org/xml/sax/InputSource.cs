// Stand-in for org.xml.sax (SAX of JAXP, as the IKVM runtime supplied it): InputSource, XML text to parse from a Reader.
namespace org.xml.sax
{
	public class InputSource : java.lang.Object
	{
		internal readonly java.io.Reader CharacterStream;

		public InputSource(java.io.Reader characterStream)
		{
			CharacterStream = characterStream;
		}
	}
}
