// Stand-in for Android.Views.View and ViewGroup: view objects that keep their state (id, tag, visibility, enabled,
// children) and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public class View : Java.Lang.Object
	{
		static int nextGeneratedId = 1;
		int measuredWidth;
		int measuredHeight;

		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public virtual int Id { get; set; } = NoId;

		public const int NoId = -1;

		public Java.Lang.Object Tag { get; set; }

		public ViewStates Visibility { get; set; }

		public virtual bool Enabled { get; set; } = true;

		public bool Clickable { get; set; } = true;

		public bool Focusable { get; set; }

		public bool FocusableInTouchMode { get; set; }

		public float Rotation { get; set; }

		public int ScrollX { get; private set; }

		public int ScrollY { get; private set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public IViewParent Parent { get; internal set; }

		public Android.OS.IBinder WindowToken => Android.OS.WindowToken.Instance;

		public bool HasFocus { get; private set; }

		public Color BackgroundColor { get; private set; }

		public int BackgroundResource { get; private set; }

		public int MeasuredWidth => measuredWidth;

		public int MeasuredHeight => measuredHeight;

		public int Width => measuredWidth > 0 ? measuredWidth : NaturalSize().Width;

		public int PaddingLeft { get; private set; }

		public int PaddingTop { get; private set; }

		public int PaddingRight { get; private set; }

		public int PaddingBottom { get; private set; }

		// The fragment whose view this is (set by the fragment manager).
		internal object Owner { get; set; }

		public event EventHandler Click;

		public event EventHandler<TouchEventArgs> Touch;

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		IOnTouchListener touchListener;

		public static int GenerateViewId()
		{
			// Android wraps its counter back to 1 once it passes 0x00FFFFFF; this stub only masks
			// the count to 24 bits.
			return 0x00FFFFFF & Interlocked.Increment(ref nextGeneratedId);
		}

		public void SetOnTouchListener(IOnTouchListener listener)
		{
			touchListener = listener;
		}

		public virtual bool PerformClick()
		{
			var handled = false;
			if (Click != null)
			{
				Click(this, EventArgs.Empty);
				handled = true;
			}
			return handled;
		}

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (touchListener != null && Enabled && touchListener.OnTouch(this, e))
				return true;
			// The Touch event runs only when no listener took the event; in Mono.Android, Touch is
			// itself carried by the touch listener, so SetOnTouchListener and Touch replace each
			// other there. No click follows a touch here.
			if (Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			return false;
		}

		public View FindViewById(int id)
		{
			return FindViewTraversal(v => v.Id == id && id != NoId);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public View FindViewWithTag(Java.Lang.Object tag)
		{
			return tag == null ? null : FindViewTraversal(v => v.Tag != null && (v.Tag.Equals(tag) || tag.Equals(v.Tag)));
		}

		internal virtual View FindViewTraversal(Func<View, bool> match)
		{
			return match(this) ? this : null;
		}

		public bool Post(Action action)
		{
			AndroidHost.Looper.Post(action);
			return true;
		}

		/// <summary>
		/// The measure specs are ignored here; Android sizes the view from them, while this stub
		/// takes the view's NaturalSize.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var size = NaturalSize();
			measuredWidth = size.Width;
			measuredHeight = size.Height;
		}

		internal virtual (int Width, int Height) NaturalSize()
		{
			return (1080, 0);
		}

		/// <summary>
		/// Focusable is not checked, and the event fires even when the view already had focus;
		/// Android returns false for a view that cannot take focus and reports only real changes.
		/// </summary>
		public bool RequestFocus()
		{
			HasFocus = true;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			return true;
		}

		public void ClearFocus()
		{
			if (!HasFocus)
				return;
			HasFocus = false;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
		}

		public void SetBackgroundColor(Color color)
		{
			BackgroundColor = color;
		}

		public void SetBackgroundResource(int resId)
		{
			BackgroundResource = resId;
		}

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public void ScrollBy(int x, int y)
		{
			ScrollX += x;
			ScrollY += y;
		}

		public void Invalidate()
		{
		}

		public void ForceLayout()
		{
		}

		public void DestroyDrawingCache()
		{
		}

		public interface IOnTouchListener : Android.Runtime.IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}
	}

	public interface IViewParent : Android.Runtime.IJavaObject
	{
	}

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public int ChildCount => children.Count;

		internal IReadOnlyList<View> Children => children;

		public View GetChildAt(int index)
		{
			return index >= 0 && index < children.Count ? children[index] : null;
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1);
		}

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.Parent = this;
			// An index past the end is appended here; Android throws IndexOutOfBoundsException for
			// it, and -1 means append in both.
			if (index < 0 || index > children.Count)
				children.Add(child);
			else
				children.Insert(index, child);
		}

		public void AddView(View child, LayoutParams layoutParams)
		{
			child.LayoutParameters = layoutParams;
			AddView(child, -1);
		}

		public virtual void RemoveView(View view)
		{
			if (children.Remove(view))
				view.Parent = null;
		}

		public void RemoveViews(int start, int count)
		{
			for (var i = 0; i < count && start < children.Count; i++)
				RemoveView(children[start]);
		}

		public void RemoveAllViews()
		{
			foreach (var child in children)
				child.Parent = null;
			children.Clear();
		}

		internal override View FindViewTraversal(Func<View, bool> match)
		{
			if (match(this))
				return this;
			foreach (var child in children.ToArray())
			{
				var found = child.FindViewTraversal(match);
				if (found != null)
					return found;
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public int LeftMargin { get; set; }

			public int TopMargin { get; set; }

			public int RightMargin { get; set; }

			public int BottomMargin { get; set; }
		}
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly float x;
		readonly float y;

		MotionEvent(MotionEventActions action, float x, float y)
		{
			Action = action;
			this.x = x;
			this.y = y;
		}

		public MotionEventActions Action { get; }

		public long EventTime { get; private set; }

		public float GetX()
		{
			return x;
		}

		public float GetY()
		{
			return y;
		}

		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			return new MotionEvent(action, x, y) { EventTime = eventTime };
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags
	{
	}

	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
	}

	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
		{
			return true;
		}

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			return true;
		}
	}
}
