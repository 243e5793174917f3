// Stand-in for Android.OS: Bundle (typed key/value store), Build (SDK level), Environment, IBinder.
using System;
using System.Collections.Generic;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public void PutString(string key, string value) => values[key] = value;

		public void PutInt(string key, int value) => values[key] = value;

		public void PutBoolean(string key, bool value) => values[key] = value;

		public string GetString(string key) => Get(key, (string)null);

		public string GetString(string key, string defaultValue) => Get(key, defaultValue) ?? defaultValue;

		public int GetInt(string key) => Get(key, 0);

		public int GetInt(string key, int defaultValue) => Get(key, defaultValue);

		public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);

		public long GetLong(string key, long defaultValue)
		{
			// An int stored under the key is also returned here; Android's Bundle.getLong gives
			// the default for an int.
			if (key != null && values.TryGetValue(key, out var v) && (v is long || v is int))
				return Convert.ToInt64(v);
			return defaultValue;
		}

		T Get<T>(string key, T defaultValue)
		{
			if (key != null && values.TryGetValue(key, out var v) && v is T t)
				return t;
			return defaultValue;
		}
	}

	public enum BuildVersionCodes
	{
		O = 26,
		Tiramisu = 33,
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Always API 33 in this stub; Android reports the device's own level.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
		}
	}

	public static class Environment
	{
		public static string DirectoryPictures => "Pictures";

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			return new Java.IO.File(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), type));
		}
	}

	public interface IBinder : Android.Runtime.IJavaObject
	{
	}

	internal sealed class WindowToken : Java.Lang.Object, IBinder
	{
		internal static readonly WindowToken Instance = new WindowToken();
	}
}
