// Stand-in for javax.xml.transform.stream (JAXP, as the IKVM runtime supplied it): StreamResult, a file as transform output.
namespace javax.xml.transform.stream
{
	public class StreamResult : java.lang.Object, Result
	{
		internal readonly java.io.File Target;

		public StreamResult(java.io.File f)
		{
			Target = f;
		}
	}
}
