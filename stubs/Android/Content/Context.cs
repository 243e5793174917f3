// Stand-in for Android.Content: Context (what an activity, a fragment's host and the application share),
// ContextWrapper, Intent with real extras, and the dialog callback types.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";

		public virtual Resources Resources => Resources.Instance;

		public virtual AssetManager Assets => AssetManager.Instance;

		public virtual string PackageName => AndroidHost.Manifest.Package;

		public virtual PackageManager PackageManager => PackageManager.Instance;

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public virtual void StartActivity(Intent intent)
		{
			AndroidHost.Phone.StartActivity(this, intent);
		}

		/// <summary>
		/// Only the input method service exists in this stub, and any other name gives null,
		/// whereas Android returns the named system service.
		/// </summary>
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			return name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
		}

		/// <summary>
		/// Every permission reads as granted here, whereas Android returns a denied result for one
		/// the app has not been granted.
		/// </summary>
		public virtual Permission CheckSelfPermission(string permission)
		{
			return Permission.Granted;
		}

		/// <summary>
		/// Does nothing here, whereas Android delivers the intent to matching receivers.
		/// </summary>
		public virtual void SendBroadcast(Intent intent)
		{
		}
	}

	public class ContextWrapper : Context
	{
	}

	public interface IDialogInterface : Android.Runtime.IJavaObject
	{
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	[Flags]
	public enum ActivityFlags
	{
		ClearTop = 0x04000000,
		SingleTop = 0x20000000,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Type Component { get; set; }

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public ActivityFlags Flags { get; set; }

		public Bundle Extras { get; } = new Bundle();

		internal Intent Target { get; set; }

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			Extras.PutString(name, value);
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			Extras.PutInt(name, value);
			return this;
		}

		public Intent PutExtra(string name, bool value)
		{
			Extras.PutBoolean(name, value);
			return this;
		}

		public string GetStringExtra(string name)
		{
			return Extras.GetString(name);
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			return Extras.GetInt(name, defaultValue);
		}

		public bool GetBooleanExtra(string name, bool defaultValue)
		{
			return Extras.GetBoolean(name, defaultValue);
		}

		public long GetLongExtra(string name, long defaultValue)
		{
			return Extras.GetLong(name, defaultValue);
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser) { Target = target };
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public override string ToString()
		{
			if (Component != null)
				return "Intent { cmp=" + Component.Name + " }";
			return "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + " }";
		}
	}
}
