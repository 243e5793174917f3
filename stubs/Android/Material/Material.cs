// Stand-in for Google.Android.Material: Snackbar (recorded like a toast), NavigationBarView/BottomNavigationView
// (a menu; setting SelectedItemId raises ItemSelected, as tapping a tab does).
using System;
using Android.Content;
using Android.Views;

namespace Google.Android.Material.Snackbar
{
	public class Snackbar : Java.Lang.Object
	{
		public const int LengthIndefinite = -2;
		public const int LengthShort = -1;

		readonly string text;

		Snackbar(View view, string text)
		{
			View = view;
			this.text = text;
		}

		public View View { get; }

		internal string Text => text;

		internal string ActionText { get; private set; }

		internal Action<View> Action { get; private set; }

		/// <summary>
		/// The duration is ignored in this stub; in the Material library it sets how long the bar
		/// stays on screen.
		/// </summary>
		public static Snackbar Make(View view, string text, int duration)
		{
			return new Snackbar(view, text);
		}

		public Snackbar SetAction(string text, Action<View> clickHandler)
		{
			ActionText = text;
			Action = clickHandler;
			return this;
		}

		public void Show()
		{
			AndroidHost.Phone.ShowSnackbar(this);
		}
	}
}

namespace Google.Android.Material.Navigation
{
	public class NavigationBarView : global::Android.Widget.FrameLayout
	{
		int selected;

		public NavigationBarView(Context context) : base(context)
		{
		}

		public IMenu Menu { get; } = new global::Android.Views.Menu();

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public event EventHandler<ItemReselectedEventArgs> ItemReselected;

		public int SelectedItemId
		{
			get => selected != 0 ? selected : Menu.Size() > 0 ? Menu.GetItem(0).ItemId : 0;
			set
			{
				var item = Menu.FindItem(value);
				if (item == null)
					return;
				if (ItemReselected != null && value == SelectedItemId)
				{
					ItemReselected(this, new ItemReselectedEventArgs(item));
					return;
				}
				var args = new ItemSelectedEventArgs(true, item);
				ItemSelected?.Invoke(this, args);
				if (ItemSelected == null || args.Handled)
				{
					selected = value;
					for (var i = 0; i < Menu.Size(); i++)
						Menu.GetItem(i).SetChecked(Menu.GetItem(i).ItemId == value);
				}
			}
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(bool handled, IMenuItem item)
			{
				Handled = handled;
				Item = item;
			}

			public bool Handled { get; set; }

			public IMenuItem Item { get; }
		}

		public class ItemReselectedEventArgs : EventArgs
		{
			public ItemReselectedEventArgs(IMenuItem item)
			{
				Item = item;
			}

			public IMenuItem Item { get; }
		}
	}
}

namespace Google.Android.Material.BottomNavigation
{
	public class BottomNavigationView : Google.Android.Material.Navigation.NavigationBarView
	{
		public BottomNavigationView(Context context) : base(context)
		{
		}
	}

	public class BottomNavigationMenuView : ViewGroup
	{
		public BottomNavigationMenuView(Context context) : base(context)
		{
		}

		/// <summary>
		/// Does nothing here; the Material class rebuilds its item views from the menu.
		/// </summary>
		public void UpdateMenuView()
		{
		}
	}

	public class BottomNavigationItemView : global::Android.Widget.FrameLayout
	{
		public BottomNavigationItemView(Context context) : base(context)
		{
		}

		public AndroidX.AppCompat.View.Menu.MenuItemImpl ItemData { get; set; }

		public void SetShifting(bool shifting)
		{
		}

		/// <summary>
		/// Keeps no state in this stub, unlike the Material item view, which shows itself as
		/// checked.
		/// </summary>
		public void SetChecked(bool value)
		{
		}
	}
}
