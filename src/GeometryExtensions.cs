/*
 * Small conversion and arithmetic extensions on System.Drawing points, sizes and rectangles, each
 * a one-line wrapper that builds and returns a new value and changes nothing in place.
 */
using System.Drawing;

namespace Rendering
{
	// Point, size and rectangle helpers that ScrollZoomWindow uses and System.Drawing lacks.
	internal static class GeometryExtensions
	{
		/// <summary>
		/// Integer division truncates, so a rectangle at X 0 with Width 5 gives centre X 2.
		/// </summary>
		public static Point CenterPoint(this Rectangle rc)
		{
			return new Point(rc.X + rc.Width / 2, rc.Y + rc.Height / 2);
		}

		public static PointF ToPointF(this Point p)
		{
			return new PointF(p.X, p.Y);
		}

		public static Size ToSize(this Point p)
		{
			return new Size(p.X, p.Y);
		}

		public static SizeF ToSizeF(this PointF p)
		{
			return new SizeF(p.X, p.Y);
		}

		public static PointF Divide(this PointF p, float divisor)
		{
			return new PointF(p.X / divisor, p.Y / divisor);
		}

		public static PointF Multiply(this PointF p, float factor)
		{
			return new PointF(p.X * factor, p.Y * factor);
		}

		public static Point Round(this PointF p)
		{
			return Point.Round(p);
		}
	}
}
