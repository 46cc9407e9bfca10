// Stand-in for java.io.File (Java class library), following the Windows Java runtime's path rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace java.io
{
	/// <summary>
	/// Paths are kept in Windows form: '/' and '\' both separate, duplicate and trailing separators are
	/// dropped, and getPath, getCanonicalPath and toString give '\' paths. A path that
	/// starts with '\' (or "X:\", or "\\") is absolute; a relative path resolves against the current
	/// directory. Only on disk does a path take this machine's form (see ToMachinePath). Boolean
	/// methods return false rather than throw.
	/// </summary>
	public class File : java.lang.Object
	{
		public static readonly string separator = "\\";

		private static readonly List<string> deleteAtExit = new List<string>();
		private readonly string path;

		public File(string pathname)
		{
			if (pathname == null)
			{
				throw new java.lang.NullPointerException();
			}
			path = Normalize(pathname);
		}

		/// <summary>Accepts only absolute, hierarchical file: URIs without authority, query or fragment.</summary>
		public File(java.net.URI uri)
		{
			if (uri == null)
			{
				throw new java.lang.NullPointerException();
			}
			string text = uri.toString();
			int colon = text.IndexOf(':');
			if (colon <= 0 || text.IndexOfAny(new[] { '/', '?', '#' }, 0, colon) >= 0)
			{
				throw new java.lang.IllegalArgumentException("URI is not absolute");
			}
			string rest = text.Substring(colon + 1);
			if (!rest.StartsWith("/", StringComparison.Ordinal))
			{
				throw new java.lang.IllegalArgumentException("URI is not hierarchical");
			}
			if (!text.Substring(0, colon).Equals("file", StringComparison.OrdinalIgnoreCase))
			{
				throw new java.lang.IllegalArgumentException("URI scheme is not \"file\"");
			}
			if (rest.StartsWith("//", StringComparison.Ordinal))
			{
				int end = rest.IndexOfAny(new[] { '/', '?', '#' }, 2);
				if (end != 2)
				{
					throw new java.lang.IllegalArgumentException("URI has an authority component");
				}
				rest = rest.Substring(2);
			}
			if (rest.Contains('#'))
			{
				throw new java.lang.IllegalArgumentException("URI has a fragment component");
			}
			if (rest.Contains('?'))
			{
				throw new java.lang.IllegalArgumentException("URI has a query component");
			}
			string decoded = Uri.UnescapeDataString(rest);
			if (decoded.Length == 0)
			{
				throw new java.lang.IllegalArgumentException("URI path component is empty");
			}
			// "/C:/x" names the drive path "C:\x".
			if (decoded.Length >= 3 && decoded[2] == ':' && char.IsAsciiLetter(decoded[1]))
			{
				decoded = decoded.Substring(1);
			}
			path = Normalize(decoded);
		}

		public string getPath() => path;

		public override string toString() => path;

		/// <summary>The last name in the path (needed by the HTTP file bodies).</summary>
		public string getName()
		{
			int index = path.LastIndexOf('\\');
			int prefix = PrefixLength(path);
			return index < prefix ? path.Substring(prefix) : path.Substring(index + 1);
		}

		/// <summary>Null for a bare name.</summary>
		public File getParentFile()
		{
			int index = path.LastIndexOf('\\');
			int prefix = PrefixLength(path);
			if (index < prefix)
			{
				return prefix > 0 && path.Length > prefix ? new File(path.Substring(0, prefix)) : null;
			}
			return new File(path.Substring(0, index));
		}

		public bool isAbsolute() => IsAbsolute(path);

		public File getAbsoluteFile() => new File(Absolute(path));

		/// <summary>The absolute path with "." and ".." resolved; works for paths that do not exist.</summary>
		public string getCanonicalPath()
		{
			string absolute = Absolute(path);
			int prefix = PrefixLength(absolute);
			List<string> names = new List<string>();
			foreach (string name in absolute.Substring(prefix).Split('\\'))
			{
				if (name == "..")
				{
					if (names.Count > 0)
					{
						names.RemoveAt(names.Count - 1);
					}
				}
				else if (name.Length != 0 && name != ".")
				{
					names.Add(name);
				}
			}
			return absolute.Substring(0, prefix) + string.Join("\\", names);
		}

		public bool exists() => Try(() => System.IO.File.Exists(MachinePath) || Directory.Exists(MachinePath));

		public bool isFile() => Try(() => System.IO.File.Exists(MachinePath));

		/// <summary>False when something exists there already or the parent folder is missing.</summary>
		public bool mkdir()
		{
			return Try(() =>
			{
				string target = MachinePath;
				if (exists() || !Directory.Exists(Path.GetDirectoryName(target)))
				{
					return false;
				}
				Directory.CreateDirectory(target);
				return true;
			});
		}

		/// <summary>Creates the folder and any missing parents; false when it exists already.</summary>
		public bool mkdirs()
		{
			return Try(() =>
			{
				if (exists())
				{
					return false;
				}
				Directory.CreateDirectory(MachinePath);
				return true;
			});
		}

		/// <summary>False when the file exists; IOException when it cannot be created (e.g. missing folder).</summary>
		public bool createNewFile()
		{
			CheckValid();
			try
			{
				using (new FileStream(MachinePath, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
				{
				}
				return true;
			}
			catch (global::System.IO.IOException) when (exists())
			{
				return false;
			}
			catch (global::System.Exception e)
			{
				throw new IOException(IOException.Reason(e), e);
			}
		}

		/// <summary>Deletes a file or an empty folder. As on Windows, a read-only file is not deleted.</summary>
		public bool delete()
		{
			return Try(() =>
			{
				string target = MachinePath;
				if (System.IO.File.Exists(target))
				{
					if (IsReadOnly(target))
					{
						return false;
					}
					System.IO.File.Delete(target);
					return true;
				}
				if (Directory.Exists(target))
				{
					Directory.Delete(target, false);
					return true;
				}
				return false;
			});
		}

		/// <summary>Deletes the file or empty folder when the process exits, latest registration first.</summary>
		public void deleteOnExit()
		{
			lock (deleteAtExit)
			{
				if (deleteAtExit.Count == 0)
				{
					AppDomain.CurrentDomain.ProcessExit += (sender, args) => DeleteAtExit();
				}
				deleteAtExit.Add(MachinePath);
			}
		}

		/// <summary>Epoch milliseconds of the last write, 0 when missing.</summary>
		public long lastModified()
		{
			try
			{
				string target = MachinePath;
				if (System.IO.File.Exists(target))
				{
					return new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(target)).ToUnixTimeMilliseconds();
				}
				if (Directory.Exists(target))
				{
					return new DateTimeOffset(Directory.GetLastWriteTimeUtc(target)).ToUnixTimeMilliseconds();
				}
			}
			catch (global::System.Exception)
			{
			}
			return 0;
		}

		public bool setReadOnly() => SetReadOnly(true);

		public bool setWritable(bool writable) => SetReadOnly(!writable);

		/// <summary>
		/// Renames to dest; false when dest exists or the move fails. Renaming a file to itself is a
		/// probe that succeeds only when no one else holds the file open.
		/// </summary>
		public bool renameTo(File dest)
		{
			if (dest == null)
			{
				throw new java.lang.NullPointerException();
			}
			return Try(() =>
			{
				string source = MachinePath;
				string target = dest.MachinePath;
				if (System.IO.File.Exists(source))
				{
					if (source == target)
					{
						using (new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.None))
						{
						}
						return true;
					}
					System.IO.File.Move(source, target, false);
					return true;
				}
				if (Directory.Exists(source))
				{
					if (source != target)
					{
						Directory.Move(source, target);
					}
					return true;
				}
				return false;
			});
		}

		/// <summary>Path equality, ignoring case as on Windows.</summary>
		public override bool equals(object obj) => obj is File other && string.Equals(path, other.path, StringComparison.OrdinalIgnoreCase);

		public override int hashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(path) ^ 1234321;

		/// <summary>This file's path in this machine's form, for opening it with System.IO.</summary>
		internal string MachinePath => ToMachinePath(path);

		/// <summary>
		/// Maps a Java (Windows) path to this machine's form: made absolute against the current
		/// directory, and on a '/' system a drive prefix "X:" is dropped and '\' becomes '/', so
		/// "\tmp\cq\a.fm" and "C:\tmp\cq\a.fm" are both /tmp/cq/a.fm.
		/// </summary>
		internal static string ToMachinePath(string javaPath)
		{
			string absolute = Absolute(Normalize(javaPath));
			if (Path.DirectorySeparatorChar == '\\')
			{
				return absolute;
			}
			if (absolute.Length >= 2 && absolute[1] == ':')
			{
				absolute = absolute.Substring(2);
			}
			return "/" + absolute.TrimStart('\\').Replace('\\', '/');
		}

		/// <summary>'/' becomes '\'; duplicate separators (except a leading "\\") and a trailing one (except at a root) go.</summary>
		private static string Normalize(string p)
		{
			string s = p.Replace('/', '\\');
			StringBuilder sb = new StringBuilder(s.Length);
			int i = 0;
			if (s.StartsWith("\\\\", StringComparison.Ordinal))
			{
				sb.Append("\\\\");
				i = 2;
			}
			for (; i < s.Length; i++)
			{
				if (s[i] != '\\' || sb.Length == 0 || sb[sb.Length - 1] != '\\')
				{
					sb.Append(s[i]);
				}
			}
			if (sb.Length > PrefixLength(sb.ToString()) && sb[sb.Length - 1] == '\\')
			{
				sb.Length--;
			}
			return sb.ToString();
		}

		/// <summary>Length of the root part: "\\" 2, "X:\" 3, "X:" 2, "\" 1, none 0.</summary>
		private static int PrefixLength(string p)
		{
			if (p.StartsWith("\\\\", StringComparison.Ordinal))
			{
				return 2;
			}
			if (p.Length >= 2 && p[1] == ':' && char.IsAsciiLetter(p[0]))
			{
				return p.Length >= 3 && p[2] == '\\' ? 3 : 2;
			}
			return p.StartsWith("\\", StringComparison.Ordinal) ? 1 : 0;
		}

		private static bool IsAbsolute(string p) => PrefixLength(p) != 0 && !(PrefixLength(p) == 2 && p[1] == ':');

		/// <summary>The normalized path made absolute against the current directory (in Windows form).</summary>
		private static string Absolute(string p)
		{
			if (IsAbsolute(p))
			{
				return p;
			}
			if (PrefixLength(p) == 2)
			{
				p = p.Substring(2);
			}
			string current = Normalize(Directory.GetCurrentDirectory());
			return p.Length == 0 ? current : current.TrimEnd('\\') + "\\" + p;
		}

		/// <summary>Names Windows cannot store: NUL, &lt; &gt; " | ? *, or ':' other than after a drive letter.</summary>
		private bool IsInvalid()
		{
			return path.Length == 0 || path.IndexOfAny(new[] { '\0', '<', '>', '"', '|', '?', '*' }) >= 0 || path.IndexOf(':', PrefixLength(path)) >= 0;
		}

		/// <summary>Throws FileNotFoundException for a path Windows cannot store.</summary>
		internal void CheckValid()
		{
			if (IsInvalid())
			{
				throw new FileNotFoundException(path.Length == 0 ? "" : path + " (The filename, directory name, or volume label syntax is incorrect)");
			}
		}

		internal static bool IsReadOnly(string machinePath) => (System.IO.File.GetAttributes(machinePath) & FileAttributes.ReadOnly) != 0;

		private bool SetReadOnly(bool readOnly)
		{
			return Try(() =>
			{
				string target = MachinePath;
				if (!exists())
				{
					return false;
				}
				FileAttributes attributes = System.IO.File.GetAttributes(target);
				System.IO.File.SetAttributes(target, readOnly ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly);
				return true;
			});
		}

		private bool Try(Func<bool> action)
		{
			if (IsInvalid())
			{
				return false;
			}
			try
			{
				return action();
			}
			catch (global::System.Exception)
			{
				return false;
			}
		}

		private static void DeleteAtExit()
		{
			lock (deleteAtExit)
			{
				for (int i = deleteAtExit.Count - 1; i >= 0; i--)
				{
					try
					{
						if (System.IO.File.Exists(deleteAtExit[i]))
						{
							System.IO.File.Delete(deleteAtExit[i]);
						}
						else if (Directory.Exists(deleteAtExit[i]))
						{
							Directory.Delete(deleteAtExit[i], false);
						}
					}
					catch (global::System.Exception)
					{
					}
				}
			}
		}
	}
}
