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

		public byte A => (byte)(ToArgb >> 24);
		public byte R => (byte)(ToArgb >> 16);
		public byte G => (byte)(ToArgb >> 8);
		public byte B => (byte)ToArgb;

		public static Color Blue => Rgb(0, 0, 255);
		public static Color White => Rgb(255, 255, 255);
		public static Color LightGray => Rgb(211, 211, 211);
		public static Color Gray => Rgb(128, 128, 128);
		public static Color DarkRed => Rgb(139, 0, 0);
		public static Color Transparent => new Color(0);

		public static Color Rgb(int red, int green, int blue)
		{
			return Argb(255, red, green, blue);
		}

		public static Color Argb(int alpha, int red, int green, int blue)
		{
			return new Color((alpha << 24) | ((red & 0xFF) << 16) | ((green & 0xFF) << 8) | (blue & 0xFF));
		}
	}
}
