// Stand-in for Android.Content.PM: the package manager (this app's own package info), permissions and activity options.
using System.Collections.Generic;

namespace Android.Content.PM
{
	public enum Permission
	{
		Granted = 0,
	}

	public enum ScreenOrientation
	{
		Landscape = 0,
		Portrait = 1,
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTask = 2,
	}

	[System.Flags]
	public enum PackageInfoFlags
	{
		MatchDefaultOnly = 0x10000,
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }

		public string VersionName { get; set; }

		public int VersionCode { get; set; }
	}

	public class ResolveInfo : Java.Lang.Object
	{
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			if (packageName != AndroidHost.Manifest.Package)
				throw new NameNotFoundException(packageName);
			return new PackageInfo { PackageName = packageName, VersionName = AndroidHost.Manifest.VersionName, VersionCode = AndroidHost.Manifest.VersionCode };
		}

		/// <summary>
		/// Always an empty list here, whereas Android lists the activities that can handle the
		/// intent.
		/// </summary>
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
		{
			return new List<ResolveInfo>();
		}

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}
	}
}
