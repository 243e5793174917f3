// Stand-in for Android.Util: display metrics of the stand-in phone (1080x1920, density 2.625), Log (to stderr when asked), units.
namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;

		public int HeightPixels { get; set; } = 1920;

		public float Density { get; set; } = 2.625f;
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
	}

	public static class TypedValue
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			// Sp is scaled by Density here; Android scales Sp by the font-scaled density instead.
			return unit == ComplexUnitType.Px ? value : value * metrics.Density;
		}
	}

	public static class Log
	{
		public static bool Echo { get; set; } = System.Environment.GetEnvironmentVariable("GBDDC_LOG") == "1";

		public static int Info(string tag, string msg) => Write("I", tag, msg);

		static int Write(string level, string tag, string msg)
		{
			if (Echo)
				System.Console.Error.WriteLine(level + "/" + tag + ": " + msg);
			return 0;
		}
	}
}
