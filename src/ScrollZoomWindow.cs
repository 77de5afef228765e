/*
 * Shows one bitmap at a chosen zoom, paints it through a GraphicsRenderer, pans it when the user
 * drags with the right mouse button and zooms it with the wheel. The view is held as _center, the
 * image pixel at the middle of the client area, together with ZoomFactor; CalcRenderRect and both
 * point conversions are derived from these two values. Each change to the image, zoom, pan or size
 * runs FixDisplayParams, which clamps the zoom and moves _center so the image covers the window
 * where it can, and then invalidates. Painting draws the image first and raises OverlayUpdate
 * afterwards, so subscribers draw on top of it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Rendering
{
	public partial class ScrollZoomWindow : Control
	{
		GraphicsRenderer _renderer;
		int _AutoScrollMarginX = 96;
		int _AutoScrollMarginY = 96;

		private System.ComponentModel.IContainer components = null;

		private Rectangle _scrollRect;
		private Size _dataSize = Size.Empty;
		private Size _imageSize = Size.Empty;
		private PointF _center = PointF.Empty;
		private PointF _drawingOrigin = PointF.Empty;
		public float MinScale { get; private set; }

		public System.EventHandler<PrePaintTransformEventArgs> PrePaintTransform
		{
			get
			{
				return _renderer?.PrePaintTransform;
			}
			set
			{
				if (_renderer != null)
				{
					// The renderer calls this handler during Paint with the source rectangle and
					// scale, and draws any OutputBitmap the handler sets.
					_renderer.PrePaintTransform = value;
				}
				else
				{
					throw new InvalidOperationException("Only the Graphics Renderer supports PrePaintTransform");
				}
			}
		}

		public float ZoomFactor { get; set; } = 1.0f;
		private PointF _offset = new PointF(0, 0);

		public ScrollZoomWindow()
		{
			InitializeComponent();
			// With Opaque set, the background is not erased first; GraphicsRenderer.Paint fills
			// the area outside the image with BackColor instead.
			SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.Selectable, true);
			TabStop = true;
			this.DoubleBuffered = true;
			_renderer = new GraphicsRenderer();
			_renderer.Init(this);
			MouseWheel += ScrollZoomWindow_MouseWheel;
			MouseDown += ScrollZoomWindow_MouseDown;
			MouseMove += ScrollZoomWindow_MouseMove;
			Resize += ScrollZoomWindow_Resize;
			Zoom(ClientRectangle.CenterPoint(), 1f);
			Paint += control_Paint;
		}

		private void ScrollZoomWindow_Resize(object sender, EventArgs e)
		{
			try
			{
				this.ClientSize = ClientRectangle.Size;
				// Recomputes MinScale and the pan for the new client size; any exception is
				// swallowed so a resize does not fail.
				this.FixDisplayParams();
				this.Invalidate();
			}
			catch (Exception) { }
		}


		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Clicking gives the control keyboard focus, which the Selectable style and TabStop
			// allow.
			Focus();
			base.OnMouseDown(e);
		}

		protected override void OnEnter(EventArgs e)
		{
			Invalidate();
			base.OnEnter(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			Invalidate();
			base.OnLeave(e);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);

		}

		public void UpdateImage(Bitmap img)
		{
			this._renderer.Update(img);
			// The size must be stored before FixDisplayParams, which uses DataSize for MinScale
			// and for the edge clamping.
			_dataSize = img.Size;
			FixDisplayParams();

			Invalidate();
		}

		public Size DataSize { get { return _dataSize; } }

		public void UpdateImage(IntPtr ptr, System.Drawing.Size size, int stride)
		{
			this._renderer.Update(ptr, size, stride);
			_dataSize = size;
			FixDisplayParams();
			Invalidate();
		}

		private void ScrollZoomWindow_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// Example: moving the mouse 10 pixels right at zoom 2 gives an offset of -10, so
				// MoveImage moves _center.X by -5 image pixels and the image follows the cursor.
				if (_dragOrigin.HasValue)
				{
					// Cache the first mouse position; when the mouse moves, calc the delta between what was cached and what is now,
					// then place the new one in the cache.

					Point offsetNow = _dragOrigin.Value - e.Location.ToSize();

					MoveImage(offsetNow);
				}
				// Stored on every move, so each event applies only the distance moved since the
				// previous one.
				_dragOrigin = e.Location;
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
			}



		}

		// Shifts the display center by the parameter.
		private void MoveImage(System.Drawing.Point offset)
		{

			// Window pixels are divided by ZoomFactor to turn them into image pixels.
			_center += offset.ToPointF().Divide(ZoomFactor).ToSizeF();

			FixDisplayParams();
			Invalidate();
		}
		Point? _dragOrigin = null;

		private void ScrollZoomWindow_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				_dragOrigin = e.Location;
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
			}
		}

		public float ZoomCentered
		{
			get
			{
				return ZoomFactor;
			}
			set
			{
				// Unlike Zoom, the value is not snapped and _center is kept, so the view zooms
				// about its current middle; FixDisplayParams can still raise the value to
				// MinScale.
				ZoomFactor = value;
				FixDisplayParams();

				Invalidate();
			}
		}

		private void Zoom(Point pos, float factor)
		{
			// The image point under pos becomes the new center, so the zoom happens about that
			// point, which moves to the window's middle.
			_center = DataPointFromWindowPoint(pos.ToPointF());

			float scale = ZoomFactor * factor;
			float before = ZoomFactor;
			// The stops are 0.125, 0.25, 0.5, 1 and every whole number from 2 to 24, and a step
			// that would cross a stop lands on it. Example: from 0.9 with factor 1.2, the raw 1.08
			// crosses 1 and the zoom becomes exactly 1; from 1, the raw 1.2 crosses no stop and is
			// kept.
			float ZOOM_POINT = 0.125f;
			while (ZOOM_POINT < 25)
			{
				if (scale < ZOOM_POINT && before > ZOOM_POINT)
				{
					scale = ZOOM_POINT;
					break;
				}
				if (before < ZOOM_POINT && scale > ZOOM_POINT)
				{
					scale = ZOOM_POINT;
					break;
				}
				if (ZOOM_POINT < 1)
				{
					ZOOM_POINT *= 2;
				}
				else
				{
					ZOOM_POINT += 1;
				}
			}

			ZoomFactor = scale;

			// The lower bound, MinScale, is applied later in FixDisplayParams.
			ZoomFactor = Math.Min(ZoomFactor, 25);

			FixDisplayParams();

			Invalidate();
		}

		public RectangleF CalcRenderRect()
		{

			// Example: width 800, _center.X 100 and zoom 2 give a left edge of 200, so image pixel
			// 100 lands at x 400.
			return new RectangleF(Width / 2 - _center.X * ZoomFactor,
				Height / 2 - _center.Y * ZoomFactor,
				DataSize.Width * ZoomFactor, DataSize.Height * ZoomFactor);

		}

		// Move _center so there is no empty space on the window if possible
		private void FixDisplayParams()
		{
			var rc = this.ClientRectangle;

			var targetRect = CalcRenderRect();

			// Fitting scale with a 15-pixel margin, capped at 0.25. Example: a 815 by 615 client
			// with a 4000 by 3000 image gives 0.2 on both axes; with a 1600 by 1200 image both
			// ratios are 0.5, so MinScale is 0.25.
			this.MinScale = Math.Min(0.25f, Math.Min((float)(rc.Width - 15) / DataSize.Width, (float)(rc.Height - 15) / DataSize.Height));

			if (ZoomFactor < MinScale) ZoomFactor = MinScale;

			// can't fix display params without recalc
			targetRect = CalcRenderRect();

			if (targetRect.Right < rc.Right)
			{
				_center.X -= ((rc.Right - targetRect.Right) / ZoomFactor);
			}
			if (targetRect.Bottom < rc.Bottom)
			{
				_center.Y -= ((rc.Bottom - targetRect.Bottom) / ZoomFactor);
			}

			// can't fix display params without recalc
			targetRect = CalcRenderRect();
			// This runs after the right and bottom step, so when both edges cannot be met the left
			// and top edges take priority.
			if (targetRect.Left > 0)
			{
				_center.X += (targetRect.Left / ZoomFactor);
			}
			if (targetRect.Top > 0)
			{
				_center.Y += (targetRect.Top / ZoomFactor);
			}

			// can't fix display params without recalc
			targetRect = CalcRenderRect();

			if (targetRect.Width < rc.Width)
			{
				// An image narrower than the window is centred: _center.X becomes half the image
				// width, so the image's middle lies at the window's middle.
				_center.X = targetRect.Width / 2 / ZoomFactor;
			}
			if (targetRect.Height < rc.Height)
			{
				_center.Y = targetRect.Height / 2 / ZoomFactor;
			}
			// can't fix display params without recalc
			targetRect = CalcRenderRect();

			var renderOrigin = new PointF(rc.Width / 2f, rc.Height / 2f);
			var drawingCenter = new PointF(renderOrigin.X - targetRect.Width / 2, renderOrigin.Y - targetRect.Height / 2);

			// The render rectangle's offset from where an image centred in the window would sit.
			_drawingOrigin = new PointF(targetRect.X - drawingCenter.X, targetRect.Y - drawingCenter.Y);
		}
		private void ScrollZoomWindow_MouseWheel(object sender, MouseEventArgs e)
		{
			var loc = e.Location;
			// Saved before zooming so the mouse pointer can be moved back onto the same image
			// pixel afterwards, even though Zoom moves that pixel toward the window's middle.
			var cursorPoint = DataPointFromWindowPoint(loc.ToPointF());

			if (e.Delta < 0)
			{
				Zoom(loc, 1f / 1.2f);
			}
			else if (e.Delta > 0)
			{
				Zoom(loc, 1.2f);
			}

			System.Windows.Forms.Cursor.Position = this.PointToScreen(WindowPointFromDataPoint(cursorPoint).Round());
			// Raised after every wheel event, including one with a Delta of zero.
			ZoomChanged?.Invoke(this, EventArgs.Empty);

			Invalidate();
		}

		public RectangleF WindowRectFromDataRect(RectangleF rc)
		{
			var p1 = WindowPointFromDataPoint(rc.Location);
			var p2 = WindowPointFromDataPoint(rc.Location + rc.Size);

			return new RectangleF(p1, (p2 - p1.ToSizeF()).ToSizeF());
		}

		public PointF DataPointFromWindowPoint(PointF windowPoint)
		{
			var center = ClientRectangle.CenterPoint();

			// Example: client 800 by 600, _center (100, 50) and zoom 2: window point (500, 300) is
			// 100 pixels right of the middle, which is 50 image pixels, so the result is (150,
			// 50).
			var wndCoords = windowPoint - center.ToPointF().ToSizeF();

			return _center + wndCoords.Divide(ZoomFactor).ToSizeF();
		}

		public PointF WindowPointFromDataPoint(PointF dataPoint)
		{
			var center = ClientRectangle.CenterPoint();

			// The inverse of DataPointFromWindowPoint, mapping image pixels to window pixels.
			return (dataPoint - _center.ToSizeF()).Multiply(ZoomFactor) + center.ToPointF().ToSizeF();
		}

		private void control_Paint(object sender, PaintEventArgs pe)
		{
			_renderer.Paint(pe, CalcRenderRect());
			// Raised after the image is drawn, so anything a subscriber draws with this Graphics
			// appears above it.
			OnOverlayUpdate(new OverlayUpdateEventArgs { Graphics = pe.Graphics });
		}

		private void control_Resize(object sender, EventArgs e)
		{
			this._renderer.NotifyResize(ClientRectangle.Size);
			Invalidate();
			this.ResizeScrollRect();
		}

		public void ResizeScrollRect()
		{
			_scrollRect = this.ClientRectangle;
			// Example: an 800 by 600 client gives the rectangle (96, 96, 608, 408).
			_scrollRect.Inflate(-_AutoScrollMarginX, -_AutoScrollMarginY);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing)
			{
				// The renderer releases the output and wrapper bitmaps it owns.
				_renderer.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.ResumeLayout(false);

		}
		public class OverlayUpdateEventArgs : EventArgs
		{
			/// <summary>
			/// The Graphics of the paint in progress, on which the image has already been drawn.
			/// </summary>
			public System.Drawing.Graphics Graphics { get; internal set; }
		}
		public event EventHandler<OverlayUpdateEventArgs> OverlayUpdate;

		protected virtual void OnOverlayUpdate(OverlayUpdateEventArgs e)
		{
			OverlayUpdate?.Invoke(this, e);
		}
	}


	public partial class ScrollZoomWindow
	{

		public event System.EventHandler ZoomChanged;
	}

}
