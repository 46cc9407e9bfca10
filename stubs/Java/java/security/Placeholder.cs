// Stand-in for java.security (Java class library, as the IKVM runtime supplied it): the namespace only has to exist.
namespace java.security
{
	internal static class Placeholder
	{
	}
}
