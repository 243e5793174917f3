// Stand-in for Android.Graphics.Color: an ARGB value.
namespace Android.Graphics
{
	public struct Color
	{
		public Color(int argb)
		{
			ToArgb = argb;
		}

		public int ToArgb { get; }

		public byte R => (byte)(ToArgb >> 16);
		public byte G => (byte)(ToArgb >> 8);
		public byte B => (byte)ToArgb;

		public static Color Rgb(int red, int green, int blue)
		{
			return new Color(unchecked((int)0xFF000000) | (red << 16) | (green << 8) | blue);
		}
	}
}
