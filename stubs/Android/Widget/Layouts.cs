// Stand-in for Android.Widget containers and images: LinearLayout, RelativeLayout, FrameLayout, HorizontalScrollView,
// ImageView (measured as its PNG's pixel size, identity image matrix), VideoView (records what it plays).
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
	public enum LayoutRules
	{
		AlignParentBottom = 12,
		CenterHorizontal = 14,
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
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

			/// <summary>
			/// The rule is dropped here, while Android records it on the params and uses it when
			/// positioning the child.
			/// </summary>
			public void AddRule(LayoutRules verb)
			{
			}
		}
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context)
		{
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

		/// <summary>
		/// A new identity matrix is returned on each call, while Android returns the matrix derived
		/// from the scale type and the view's bounds.
		/// </summary>
		public Matrix ImageMatrix => new Matrix();

		public ScaleType CurrentScaleType { get; private set; } = ScaleType.FitCenter;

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

			public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");

			public override string ToString()
			{
				return name;
			}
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

		public event EventHandler Prepared;

		public void SetVideoPath(string path)
		{
			VideoPath = path;
			// Prepared is posted only if a handler is attached when the path is set, so a handler
			// added later never hears it.
			if (Prepared != null)
				AndroidHost.Looper.Post(() => Prepared?.Invoke(this, EventArgs.Empty));
		}

		public void Start()
		{
			IsPlaying = VideoPath != null;
		}
	}
}
