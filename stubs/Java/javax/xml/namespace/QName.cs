// Stand-in for javax.xml.namespace (JAXP, as the IKVM runtime supplied it): QName, here only the names of XPath result types.
namespace javax.xml.@namespace
{
	public class QName : java.lang.Object
	{
		private readonly string namespaceURI;
		private readonly string localPart;

		public QName(string namespaceURI, string localPart)
		{
			this.namespaceURI = namespaceURI ?? "";
			this.localPart = localPart;
		}

		public override bool equals(object o) => o is QName q && q.namespaceURI == namespaceURI && q.localPart == localPart;

		public override int hashCode() => namespaceURI.GetHashCode() ^ (localPart?.GetHashCode() ?? 0);
	}
}
