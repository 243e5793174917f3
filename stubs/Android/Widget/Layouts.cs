// Stand-in for Android.Widget containers and images: LinearLayout, RelativeLayout, FrameLayout, scroll views,
// ImageView (measured as its PNG's pixel size, identity image matrix), VideoView (records what it plays), Toast.
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public enum LayoutRules
	{
		LeftOf = 0,
		RightOf = 1,
		Above = 2,
		Below = 3,
		AlignParentLeft = 9,
		AlignParentTop = 10,
		AlignParentRight = 11,
		AlignParentBottom = 12,
		CenterInParent = 13,
		CenterHorizontal = 14,
		CenterVertical = 15,
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public Orientation Orientation { get; set; }

		public int WeightSum { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, float weight) : base(width, height)
			{
				Weight = weight;
			}

			public float Weight { get; set; }

			public GravityFlags Gravity { get; set; }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public void AddRule(LayoutRules verb)
			{
			}

			public void AddRule(LayoutRules verb, int subject)
			{
			}
		}
	}

	public class TableLayout : LinearLayout
	{
		public TableLayout(Context context) : base(context)
		{
		}
	}

	public class TableRow : LinearLayout
	{
		public TableRow(Context context) : base(context)
		{
		}
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context)
		{
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context)
		{
		}

		public bool FullScroll(FocusSearchDirection direction)
		{
			return true;
		}
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context)
		{
		}

		public bool FullScroll(FocusSearchDirection direction)
		{
			return true;
		}
	}

	public class ImageView : View
	{
		Bitmap bitmap;
		int resource;

		public ImageView(Context context) : base(context)
		{
		}

		// The drawable resource shown (0 when a bitmap or nothing is shown).
		public int ImageResource => resource;

		public Bitmap ImageBitmap => bitmap;

		public Matrix ImageMatrix => new Matrix();

		public ScaleType CurrentScaleType { get; private set; } = ScaleType.FitCenter;

		public bool AdjustViewBounds { get; set; }

		public void SetImageResource(int resId)
		{
			resource = resId;
			bitmap = null;
		}

		public void SetImageBitmap(Bitmap bm)
		{
			bitmap = bm;
			resource = 0;
		}

		public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
		{
			bitmap = null;
			resource = 0;
		}

		public void SetImageURI(Android.Net.Uri uri)
		{
			bitmap = uri?.Path != null && File.Exists(uri.Path) ? BitmapFactory.DecodeFile(uri.Path) : null;
			resource = 0;
		}

		public void SetScaleType(ScaleType scaleType)
		{
			CurrentScaleType = scaleType;
		}

		internal override (int Width, int Height) NaturalSize()
		{
			if (bitmap != null)
				return (bitmap.Width, bitmap.Height);
			var file = resource != 0 ? AndroidHost.ResourceTable.DrawableFile(resource) : null;
			return file != null ? PngSize(file) : (0, 0);
		}

		static (int, int) PngSize(string path)
		{
			var header = new byte[24];
			using (var stream = File.OpenRead(path))
			{
				if (stream.Read(header, 0, 24) < 24 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
					return (0, 0);
			}
			int Int(int at) => (header[at] << 24) | (header[at + 1] << 16) | (header[at + 2] << 8) | header[at + 3];
			return (Int(16), Int(20));
		}

		public sealed class ScaleType : Java.Lang.Object
		{
			readonly string name;

			ScaleType(string name)
			{
				this.name = name;
			}

			public static ScaleType Center { get; } = new ScaleType("CENTER");

			public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");

			public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");

			public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");

			public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");

			public static ScaleType Matrix { get; } = new ScaleType("MATRIX");

			public override string ToString()
			{
				return name;
			}
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
		}
	}

	public class MediaController : FrameLayout
	{
		public MediaController(Context context) : base(context)
		{
		}

		public void SetAnchorView(View view)
		{
		}

		public void Show()
		{
		}

		public void Hide()
		{
		}
	}

	// Plays nothing: records the video it was given and whether it was started.
	public class VideoView : View
	{
		public VideoView(Context context) : base(context)
		{
		}

		public string VideoPath { get; private set; }

		public bool IsPlaying { get; private set; }

		public int CurrentPosition => 0;

		public int Duration => 0;

		public event EventHandler Prepared;

		public event EventHandler Completion { add { } remove { } }

		public void SetVideoPath(string path)
		{
			VideoPath = path;
			if (Prepared != null)
				AndroidHost.Looper.Post(() => Prepared?.Invoke(this, EventArgs.Empty));
		}

		public void SetVideoURI(Android.Net.Uri uri)
		{
			SetVideoPath(uri?.ToString());
		}

		public void SetMediaController(MediaController controller)
		{
		}

		public void Start()
		{
			IsPlaying = VideoPath != null;
		}

		public void Pause()
		{
			IsPlaying = false;
		}

		public void StopPlayback()
		{
			IsPlaying = false;
		}

		public void SeekTo(int msec)
		{
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public class Toast : Java.Lang.Object
	{
		readonly string text;

		Toast(string text)
		{
			this.text = text;
		}

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(text);
		}

		public static Toast MakeText(Context context, int resId, ToastLength duration)
		{
			return new Toast(context.Resources.GetString(resId));
		}

		public void Show()
		{
			AndroidHost.Phone.ShowToast(text);
		}
	}
}

namespace Android.Views
{
	public enum FocusSearchDirection
	{
		Backward = 1,
		Forward = 2,
		Left = 17,
		Up = 33,
		Right = 66,
		Down = 130,
	}
}
