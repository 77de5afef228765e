using System;
using System.Drawing;

namespace Rendering
{
	// Handed to a PrePaintTransform subscriber: the original bitmap, the part of it that the
	// window shows and the scale it is shown at. The subscriber may set OutputBitmap, which is
	// then painted in place of that part.
	public class PrePaintTransformEventArgs : EventArgs
	{
		private readonly GraphicsRenderer _renderer;

		internal PrePaintTransformEventArgs(GraphicsRenderer renderer, Bitmap originalBitmap, Rectangle sourceRect, float scale)
		{
			_renderer = renderer;
			OriginalBitmap = originalBitmap;
			SourceRect = sourceRect;
			Scale = scale;
		}

		public Bitmap OriginalBitmap { get; }

		// The visible part of OriginalBitmap, in its pixels.
		public Rectangle SourceRect { get; }

		// Screen pixels per source pixel.
		public float Scale { get; }

		public Bitmap OutputBitmap { get; set; }

		// A 32bpp bitmap of the given size; while the size stays the same, the one painted last
		// time is handed back, so it can be reused.
		public Bitmap AllocOutputBitmap(Size size)
		{
			return _renderer.AllocOutputBitmap(size);
		}
	}
}
