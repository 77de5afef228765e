using System;
using System.Drawing;
using System.Windows.Forms;
using Rendering;

namespace Example
{
	// Shows the image file named on the command line. Wheel zooms, right-drag pans, a left click
	// prints the image point under it.
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			var form = new Form { Text = "ScrollZoomWindow", ClientSize = new Size(640, 480) };
			var view = new ScrollZoomWindow { Dock = DockStyle.Fill, BackColor = Color.DimGray };
			form.Controls.Add(view);
			view.UpdateImage(new Bitmap(args[0]));
			view.ZoomChanged += (s, e) => Console.WriteLine("ZoomFactor " + view.ZoomFactor);
			view.MouseClick += (s, e) =>
			{
				if (e.Button == MouseButtons.Left)
				{
					Console.WriteLine("Image point " + view.DataPointFromWindowPoint(e.Location));
				}
			};
			Application.Run(form);
		}
	}
}
