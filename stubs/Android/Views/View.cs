// Stand-in for Android.Views.View and ViewGroup: view objects that keep their state (id, tag, visibility, enabled,
// children) and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.OS;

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

		public bool LongClickable { get; set; }

		public bool Focusable { get; set; }

		public bool FocusableInTouchMode { get; set; }

		public bool Selected { get; set; }

		public bool Activated { get; set; }

		public float Rotation { get; set; }

		public float Alpha { get; set; } = 1f;

		public float ScaleX { get; set; } = 1f;

		public float ScaleY { get; set; } = 1f;

		public float TranslationX { get; set; }

		public float TranslationY { get; set; }

		public int ScrollX { get; private set; }

		public int ScrollY { get; private set; }

		public string ContentDescription { get; set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public IViewParent Parent { get; internal set; }

		public View RootView
		{
			get
			{
				View v = this;
				while (v.Parent is View p)
					v = p;
				return v;
			}
		}

		public Android.OS.IBinder WindowToken => Android.OS.WindowToken.Instance;

		public bool HasFocus { get; private set; }

		public bool IsFocused => HasFocus;

		public bool IsShown
		{
			get
			{
				for (View v = this; v != null; v = v.Parent as View)
					if (v.Visibility != ViewStates.Visible)
						return false;
				return true;
			}
		}

		public Color BackgroundColor { get; private set; }

		public int BackgroundResource { get; private set; }

		public int MeasuredWidth => measuredWidth;

		public int MeasuredHeight => measuredHeight;

		public int Width => measuredWidth > 0 ? measuredWidth : NaturalSize().Width;

		public int Height => measuredHeight > 0 ? measuredHeight : NaturalSize().Height;

		public int PaddingLeft { get; private set; }

		public int PaddingTop { get; private set; }

		public int PaddingRight { get; private set; }

		public int PaddingBottom { get; private set; }

		// The fragment whose view this is (set by the fragment manager).
		internal object Owner { get; set; }

		public event EventHandler Click;

		public event EventHandler<LongClickEventArgs> LongClick;

		public event EventHandler<TouchEventArgs> Touch;

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		IOnTouchListener touchListener;
		IOnClickListener clickListener;

		public static int GenerateViewId()
		{
			return 0x00FFFFFF & Interlocked.Increment(ref nextGeneratedId);
		}

		public void SetOnTouchListener(IOnTouchListener listener)
		{
			touchListener = listener;
		}

		public void SetOnClickListener(IOnClickListener listener)
		{
			clickListener = listener;
		}

		public virtual bool PerformClick()
		{
			var handled = false;
			if (clickListener != null)
			{
				clickListener.OnClick(this);
				handled = true;
			}
			if (Click != null)
			{
				Click(this, EventArgs.Empty);
				handled = true;
			}
			return handled;
		}

		public bool PerformLongClick()
		{
			if (LongClick == null)
				return false;
			var args = new LongClickEventArgs(true);
			LongClick(this, args);
			return args.Handled;
		}

		internal bool HasClickHandler => Click != null || clickListener != null;

		internal bool HasTouchHandler => Touch != null || touchListener != null;

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (touchListener != null && Enabled && touchListener.OnTouch(this, e))
				return true;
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

		public T FindViewWithTag<T>(Java.Lang.Object tag) where T : View
		{
			return (T)FindViewWithTag(tag);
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

		public bool PostDelayed(Action action, long delayMillis)
		{
			AndroidHost.Looper.PostDelayed(action, delayMillis);
			return true;
		}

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

		public void ScrollTo(int x, int y)
		{
			ScrollX = x;
			ScrollY = y;
		}

		public void Invalidate()
		{
		}

		public void ForceLayout()
		{
		}

		public void RequestLayout()
		{
		}

		public void DestroyDrawingCache()
		{
		}

		public void BringToFront()
		{
		}

		public interface IOnTouchListener : Android.Runtime.IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public interface IOnClickListener : Android.Runtime.IJavaObject
		{
			void OnClick(View v);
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

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
			{
				return size | (int)mode;
			}
		}
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 0x40000000,
		AtMost = unchecked((int)0x80000000),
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

		public int IndexOfChild(View child)
		{
			return children.IndexOf(child);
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

		public void AddView(View child, int index, LayoutParams layoutParams)
		{
			child.LayoutParameters = layoutParams;
			AddView(child, index);
		}

		public void AddView(View child, int width, int height)
		{
			AddView(child, new LayoutParams(width, height));
		}

		public virtual void RemoveView(View view)
		{
			if (children.Remove(view))
				view.Parent = null;
		}

		public void RemoveViewAt(int index)
		{
			RemoveView(children[index]);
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
			public const int FillParent = -1;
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

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Outside = 4,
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

		public MotionEventActions ActionMasked => Action;

		public float RawX => x;

		public float RawY => y;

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

		public void Recycle()
		{
		}
	}

	public enum SoftInput
	{
		StateHidden = 2,
		StateAlwaysHidden = 3,
		AdjustResize = 0x10,
		AdjustPan = 0x20,
	}

	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80,
		Fullscreen = 0x400,
		Secure = 0x2000,
	}

	public class Window : Java.Lang.Object
	{
		public void SetSoftInputMode(SoftInput mode)
		{
		}

		public void AddFlags(WindowManagerFlags flags)
		{
		}

		public void ClearFlags(WindowManagerFlags flags)
		{
		}

		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
		{
		}
	}

	public interface IWindowManager : Android.Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	public class Display : Java.Lang.Object
	{
		public int Width => 1080;

		public int Height => 1920;

		public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = 1080;
			outMetrics.HeightPixels = 1920;
			outMetrics.Density = 2.625f;
			outMetrics.DensityDpi = 420;
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2,
	}

	[Flags]
	public enum ShowFlags
	{
		None = 0,
		Implicit = 1,
		Forced = 2,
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

		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
		{
		}
	}
}
