// Stand-in for Apache Commons IO (org.apache.commons.io.FileUtils): forced (recursive) deletion.
using System.IO;

namespace org.apache.commons.io
{
	public class FileUtils : java.lang.Object
	{
		private FileUtils()
		{
		}

		// Deletes a file, or a directory with all its contents. FileNotFoundException when nothing is
		// there, IOException when it cannot be deleted.
		public static void forceDelete(java.io.File file)
		{
			string path = file.MachinePath;
			bool directory = Directory.Exists(path);
			if (!directory && !global::System.IO.File.Exists(path))
			{
				throw new java.io.FileNotFoundException("File does not exist: " + file);
			}
			try
			{
				if (directory)
				{
					Directory.Delete(path, true);
				}
				else
				{
					global::System.IO.File.Delete(path);
				}
			}
			catch (global::System.Exception e) when (!(e is java.lang.Throwable))
			{
				throw new java.io.IOException((directory ? "Unable to delete directory " : "Unable to delete file: ") + file, e);
			}
		}
	}
}
