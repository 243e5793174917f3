// Stand-in for Android.Graphics.Canvas, Paint, PaintFlags, PorterDuff and Typeface: drawing onto a Bitmap through SkiaSharp.
using System;
using SkiaSharp;

namespace Android.Graphics
{
	public sealed class Canvas : Java.Lang.Object
	{
		readonly SKCanvas sk;

		public Canvas(Bitmap bitmap)
		{
			sk = new SKCanvas(bitmap.Sk);
		}

		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
		{
			using (var p = paint?.ToSk())
			{
				sk.DrawBitmap(bitmap.Sk, left, top, p);
			}
		}

		public void DrawColor(Color color)
		{
			sk.DrawColor(color.ToSk());
		}

		public void DrawColor(Color color, PorterDuff.Mode mode)
		{
			sk.DrawColor(color.ToSk(), mode.Sk);
		}

		public void DrawRect(float left, float top, float right, float bottom, Paint paint)
		{
			using (var p = paint.ToSk())
			{
				sk.DrawRect(SKRect.Create(left, top, right - left, bottom - top), p);
			}
		}

		public override void Dispose()
		{
			sk.Dispose();
			base.Dispose();
		}
	}

	public class Paint : Java.Lang.Object
	{
		Style style = Style.Fill;

		public Paint()
		{
		}

		public Color Color { get; set; } = Color.Argb(255, 0, 0, 0);
		public float StrokeWidth { get; set; }
		public PaintFlags Flags { get; set; }

		public bool UnderlineText
		{
			get => (Flags & PaintFlags.UnderlineText) != 0;
			set => Flags = value ? Flags | PaintFlags.UnderlineText : Flags & ~PaintFlags.UnderlineText;
		}

		public void SetStyle(Style style)
		{
			this.style = style;
		}

		/// <summary>
		/// Only the anti-alias flag reaches the Skia paint. UnderlineText is stored but never
		/// drawn, whereas Android underlines text drawn with such a paint.
		/// </summary>
		internal SKPaint ToSk()
		{
			return new SKPaint
			{
				Color = Color.ToSk(),
				StrokeWidth = StrokeWidth,
				IsAntialias = (Flags & PaintFlags.AntiAlias) != 0,
				Style = style.Sk,
			};
		}

		public sealed class Style : Java.Lang.Object
		{
			internal readonly SKPaintStyle Sk;

			Style(SKPaintStyle sk)
			{
				Sk = sk;
			}

			public static Style Fill { get; } = new Style(SKPaintStyle.Fill);
			public static Style Stroke { get; } = new Style(SKPaintStyle.Stroke);
		}
	}

	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		UnderlineText = 8,
	}

	public sealed class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			internal readonly SKBlendMode Sk;

			Mode(SKBlendMode sk)
			{
				Sk = sk;
			}

			public static Mode Clear { get; } = new Mode(SKBlendMode.Clear);
		}
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Italic = 2,
	}

	public sealed class Typeface : Java.Lang.Object
	{
		Typeface(TypefaceStyle style)
		{
			Style = style;
		}

		public TypefaceStyle Style { get; }

		public static Typeface Default { get; } = new Typeface(TypefaceStyle.Normal);
	}

	static class ColorSk
	{
		internal static SKColor ToSk(this Color color)
		{
			return new SKColor(color.R, color.G, color.B, color.A);
		}
	}
}
