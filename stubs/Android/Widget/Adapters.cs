// Stand-in for Android.Widget adapter views: adapters (BaseAdapter, ArrayAdapter), ListView/GridView (rows come from
// the adapter's GetView, rendered after layout), Spinner (selection and ItemSelected fired after layout, as on a device),
// and PopupMenu.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Java.Lang
{
	public partial class Object
	{
		// A Java object for any managed value (strings, numbers and Java objects keep value equality).
		internal static Object Wrap(object value)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return o;
				case string s: return new String(s);
				case int i: return new Integer(i);
				case bool b: return new Boolean(b);
				default: return new Wrapper(value);
			}
		}

		sealed class Wrapper : Object
		{
			internal readonly object Value;

			internal Wrapper(object value)
			{
				Value = value;
			}

			public override bool Equals(object obj) => obj is Wrapper w ? Equals(w.Value, Value) : Equals(obj, Value);

			public override int GetHashCode() => Value.GetHashCode();

			public override string ToString() => Value.ToString();
		}
	}
}

namespace Android.Widget
{
	public interface IAdapter : Android.Runtime.IJavaObject
	{
		int Count { get; }

		Java.Lang.Object GetItem(int position);

		long GetItemId(int position);

		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter
	{
	}

	public interface ISpinnerAdapter : IAdapter
	{
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		readonly List<Action> observers = new List<Action>();

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged()
		{
			foreach (var observer in observers.ToArray())
				observer();
		}

		internal void Observe(Action observer)
		{
			observers.Add(observer);
		}

		internal void Unobserve(Action observer)
		{
			observers.Remove(observer);
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public BaseAdapter()
		{
		}

		public abstract T this[int position] { get; }

		public override Java.Lang.Object GetItem(int position)
		{
			return Java.Lang.Object.Wrap(this[position]);
		}
	}

	public class ArrayAdapter : BaseAdapter
	{
		internal readonly List<object> Items = new List<object>();
		readonly Context context;

		public ArrayAdapter(Context context, int resource)
		{
			this.context = context;
		}

		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
		{
			var adapter = new ArrayAdapter(context, textViewResId);
			adapter.Items.AddRange(context.Resources.GetStringArray(textArrayResId));
			return adapter;
		}

		public override int Count => Items.Count;

		public override Java.Lang.Object GetItem(int position)
		{
			// A position out of range gives null here, unlike Android, which throws
			// IndexOutOfBoundsException.
			return position >= 0 && position < Items.Count ? Java.Lang.Object.Wrap(Items[position]) : null;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public int GetPosition(Java.Lang.Object item)
		{
			for (var i = 0; i < Items.Count; i++)
			{
				if (Equals(Java.Lang.Object.Wrap(Items[i]), item))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// This body is empty and the resource is dropped, while Android stores it as the layout
		/// for drop-down rows.
		/// </summary>
		public void SetDropDownViewResource(int resource)
		{
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// The layout resource given to the constructor is ignored and each row is a bare
			// TextView, while Android inflates that resource for the row.
			var view = convertView as TextView ?? new TextView(context ?? parent?.Context);
			view.Text = GetItem(position)?.ToString() ?? "";
			return view;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource)
		{
			Items.AddRange(objects.Cast<object>());
		}

		public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource)
		{
			Items.AddRange(objects.Cast<object>());
		}

		public int GetPosition(T item)
		{
			return Items.FindIndex(i => Equals(i, item));
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		public const int InvalidPosition = -1;

		internal abstract IAdapter RawAdapter { get; }

		public int Count => RawAdapter?.Count ?? 0;

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public event EventHandler<NothingSelectedEventArgs> NothingSelected;

		public virtual int SelectedItemPosition => InvalidPosition;

		public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? RawAdapter.GetItem(SelectedItemPosition) : null;

		public long GetItemIdAtPosition(int position)
		{
			// A negative position is passed on to the adapter here, while Android returns
			// long.MinValue for it, as it does for a null adapter.
			return RawAdapter?.GetItemId(position) ?? long.MinValue;
		}

		public virtual void SetSelection(int position)
		{
		}

		public bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null)
				return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		internal void RaiseItemSelected(int position)
		{
			// The selected row view is always null in the event here, while Android passes the
			// view at that position.
			if (position < 0)
				NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
			else
				ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, RawAdapter.GetItemId(position)));
		}

		// android:entries from a layout.
		internal abstract void SetEntries(string[] entries);

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }

			public View View { get; }

			public int Position { get; }

			public long Id { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }

			public View View { get; }

			public int Position { get; }

			public long Id { get; }
		}

		public class NothingSelectedEventArgs : EventArgs
		{
			public NothingSelectedEventArgs(AdapterView parent)
			{
				Parent = parent;
			}

			public AdapterView Parent { get; }
		}
	}

	public abstract class AbsListView : AdapterView
	{
		IListAdapter adapter;
		bool renderPosted;

		protected AbsListView(Context context) : base(context)
		{
		}

		public IListAdapter Adapter
		{
			get => adapter;
			set
			{
				(adapter as BaseAdapter)?.Unobserve(Invalidated);
				adapter = value;
				(adapter as BaseAdapter)?.Observe(Invalidated);
				RemoveAllViews();
				Invalidated();
			}
		}

		internal override IAdapter RawAdapter => adapter;

		internal override void SetEntries(string[] entries)
		{
			Adapter = new ArrayAdapter<string>(Context, AndroidHost.ResourceTable.SimpleListItem1, entries);
		}

		void Invalidated()
		{
			if (renderPosted)
				return;
			renderPosted = true;
			AndroidHost.Looper.Post(Render);
		}

		// Lays out the rows: one GetView per item, as a device does when the list is shown.
		internal void Render()
		{
			renderPosted = false;
			RemoveAllViews();
			if (adapter == null)
				return;
			for (var i = 0; i < adapter.Count; i++)
			{
				// Every item gets a new view here and none is recycled, since convertView is
				// always null, while Android builds only the visible rows and passes recycled
				// views back in.
				var row = adapter.GetView(i, null, this);
				if (row == null)
					continue;
				if (row.Parent is ViewGroup old)
					old.RemoveView(row);
				AddView(row);
			}
		}

		internal bool RenderPending => renderPosted;

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context)
		{
		}
	}

	public class GridView : AbsListView
	{
		public GridView(Context context) : base(context)
		{
		}

		public int NumColumns { get; private set; } = 1;

		public void SetNumColumns(int numColumns)
		{
			NumColumns = numColumns;
		}

		/// <summary>
		/// Column width and spacing are ignored here, while Android applies them to the grid's
		/// layout.
		/// </summary>
		public void SetColumnWidth(int columnWidth)
		{
		}

		public void SetHorizontalSpacing(int spacing)
		{
		}

		public void SetVerticalSpacing(int spacing)
		{
		}
	}

	public abstract class AbsSpinner : AdapterView
	{
		ISpinnerAdapter adapter;
		int selected = InvalidPosition;
		int fired = InvalidPosition;
		bool checkPosted;

		protected AbsSpinner(Context context) : base(context)
		{
		}

		public ISpinnerAdapter Adapter
		{
			get => adapter;
			set
			{
				(adapter as BaseAdapter)?.Unobserve(DataChanged);
				adapter = value;
				(adapter as BaseAdapter)?.Observe(DataChanged);
				fired = InvalidPosition;
				selected = adapter != null && adapter.Count > 0 ? 0 : InvalidPosition;
				PostSelectionCheck();
			}
		}

		internal override IAdapter RawAdapter => adapter;

		public override int SelectedItemPosition => selected;

		public override void SetSelection(int position)
		{
			if (adapter == null || position < 0 || position >= adapter.Count)
				return;
			selected = position;
			PostSelectionCheck();
		}

		internal override void SetEntries(string[] entries)
		{
			Adapter = new ArrayAdapter<string>(Context, AndroidHost.ResourceTable.SimpleSpinnerItem, entries);
		}

		void DataChanged()
		{
			var count = adapter?.Count ?? 0;
			if (selected >= count)
				selected = count - 1;
			if (selected < 0 && count > 0)
				selected = 0;
			PostSelectionCheck();
		}

		// On a device onItemSelected comes after layout, once, when the selected position differs from the last one reported.
		void PostSelectionCheck()
		{
			if (checkPosted)
				return;
			checkPosted = true;
			AndroidHost.Looper.Post(() =>
			{
				checkPosted = false;
				if (selected == fired)
					return;
				fired = selected;
				RaiseItemSelected(selected);
			});
		}
	}

	public class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context)
		{
		}
	}

	public class PopupMenu : Java.Lang.Object
	{
		readonly Context context;

		public PopupMenu(Context context, View anchor)
		{
			this.context = context;
			Anchor = anchor;
		}

		public View Anchor { get; }

		public IMenu Menu { get; } = new Menu();

		public MenuInflater MenuInflater => new MenuInflater(context);

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		public event EventHandler<DismissEventArgs> DismissEvent;

		public void Show()
		{
			AndroidHost.Phone.ShowPopup(this);
		}

		public void Dismiss()
		{
			AndroidHost.Phone.DismissPopup(this);
			DismissEvent?.Invoke(this, new DismissEventArgs(this));
		}

		internal void Choose(IMenuItem item)
		{
			AndroidHost.Phone.DismissPopup(this);
			MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item)
			{
				Handled = handled;
				Item = item;
			}

			public bool Handled { get; set; }

			public IMenuItem Item { get; }
		}

		public class DismissEventArgs : EventArgs
		{
			public DismissEventArgs(PopupMenu menu)
			{
				Menu = menu;
			}

			public PopupMenu Menu { get; }
		}
	}
}
