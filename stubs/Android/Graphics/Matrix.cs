// Stand-in for Android.Graphics.Matrix: a 3x3 transform held in a SkiaSharp SKMatrix (identity when new).
using SkiaSharp;

namespace Android.Graphics
{
	public sealed class Matrix : Java.Lang.Object
	{
		internal SKMatrix Sk = SKMatrix.Identity;

		public bool PostRotate(float degrees)
		{
			Sk = Sk.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
			return true;
		}

		public bool Invert(Matrix inverse)
		{
			if (!Sk.TryInvert(out var inv))
			{
				return false;
			}
			if (inverse != null)
			{
				inverse.Sk = inv;
			}
			return true;
		}

		public void MapPoints(float[] pts)
		{
			for (int i = 0; i + 1 < pts.Length; i += 2)
			{
				var p = Sk.MapPoint(pts[i], pts[i + 1]);
				pts[i] = p.X;
				pts[i + 1] = p.Y;
			}
		}
	}
}
