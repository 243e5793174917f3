// Stand-in for AndroidX.AppCompat (AppCompatActivity, its ActionBar and Toolbar, AppCompat's AlertDialog) and the
// AndroidX/Material namespaces the app only imports (RecyclerView, CoordinatorLayout, Tabs, Badge).
using System;
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
		{
			SupportActionBar = new ActionBar(toolbar);
		}
	}

	public class ActionBar : Java.Lang.Object
	{
		readonly AndroidX.AppCompat.Widget.Toolbar toolbar;

		internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
		{
			this.toolbar = toolbar;
		}

		public string Title
		{
			get => toolbar?.Title;
			set
			{
				if (toolbar != null)
					toolbar.Title = value;
			}
		}

		public void SetDisplayHomeAsUpEnabled(bool value)
		{
		}

		public void SetHomeButtonEnabled(bool value)
		{
		}

		public void SetDisplayShowTitleEnabled(bool value)
		{
		}

		public void Hide()
		{
		}

		public void Show()
		{
		}
	}

	public class AlertDialog : Android.App.Dialog
	{
		public AlertDialog(Context context) : base(context)
		{
		}

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			SetButton(this, whichButton, text, handler);
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context)
			{
				dialog = new AlertDialog(context);
			}

			public Context Context => dialog.Context;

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

			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				return SetNeutralButton(dialog.Context.GetString(textId), handler);
			}

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.Items = items;
				dialog.ItemHandler = handler;
				return this;
			}

			public Builder SetView(global::Android.Views.View view)
			{
				dialog.SetView(view);
				return this;
			}

			public Builder SetView(int layoutResId)
			{
				dialog.SetView(LayoutInflater.From(dialog.Context).Inflate(layoutResId, null, false));
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				dialog.SetCancelable(cancelable);
				return this;
			}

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

		public string Subtitle { get; set; }
	}
}

namespace AndroidX.RecyclerView.Widget
{
	public class RecyclerView : Android.Views.ViewGroup
	{
		public RecyclerView(Context context) : base(context)
		{
		}
	}
}

namespace AndroidX.CoordinatorLayout.Widget
{
	public class CoordinatorLayout : Android.Views.ViewGroup
	{
		public CoordinatorLayout(Context context) : base(context)
		{
		}
	}
}

namespace Google.Android.Material.Tabs
{
	public class TabLayout : global::Android.Widget.HorizontalScrollView
	{
		public TabLayout(Context context) : base(context)
		{
		}
	}
}

namespace Google.Android.Material.Badge
{
	public class BadgeDrawable : global::Android.Graphics.Drawables.Drawable
	{
	}
}
