// Stand-in for java.lang.reflect (Java class library, as the IKVM runtime supplied it): Type.
namespace java.lang.reflect
{
	// A generic type description; TypeToken.getType() returns one and Gson.fromJson consumes it.
	public interface Type
	{
	}
}
