using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Rendering
{
	// Displays a 32bpp RGB bitmap in a ScrollZoomWindow
	internal class GraphicsRenderer
	{
		private Control _window = null;
		private Bitmap _data = null;
		private bool _disposed = false;
		private Bitmap _output = null;
		private Bitmap _wrapper = null;
		public System.EventHandler<PrePaintTransformEventArgs> PrePaintTransform { get; set; }
		public void Init(Control window)
		{
			_window = window;
		}

		public void NotifyResize(System.Drawing.Size size)
		{
		}
		/// <summary>
		/// Hands back the current output bitmap when the size matches, so a subscriber that reuses
		/// it keeps the same instance, and DoPrepaintTransform does not dispose it.
		/// </summary>
		internal Bitmap AllocOutputBitmap(Size size)
		{
			if (_output != null && _output.Size.Equals(size))
			{
				return _output;
			}
			else
			{
				return new Bitmap(size.Width, size.Height, PixelFormat.Format32bppRgb);
			}
		}

		public void Paint(PaintEventArgs pe, System.Drawing.RectangleF renderRect)
		{
			try
			{
				if (_window == null)
				{
					pe.Graphics.FillRectangle(Brushes.DarkBlue, renderRect);
				}
				else
				{
					Rectangle clientRect = _window.ClientRectangle;
					Region remainingRegion = new Region(clientRect);
					if (_data != null)
					{
						pe.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
						if (PrePaintTransform != null)
						{
							DoPrepaintTransform(renderRect, clientRect, pe);
						}
						else
						{
							pe.Graphics.DrawImage(_data, renderRect);
						}
						remainingRegion.Exclude(renderRect);
					}

					using (var backBrush = new SolidBrush(_window.BackColor))
						pe.Graphics.FillRegion(backBrush, remainingRegion);
					remainingRegion.Dispose();
				}
			}
			catch { }

		}

		private void DoPrepaintTransform(RectangleF renderRect, Rectangle clientRect, PaintEventArgs pe)
		{
			// Screen pixels per source pixel. A 1000-pixel-wide image drawn 2000 wide gives 2.
			float scale = renderRect.Width / _data.Width;

			// The part of the image scrolled off the left or top edge, in source pixels. Left =
			// -300 at scale 2 gives 150.
			int left = renderRect.Left < 0.0f ? (int)(-renderRect.Left / scale) : 0;
			int top = renderRect.Top < 0.0f ? (int)(-renderRect.Top / scale) : 0;
			// If the image fits the window, the whole width is used. Otherwise only what the
			// window shows: 800 / 2 = 400 source pixels.
			int width = renderRect.Width <= clientRect.Width ? _data.Width : (int)(clientRect.Width / scale);
			int height = renderRect.Height <= clientRect.Height ? _data.Height : (int)(clientRect.Height / scale);
			Rectangle srcRect = new Rectangle(left, top, width, height);

			// srcRect is the source rectangle from the original image data.  It is stretched to the screen in renderRect.  The scale tells how much each src pixel is scaled.

			// Call the pre-paint transform, notifying the subscriber of the original bitmap, source rect, then providing a new 32-bppRGB bitmap
			var prePaintArgs = new PrePaintTransformEventArgs(this, _data, srcRect, scale);
			PrePaintTransform(this, prePaintArgs);

			if (prePaintArgs.OutputBitmap != null)
			{
				// Set the _output to the returned bitmap
				if (_output != prePaintArgs.OutputBitmap)
				{
					if (_output != null)
					{
						_output.Dispose();
					}
					_output = prePaintArgs.OutputBitmap;
				}

				// A positive Left means the image is inset in the window, so it is drawn at that
				// offset with its own size. Otherwise it starts at 0, and the width is capped to
				// the client area below.
				int leftClip = (renderRect.Left > 0.0f) ? (int)renderRect.Left : 0;
				int topClip = (renderRect.Top > 0.0f) ? (int)renderRect.Top : 0;
				int widthClip = (renderRect.Left > 0.0f) ? (int)renderRect.Width : clientRect.Width;
				int heightClip = (renderRect.Top > 0.0f) ? (int)renderRect.Height : clientRect.Height;

				if (widthClip > clientRect.Width) widthClip = clientRect.Width;
				if (heightClip > clientRect.Height) heightClip = clientRect.Height;

				Rectangle imgRect = new Rectangle(leftClip, topClip, widthClip, heightClip);

				// Draw the bitmap you were given back from the pre-paint transform
				pe.Graphics.DrawImage(prePaintArgs.OutputBitmap, imgRect);

			}
			else // Nothing to do but draw what was there
			{
				// Draw _data
				pe.Graphics.DrawImage(_data, renderRect);
			}
		}

		public void Update(Bitmap image)
		{
			_data = image;
		}

		public void Update(IntPtr ptr, System.Drawing.Size size, int stride)
		{
			// The bitmap uses the memory at ptr directly, so that buffer must stay valid while it
			// is displayed. The wrapper made by the previous call is released.
			_wrapper?.Dispose();
			_data = _wrapper = new Bitmap(size.Width, size.Height, stride, PixelFormat.Format32bppRgb, ptr);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~GraphicsRenderer()
		{
			Dispose(false);
		}

		private void Dispose(bool disposing)
		{
			if (_disposed == false)
			{
				if (disposing)
				{
					_output?.Dispose();
					_wrapper?.Dispose();
				}
			}
			_disposed = true;
		}
	}
}
