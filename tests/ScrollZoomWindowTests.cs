/*
 * Drives a ScrollZoomWindow subclass that is never shown: each test sizes a window, loads a solid
 * image, sends wheel and right-drag input through the control's own protected handlers, then
 * checks zoom, mapped coordinates and pixels painted by DrawToBitmap. BackColor is blue so
 * uncovered area differs from the red image.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace Rendering.Tests
{
	public class ScrollZoomWindowTests
	{
		static readonly Color Red = Color.FromArgb(255, 0, 0);
		static readonly Color Green = Color.FromArgb(0, 255, 0);
		static readonly Color Yellow = Color.FromArgb(255, 255, 0);

		// Calls the control's protected input methods, so that its own handlers run.
		class Window : ScrollZoomWindow
		{
			public Window(int width, int height)
			{
				Size = new Size(width, height);
				BackColor = Color.Blue;
			}

			public void Wheel(float x, float y, int delta)
			{
				OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, (int)x, (int)y, delta));
			}

			public void RightDrag(int fromX, int fromY, int toX, int toY)
			{
				// Only a press and one move are sent, with no release, so the pan must be applied
				// on the move.
				OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, fromX, fromY, 0));
				OnMouseMove(new MouseEventArgs(MouseButtons.Right, 0, toX, toY, 0));
			}

			public Bitmap Shot()
			{
				var shot = new Bitmap(Width, Height);
				// DrawToBitmap makes the control run its own painting into the bitmap.
				DrawToBitmap(shot, ClientRectangle);
				return shot;
			}
		}

		static Bitmap Image(int width, int height, Color color)
		{
			var image = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			using (var g = Graphics.FromImage(image))
			{
				g.Clear(color);
			}
			return image;
		}

		static Window WithImage(int width, int height, int imageWidth, int imageHeight)
		{
			var w = new Window(width, height);
			w.UpdateImage(Image(imageWidth, imageHeight, Red));
			return w;
		}

		static void AssertColor(Color expected, Bitmap shot, float x, float y)
		{
			// Coordinates are truncated; comparing ToArgb avoids Color equality, which also
			// compares names.
			Assert.Equal(expected.ToArgb(), shot.GetPixel((int)x, (int)y).ToArgb());
		}

		[Fact]
		public void UpdateImageBitmap_PaintsItCenteredOnBackColor()
		{
			var w = WithImage(200, 100, 50, 40);

			// Centred: X is (200 - 50) / 2 = 75 and Y is (100 - 40) / 2 = 30.
			Assert.Equal(new RectangleF(75, 30, 50, 40), w.CalcRenderRect());
			var shot = w.Shot();
			AssertColor(Red, shot, 100, 50);
			AssertColor(Color.Blue, shot, 5, 5);
			AssertColor(Color.Blue, shot, 195, 95);
		}

		[Fact]
		public void UpdateImageFrameBuffer_PaintsThePixelsWhereCalcRenderRectSays()
		{
			var pixels = new int[20 * 10];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = unchecked((int)0xFF00FF00);
			// Pinned so the address given to UpdateImage stays valid while painting; freed in
			// finally even if an assertion fails.
			var pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
			try
			{
				var w = new Window(200, 100);
				// Stride is 20 pixels of 4 bytes; centring gives (200 - 20) / 2 = 90 and (100 -
				// 10) / 2 = 45.
				w.UpdateImage(pin.AddrOfPinnedObject(), new Size(20, 10), 20 * 4);

				var rect = w.CalcRenderRect();
				Assert.Equal(new RectangleF(90, 45, 20, 10), rect);
				var shot = w.Shot();
				AssertColor(Green, shot, rect.X + 10, rect.Y + 5);
				AssertColor(Color.Blue, shot, 5, 5);
			}
			finally
			{
				pin.Free();
			}
		}

		[Fact]
		public void Wheel_ZoomsAboutTheCursorPoint()
		{
			var w = WithImage(200, 100, 400, 300);
			int raised = 0;
			w.ZoomChanged += (s, e) => raised++;

			w.Wheel(120, 60, 120);

			Assert.Equal(1.2f, w.ZoomFactor);
			Assert.Equal(1, raised);
			// After zooming to 1.2 about the cursor, the image point (120, 60) that was under it
			// must sit under the window centre, with the cursor moved there.
			Assert.Equal(new PointF(120, 60), w.DataPointFromWindowPoint(new PointF(100, 50)));
			Assert.Equal(w.PointToScreen(new Point(100, 50)), Cursor.Position);
		}

		[Fact]
		public void Wheel_SnapsToZoomPointsAndStaysBetweenMinScaleAnd25()
		{
			var w = WithImage(200, 100, 4000, 3000);
			var center = new PointF(100, 50);

			// Starting between steps shows snapping: one step up from 0.9 lands on 1, four down
			// from 1 on 0.5, and one up from 24 stops at 25.
			w.ZoomCentered = 0.9f;
			w.Wheel(center.X, center.Y, 120);
			Assert.Equal(1f, w.ZoomFactor);

			for (int i = 0; i < 4; i++) w.Wheel(center.X, center.Y, -120);
			Assert.Equal(0.5f, w.ZoomFactor);

			w.ZoomCentered = 24;
			w.Wheel(center.X, center.Y, 120);
			Assert.Equal(25f, w.ZoomFactor);

			for (int i = 0; i < 60; i++) w.Wheel(center.X, center.Y, -120);
			Assert.Equal(85f / 3000, w.MinScale);
			Assert.Equal(w.MinScale, w.ZoomFactor);
		}

		[Fact]
		public void RightDrag_PansAndKeepsTheWindowCovered()
		{
			var w = WithImage(200, 100, 400, 300);
			Assert.Equal(new PointF(0, 0), w.CalcRenderRect().Location);

			w.RightDrag(100, 50, 60, 30);
			Assert.Equal(new PointF(-40, -20), w.CalcRenderRect().Location);

			w.RightDrag(60, 30, 160, 130);
			Assert.Equal(new PointF(0, 0), w.CalcRenderRect().Location);

			// The smallest offsets that keep the 400x300 image covering the 200x100 window at
			// scale 1 are 200 - 400 = -200 and 100 - 300 = -200.
			w.RightDrag(150, 50, -1000, -1000);
			Assert.Equal(new PointF(-200, -200), w.CalcRenderRect().Location);
		}

		[Fact]
		public void Resize_RecomputesMinScaleAndCentre()
		{
			var w = WithImage(200, 100, 4000, 3000);
			w.ZoomCentered = 0;
			Assert.Equal(85f / 3000, w.ZoomFactor);

			// Resizing must change MinScale, move the zoom with it and recentre the image, checked
			// to three decimals.
			w.Size = new Size(400, 400);

			Assert.Equal(385f / 4000, w.MinScale);
			Assert.Equal(w.MinScale, w.ZoomFactor);
			var rect = w.CalcRenderRect();
			Assert.Equal(200, rect.X + rect.Width / 2, 3);
			Assert.Equal(200, rect.Y + rect.Height / 2, 3);
		}

		[Fact]
		public void ZoomCentered_KeepsTheCentre()
		{
			var w = WithImage(200, 100, 400, 300);
			w.RightDrag(100, 50, 80, 40);
			var centre = w.DataPointFromWindowPoint(new PointF(100, 50));

			w.ZoomCentered = 2;

			Assert.Equal(2f, w.ZoomFactor);
			Assert.Equal(centre, w.DataPointFromWindowPoint(new PointF(100, 50)));
		}

		[Fact]
		public void CoordinateMaps_AgreeWithWhatIsPainted()
		{
			var image = Image(100, 80, Red);
			image.SetPixel(40, 30, Green);
			var w = new Window(200, 100);
			w.UpdateImage(image);
			w.ZoomCentered = 4;

			var onScreen = w.WindowPointFromDataPoint(new PointF(40.5f, 30.5f));
			// Centred at scale 4, the origin is 100 - 4 * 50 = -100 and 50 - 4 * 40 = -110, so
			// 40.5 maps to -100 + 162 = 62 and 30.5 to -110 + 122 = 12.
			Assert.Equal(new PointF(62, 12), onScreen);
			var shot = w.Shot();
			AssertColor(Green, shot, onScreen.X, onScreen.Y);
			// Each source pixel spans 4 screen pixels, so 4 to the right is source pixel 41, still
			// red.
			AssertColor(Red, shot, onScreen.X + 4, onScreen.Y);
			Assert.Equal(new PointF(40.5f, 30.5f), w.DataPointFromWindowPoint(onScreen));
			Assert.Equal(w.CalcRenderRect(), w.WindowRectFromDataRect(new RectangleF(0, 0, 100, 80)));
		}

		[Fact]
		public void OverlayUpdate_DrawsOverTheImage()
		{
			var w = WithImage(200, 100, 400, 300);
			w.OverlayUpdate += (s, e) => e.Graphics.FillRectangle(Brushes.Yellow, 0, 0, 10, 10);

			var shot = w.Shot();

			AssertColor(Yellow, shot, 5, 5);
			AssertColor(Red, shot, 50, 50);
		}

		[Fact]
		public void PrePaintTransform_PaintsTheOutputBitmapInPlaceOfTheImage()
		{
			var w = WithImage(200, 100, 400, 300);
			w.ZoomCentered = 2;
			PrePaintTransformEventArgs seen = null;
			Bitmap first = null;
			w.PrePaintTransform = (s, e) =>
			{
				seen = e;
				// Asking twice for one size must return the same bitmap; the two shots below check
				// this.
				var output = e.AllocOutputBitmap(e.SourceRect.Size);
				first = first ?? output;
				Assert.Same(first, output);
				using (var g = Graphics.FromImage(output)) g.Clear(Yellow);
				e.OutputBitmap = output;
			};

			AssertColor(Yellow, w.Shot(), 150, 80);
			AssertColor(Yellow, w.Shot(), 150, 80);
			Assert.Equal(new Rectangle(50, 25, 100, 50), seen.SourceRect);
			Assert.Equal(2f, seen.Scale);
			Assert.Equal(new Size(400, 300), seen.OriginalBitmap.Size);

			// A handler that leaves OutputBitmap unset makes the original image paint again.
			w.PrePaintTransform = (s, e) => { };
			AssertColor(Red, w.Shot(), 150, 80);
		}
	}
}
