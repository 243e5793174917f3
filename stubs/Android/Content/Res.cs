// Stand-in for Android.Content.Res: Resources (strings, arrays, ids, display metrics from the Resource class and
// values XML) and AssetManager (files in the output folder's Assets/).
using System.IO;
using Android.Util;

namespace Android.Content.Res
{
	public enum Orientation
	{
	}

	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		public static Resources System => Instance;

		public string GetString(int id)
		{
			return AndroidHost.ResourceTable.GetString(id);
		}

		public string GetText(int id)
		{
			return AndroidHost.ResourceTable.GetString(id);
		}

		public string[] GetStringArray(int id)
		{
			return AndroidHost.ResourceTable.GetStringArray(id);
		}

		/// <summary>
		/// The defPackage argument is ignored in this stub, whereas Android uses it for a name
		/// given without a package.
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			if (string.IsNullOrEmpty(name))
				return 0;
			return AndroidHost.ResourceTable.IdOf(defType, name);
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
	}
}
