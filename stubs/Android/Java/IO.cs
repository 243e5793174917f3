// Stand-in for Java.IO: File and FileOutputStream over the real file system.
using System.IO;

namespace Java.IO
{
	/// <summary>
	/// Wraps Java file paths and output streams over the host's file system.
	/// </summary>
	public class File : Java.Lang.Object
	{
		public static readonly string Separator = "/";

		public File(string pathname)
		{
			Path = pathname;
		}

		public File(File parent, string child)
		{
			Path = System.IO.Path.Combine(parent.Path, child);
		}

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public bool Exists()
		{
			return System.IO.File.Exists(Path) || Directory.Exists(Path);
		}

		public bool Mkdirs()
		{
			if (Exists())
			{
				return false;
			}
			// A failed creation throws here, whereas Java's mkdirs returns false.
			Directory.CreateDirectory(Path);
			return true;
		}

		public bool Delete()
		{
			if (System.IO.File.Exists(Path))
			{
				System.IO.File.Delete(Path);
				return true;
			}
			if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
			{
				Directory.Delete(Path);
				return true;
			}
			return false;
		}

		public string[] List()
		{
			if (!Directory.Exists(Path))
			{
				return null;
			}
			string[] entries = Directory.GetFileSystemEntries(Path);
			for (int i = 0; i < entries.Length; i++)
			{
				entries[i] = System.IO.Path.GetFileName(entries[i]);
			}
			return entries;
		}

		public override string ToString()
		{
			return Path;
		}
	}

	public abstract class OutputStream : Java.Lang.Object
	{
		public abstract void Write(byte[] buffer, int offset, int count);

		public void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public virtual void Close()
		{
		}

		public override void Dispose()
		{
			Close();
			base.Dispose();
		}
	}

	public class FileOutputStream : OutputStream
	{
		FileStream stream;

		public FileOutputStream(string name) : this(name, false)
		{
		}

		public FileOutputStream(string name, bool append)
		{
			stream = new FileStream(name, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public override void Close()
		{
			stream?.Dispose();
			stream = null;
		}
	}
}
