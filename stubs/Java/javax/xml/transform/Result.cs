// Stand-in for javax.xml.transform (JAXP, as the IKVM runtime supplied it): Result, the output of a transform.
namespace javax.xml.transform
{
	public interface Result
	{
	}
}
