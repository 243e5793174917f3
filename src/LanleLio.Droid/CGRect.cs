/*
 * Plain mutable value types: a rectangle with a double origin and size, and a point with float
 * coordinates, both copied on assignment.
 */
namespace LanleLio.Droid
{
	public struct CGRect
	{
		public CGRect(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
	}

	public struct CGPoint
	{
		public CGPoint(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float X { get; set; }
		public float Y { get; set; }
	}
}
