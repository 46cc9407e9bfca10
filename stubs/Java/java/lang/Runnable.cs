// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): Runnable.
namespace java.lang
{
	public interface Runnable
	{
		void run();
	}
}
