// Stand-in for Android.Util: display metrics of the stand-in phone (1080x1920, density 2.625), Log (to stderr when asked), units.
namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;

		public int HeightPixels { get; set; } = 1920;

		public float Density { get; set; } = 2.625f;

		public float ScaledDensity { get; set; } = 2.625f;

		public int DensityDpi { get; set; } = 420;

		public float Xdpi { get; set; } = 420f;

		public float Ydpi { get; set; } = 420f;
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
		Pt = 3,
	}

	public static class TypedValue
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			return unit == ComplexUnitType.Px ? value : value * metrics.Density;
		}
	}

	public static class Log
	{
		public static bool Echo { get; set; } = System.Environment.GetEnvironmentVariable("GBDDC_LOG") == "1";

		public static int Info(string tag, string msg) => Write("I", tag, msg);

		public static int Debug(string tag, string msg) => Write("D", tag, msg);

		public static int Warn(string tag, string msg) => Write("W", tag, msg);

		public static int Error(string tag, string msg) => Write("E", tag, msg);

		public static int Verbose(string tag, string msg) => Write("V", tag, msg);

		static int Write(string level, string tag, string msg)
		{
			if (Echo)
				System.Console.Error.WriteLine(level + "/" + tag + ": " + msg);
			return 0;
		}
	}
}
