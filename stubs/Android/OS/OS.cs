// Stand-in for Android.OS: Bundle (typed key/value store), Build (SDK level), Environment, IBinder, Handler.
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

		public Bundle(Bundle other)
		{
			PutAll(other);
		}

		public bool IsEmpty => values.Count == 0;

		public int Size() => values.Count;

		public ICollection<string> KeySet() => values.Keys;

		public bool ContainsKey(string key) => key != null && values.ContainsKey(key);

		public void Remove(string key) => values.Remove(key);

		public void Clear() => values.Clear();

		public void PutAll(Bundle other)
		{
			if (other == null)
				return;
			foreach (var pair in other.values)
				values[pair.Key] = pair.Value;
		}

		public void PutString(string key, string value) => values[key] = value;

		public void PutInt(string key, int value) => values[key] = value;

		public void PutBoolean(string key, bool value) => values[key] = value;

		public void PutLong(string key, long value) => values[key] = value;

		public void PutDouble(string key, double value) => values[key] = value;

		public void PutFloat(string key, float value) => values[key] = value;

		public void PutStringArrayList(string key, IList<string> value) => values[key] = value;

		public void PutBundle(string key, Bundle value) => values[key] = value;

		public string GetString(string key) => Get(key, (string)null);

		public string GetString(string key, string defaultValue) => Get(key, defaultValue) ?? defaultValue;

		public int GetInt(string key) => Get(key, 0);

		public int GetInt(string key, int defaultValue) => Get(key, defaultValue);

		public bool GetBoolean(string key) => Get(key, false);

		public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);

		public long GetLong(string key) => GetLong(key, 0L);

		public long GetLong(string key, long defaultValue)
		{
			if (key != null && values.TryGetValue(key, out var v) && (v is long || v is int))
				return Convert.ToInt64(v);
			return defaultValue;
		}

		public double GetDouble(string key) => Get(key, 0.0);

		public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);

		public float GetFloat(string key) => Get(key, 0f);

		public IList<string> GetStringArrayList(string key) => Get(key, (IList<string>)null);

		public Bundle GetBundle(string key) => Get(key, (Bundle)null);

		public Java.Lang.Object Get(string key)
		{
			if (key == null || !values.TryGetValue(key, out var v) || v == null)
				return null;
			return v switch
			{
				Java.Lang.Object o => o,
				string s => s,
				int i => i,
				bool b => b,
				_ => new Java.Lang.String(v.ToString()),
			};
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
		M = 23,
		N = 24,
		O = 26,
		P = 28,
		Q = 29,
		R = 30,
		S = 31,
		Tiramisu = 33,
	}

	public static class Build
	{
		public static string Manufacturer => "GBDDC";

		public static string Model => "Stand-in phone";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;

			public static string Release => "13";
		}
	}

	public static class Environment
	{
		public static string DirectoryPictures => "Pictures";

		public static string DirectoryDownloads => "Download";

		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));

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

	public class Handler : Java.Lang.Object
	{
		public Handler()
		{
		}

		public Handler(Looper looper)
		{
		}

		public bool Post(Action action)
		{
			AndroidHost.Looper.Post(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			AndroidHost.Looper.Post(action);
			return true;
		}
	}

	public sealed class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();
	}
}
