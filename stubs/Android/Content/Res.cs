// Stand-in for Android.Content.Res: Resources (strings, arrays, ids, display metrics from the Resource class and
// values XML) and AssetManager (files in the output folder's Assets/).
using System;
using System.IO;
using Android.Util;

namespace Android.Content.Res
{
	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
	}

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; } = Orientation.Portrait;
	}

	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		public Configuration Configuration { get; } = new Configuration();

		public static Resources System => Instance;

		public string GetString(int id)
		{
			return AndroidHost.ResourceTable.GetString(id);
		}

		public string GetString(int id, params Java.Lang.Object[] formatArgs)
		{
			var format = AndroidHost.ResourceTable.GetString(id);
			return string.Format(Java.Util.Formatter.ToNet(format), Array.ConvertAll(formatArgs ?? new Java.Lang.Object[0], a => (object)a?.ToString()));
		}

		public string GetText(int id)
		{
			return AndroidHost.ResourceTable.GetString(id);
		}

		public Java.Lang.ICharSequence GetTextFormatted(int id)
		{
			return new Java.Lang.String(GetText(id));
		}

		public string[] GetStringArray(int id)
		{
			return AndroidHost.ResourceTable.GetStringArray(id);
		}

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			if (string.IsNullOrEmpty(name))
				return 0;
			return AndroidHost.ResourceTable.IdOf(defType, name);
		}

		public string GetResourceEntryName(int id)
		{
			return AndroidHost.ResourceTable.NameOf(id) ?? throw new NotFoundException("#0x" + id.ToString("x"));
		}

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}

	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		public Stream Open(string fileName)
		{
			var path = Path.Combine(AndroidHost.ResourceTable.AssetsDirectory, fileName);
			if (!File.Exists(path))
				throw new FileNotFoundException(fileName);
			return File.OpenRead(path);
		}

		public string[] List(string path)
		{
			var dir = Path.Combine(AndroidHost.ResourceTable.AssetsDirectory, path);
			return Directory.Exists(dir) ? Array.ConvertAll(Directory.GetFileSystemEntries(dir), Path.GetFileName) : new string[0];
		}
	}
}

namespace Java.Util
{
	public static class Formatter
	{
		// Java's %s / %d / %1$s → .NET {0}.
		internal static string ToNet(string format)
		{
			var sb = new global::System.Text.StringBuilder();
			var next = 0;
			for (var i = 0; i < format.Length; i++)
			{
				var c = format[i];
				if (c == '{' || c == '}')
				{
					sb.Append(c).Append(c);
					continue;
				}
				if (c != '%' || i + 1 >= format.Length)
				{
					sb.Append(c);
					continue;
				}
				if (format[i + 1] == '%')
				{
					sb.Append('%');
					i++;
					continue;
				}
				var j = i + 1;
				var index = -1;
				var digits = j;
				while (digits < format.Length && char.IsDigit(format[digits]))
					digits++;
				if (digits < format.Length && format[digits] == '$' && digits > j)
				{
					index = int.Parse(format.Substring(j, digits - j)) - 1;
					j = digits + 1;
				}
				while (j < format.Length && !char.IsLetter(format[j]))
					j++;
				sb.Append('{').Append(index >= 0 ? index : next++).Append('}');
				i = j;
			}
			return sb.ToString();
		}
	}
}
