/*
 * Command-line harness that builds a list of connection and file settings, creates a CRX session
 * with them, and uploads a local file to a repository node when the session is created.
 */
using IKVM.Attributes;
using IKVM.Runtime;
using System;
using System.Runtime.CompilerServices;

public class CQConnectorTest : java.lang.Object
{
	[LineNumberTable(2)]
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CQConnectorTest()
	{
	}

	/// <summary>
	/// The .NET entry point forwards straight to the Java-style main.
	/// </summary>
	public static void Main(string[] args)
	{
		main(args);
	}

	[LineNumberTable(new byte[]
	{
		159, 140, 130, 191, 17, 231, 69, 252, 69, 100,
		99, 223, 19, 3, 99, 146
	})]
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void main(string[] args)
	{
		string[] settings;
		try
		{
			settings = new string[] { "aemserver", "http://cq-host.example:4502/crx/server", "admin", "YOUR_PASSWORD", "crx.default", "/content/dam/kmiller/testFMPS.fm", "C:\\Users\\jdoe\\Documents\\aemserver\\content\\dam\\kmiller\\testFMPS.fm" };
			// Maps argument positions to settings slots: args[0] sets the URL, args[1] the user,
			// args[2] the password, args[3] the node path, args[4] the local file. Slots 0 and 4
			// always keep their defaults, and extra arguments are ignored; two arguments replace
			// only URL and user.
			int[] argSlots = new int[] { 1, 2, 3, 5, 6 };
			for (int i = 0; i < args.Length && i < argSlots.Length; i++)
			{
				settings[argSlots[i]] = args[i];
			}
			CQConnectorInterface connector = new CQConnectorInterface();
			bool sessionCreated = connector.CreateCRXSession(settings[0], settings[1], settings[2], settings[3], settings[4], "");
			if (sessionCreated)
			{
				MyHttpClient.PutNodeContentAEM(settings[0], settings[5], settings[6], false, "1");
			}
		}
		catch (System.Exception ex)
		{
			java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (exception == null)
			{
				throw;
			}
			// Java exceptions are printed as an array of stack frames; others propagate.
			java.lang.System.@out.println(java.util.Arrays.toString(exception.getStackTrace()));
		}
	}
}
