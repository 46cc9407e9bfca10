// Stand-in for javax.xml.transform (JAXP, as the IKVM runtime supplied it): Source, the input of a transform.
namespace javax.xml.transform
{
	public interface Source
	{
	}
}
