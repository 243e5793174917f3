// Stand-in for Android.App.Activity and Application: a screen on the phone's activity stack, its content view tree
// and its lifecycle hooks, which AndroidHost.Phone calls in Android's order.
using System;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
	public class ContextThemeWrapper : ContextWrapper
	{
	}
}

namespace Android.App
{
	internal enum LifeState
	{
		Initial,
		Created,
		Started,
		Resumed,
		Destroyed,
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }

		public bool MainLauncher { get; set; }

		public string Icon { get; set; }

		public ScreenOrientation ScreenOrientation { get; set; }

		public LaunchMode LaunchMode { get; set; }
	}

	public enum Result
	{
		Ok = -1,
	}

	public class Application : ContextWrapper
	{
		internal static readonly Application Instance = new Application();

		public static Context Context => Instance;
	}

	public class Activity : ContextThemeWrapper
	{
		readonly FrameLayout decor;
		string title;

		public Activity()
		{
			decor = new FrameLayout(this) { Id = AndroidHost.ResourceTable.ContentId };
		}

		internal LifeState State { get; set; }

		internal View DecorView => decor;

		public Intent Intent { get; set; }

		public string Title
		{
			get => title ?? (GetType().GetCustomAttribute<ActivityAttribute>(false)?.Label);
			set => title = value;
		}

		public ScreenOrientation RequestedOrientation { get; set; }

		public Application Application => Application.Instance;

		public LayoutInflater LayoutInflater => LayoutInflater.From(this);

		public FragmentManager FragmentManager { get; } = new FragmentManager();

		public bool IsFinishing { get; internal set; }

		public void SetContentView(int layoutResID)
		{
			decor.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, decor, true);
		}

		public View FindViewById(int id)
		{
			return decor.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)decor.FindViewById(id);
		}

		public void RunOnUiThread(Action action)
		{
			AndroidHost.Looper.RunOnUiThread(action);
		}

		public virtual void Finish()
		{
			AndroidHost.Phone.Finish(this);
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		/// <summary>
		/// Nothing here checks that overrides call this base method, whereas Android throws
		/// SuperNotCalledException when an activity's OnCreate skips it.
		/// </summary>
		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual void OnLowMemory()
		{
		}

		internal virtual void PerformCreate()
		{
			// Always passes a null bundle, so no saved state comes back, whereas Android passes
			// the saved Bundle when it recreates an activity.
			OnCreate(null);
			State = LifeState.Created;
		}

		internal virtual void PerformStart(bool restart)
		{
			if (restart)
				OnRestart();
			OnStart();
			State = LifeState.Started;
		}

		internal virtual void PerformResume()
		{
			OnResume();
			State = LifeState.Resumed;
		}

		internal virtual void PerformPause()
		{
			OnPause();
			State = LifeState.Started;
		}

		internal virtual void PerformStop()
		{
			OnStop();
			State = LifeState.Created;
		}

		internal virtual void PerformDestroy()
		{
			OnDestroy();
			State = LifeState.Destroyed;
		}
	}

	// Stand-in for the platform's legacy android.app.FragmentManager, which this app never fills.
	public class FragmentManager : Java.Lang.Object
	{
		public int BackStackEntryCount => 0;

		public void PopBackStack()
		{
		}
	}

	public class ActionBar : Java.Lang.Object
	{
	}

	public enum NotificationImportance
	{
		Default = 3,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }

		public string Name { get; }

		public NotificationImportance Importance { get; }

		public string Description { get; set; }
	}
}

namespace Android.App.Assist
{
	public class AssistStructure : Java.Lang.Object
	{
	}
}

namespace Android.Database
{
	public class ContentObservable : Java.Lang.Object
	{
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
	}

	public static class ContactsContract
	{
		public static class Contacts
		{
		}
	}
}
