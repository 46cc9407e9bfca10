// Stand-in for Apache Commons IO (org.apache.commons.io.FilenameUtils): path normalization, with '\' as the system separator.
using System.Text;

namespace org.apache.commons.io
{
	public class FilenameUtils : java.lang.Object
	{
		// The code was written for Windows, as java.io.File here follows Windows rules.
		private const char SystemSeparator = '\\';
		private const char OtherSeparator = '/';

		private FilenameUtils()
		{
		}

		// Removes "." and ".." segments and double separators and turns both separator kinds into '\';
		// null when ".." climbs above the root. "C:\", "\\server\" and "~user/" prefixes are kept.
		public static string normalize(string filename) => normalize(filename, true);

		// As normalize, without a trailing separator.
		public static string normalizeNoEndSeparator(string filename) => normalize(filename, false);

		public static string separatorsToUnix(string path) => path?.Replace('\\', '/');

		public static string separatorsToWindows(string path) => path?.Replace('/', '\\');

		private static string normalize(string filename, bool keepSeparator)
		{
			if (filename == null)
			{
				return null;
			}
			if (filename.Length == 0)
			{
				return filename;
			}
			int prefix = getPrefixLength(filename);
			if (prefix < 0)
			{
				return null;
			}
			StringBuilder path = new StringBuilder(filename.Replace(OtherSeparator, SystemSeparator));

			// Work on a path ending in a separator; remember whether it ended in one (is a directory).
			bool lastIsDirectory = true;
			if (path[path.Length - 1] != SystemSeparator)
			{
				path.Append(SystemSeparator);
				lastIsDirectory = false;
			}

			// Double separators.
			for (int i = prefix + 1; i < path.Length; i++)
			{
				if (path[i] == SystemSeparator && path[i - 1] == SystemSeparator)
				{
					path.Remove(i - 1, 1);
					i--;
				}
			}

			// "." segments.
			for (int i = prefix + 1; i < path.Length; i++)
			{
				if (path[i] == SystemSeparator && path[i - 1] == '.' && (i == prefix + 1 || path[i - 2] == SystemSeparator))
				{
					if (i == path.Length - 1)
					{
						lastIsDirectory = true;
					}
					path.Remove(i - 1, 2);
					i = global::System.Math.Max(i - 2, prefix);
				}
			}

			// ".." segments, each with the segment before it.
			for (int i = prefix + 2; i < path.Length; i++)
			{
				if (path[i] == SystemSeparator && path[i - 1] == '.' && path[i - 2] == '.' && (i == prefix + 2 || path[i - 3] == SystemSeparator))
				{
					if (i == prefix + 2)
					{
						return null;
					}
					if (i == path.Length - 1)
					{
						lastIsDirectory = true;
					}
					int start = prefix;
					for (int j = i - 4; j >= prefix; j--)
					{
						if (path[j] == SystemSeparator)
						{
							start = j + 1;
							break;
						}
					}
					path.Remove(start, i + 1 - start);
					i = start + 1;
				}
			}

			if (path.Length <= 0)
			{
				return "";
			}
			if (path.Length <= prefix)
			{
				return path.ToString();
			}
			if (lastIsDirectory && keepSeparator)
			{
				return path.ToString();
			}
			return path.ToString(0, path.Length - 1);
		}

		// Length of the root part: "C:\" 3, "C:" 2, "\\server\" up to and with the separator after the
		// server, "\" 1, "~user\" with its separator, none 0; -1 when the name cannot be a path.
		private static int getPrefixLength(string filename)
		{
			int length = filename.Length;
			char first = filename[0];
			if (first == ':')
			{
				return -1;
			}
			if (length == 1)
			{
				if (first == '~')
				{
					return 2;
				}
				return isSeparator(first) ? 1 : 0;
			}
			if (first == '~')
			{
				int separator = indexOfSeparator(filename, 1);
				return separator < 0 ? length + 1 : separator + 1;
			}
			char second = filename[1];
			if (second == ':')
			{
				char drive = char.ToUpperInvariant(first);
				if (drive >= 'A' && drive <= 'Z')
				{
					return length == 2 || !isSeparator(filename[2]) ? 2 : 3;
				}
				return -1;
			}
			if (isSeparator(first) && isSeparator(second))
			{
				int separator = indexOfSeparator(filename, 2);
				if (separator < 0 || separator == 2)
				{
					return -1;
				}
				return separator + 1;
			}
			return isSeparator(first) ? 1 : 0;
		}

		private static int indexOfSeparator(string filename, int from)
		{
			int unix = filename.IndexOf(OtherSeparator, from);
			int windows = filename.IndexOf(SystemSeparator, from);
			if (unix < 0)
			{
				return windows;
			}
			return windows < 0 ? unix : global::System.Math.Min(unix, windows);
		}

		private static bool isSeparator(char c) => c == SystemSeparator || c == OtherSeparator;
	}
}
