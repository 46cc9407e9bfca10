// Stand-in for javax.xml.transform.dom (JAXP, as the IKVM runtime supplied it): DOMSource, a DOM tree as transform input.
namespace javax.xml.transform.dom
{
	public class DOMSource : java.lang.Object, Source
	{
		internal readonly org.w3c.dom.Node Root;

		public DOMSource(org.w3c.dom.Node n)
		{
			Root = n;
		}
	}
}
