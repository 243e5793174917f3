// Stand-in for AndroidX.AppCompat (AppCompatActivity, its ActionBar and Toolbar, AppCompat's AlertDialog) and the
// AndroidX/Material namespaces the app only imports (RecyclerView, CoordinatorLayout, Tabs, Badge).
using System;
using Android.Content;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		public ActionBar SupportActionBar { get; private set; }

		/// <summary>
		/// The toolbar is ignored here and a bare ActionBar is made, whereas in AppCompat the
		/// toolbar itself becomes the action bar.
		/// </summary>
		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
		{
			SupportActionBar = new ActionBar();
		}
	}

	public class ActionBar : Java.Lang.Object
	{
		internal ActionBar()
		{
		}

		/// <summary>
		/// Does nothing here, whereas AppCompat shows the up arrow.
		/// </summary>
		public void SetDisplayHomeAsUpEnabled(bool value)
		{
		}

		public void SetHomeButtonEnabled(bool value)
		{
		}
	}

	public class AlertDialog : Android.App.Dialog
	{
		public AlertDialog(Context context) : base(context)
		{
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context)
			{
				dialog = new AlertDialog(context);
			}

			public Builder SetTitle(string title)
			{
				dialog.Title = title;
				return this;
			}

			public Builder SetTitle(int titleId)
			{
				return SetTitle(dialog.Context.GetString(titleId));
			}

			public Builder SetMessage(string message)
			{
				dialog.Message = message;
				return this;
			}

			public Builder SetMessage(int messageId)
			{
				return SetMessage(dialog.Context.GetString(messageId));
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				SetButton(dialog, Android.App.AlertDialog.ButtonPositive, text, handler);
				return this;
			}

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				return SetPositiveButton(dialog.Context.GetString(textId), handler);
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				SetButton(dialog, Android.App.AlertDialog.ButtonNegative, text, handler);
				return this;
			}

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				return SetNegativeButton(dialog.Context.GetString(textId), handler);
			}

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				SetButton(dialog, Android.App.AlertDialog.ButtonNeutral, text, handler);
				return this;
			}

			/// <summary>
			/// Returns the same dialog on every call, whereas AppCompat's builder makes a new one
			/// each time.
			/// </summary>
			public AlertDialog Create()
			{
				return dialog;
			}

			public AlertDialog Show()
			{
				dialog.Show();
				return dialog;
			}
		}
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : Android.Widget.FrameLayout
	{
		public Toolbar(Context context) : base(context)
		{
		}

		public string Title { get; set; }
	}
}

namespace AndroidX.RecyclerView.Widget
{
	public class RecyclerView : Java.Lang.Object
	{
	}
}

namespace AndroidX.CoordinatorLayout.Widget
{
	public class CoordinatorLayout : Java.Lang.Object
	{
	}
}

namespace Google.Android.Material.Tabs
{
	public class TabLayout : Java.Lang.Object
	{
	}
}

namespace Google.Android.Material.Badge
{
	public class BadgeDrawable : global::Android.Graphics.Drawables.Drawable
	{
	}
}
