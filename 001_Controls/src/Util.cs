using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Controls
{
	internal class  Util
	{
		/// <summary>
		/// Paints a rounded box. It fills bounds with Backcolor, draws corner circles of radius Rad
		/// clipped to the top and bottom bands, then fills the middle cross and draws the straight
		/// edges.
		/// </summary>
		public static void DrawRoundedBorders(Graphics g, int Rad,
			Rectangle bounds,Color Backcolor, Color ControlColor,Color BorderColor)
		{
			g.FillRectangle(new SolidBrush(Backcolor), bounds );
			// Clipping to the top band keeps only the upper halves of the circles.
			g.Clip = new Region(new Rectangle(bounds.X,bounds.Y,bounds.Width,Rad));
			g.FillEllipse(new SolidBrush(ControlColor),
				new Rectangle(bounds.X,bounds.Y,2*Rad,2*Rad));
			g.FillEllipse(new SolidBrush(ControlColor),
				new Rectangle(bounds.Width-2*Rad-1,bounds.Y,2*Rad,2*Rad));
			g.DrawEllipse(new Pen(BorderColor),
				new Rectangle(bounds.X,bounds.Y,2*Rad,2*Rad));
			g.DrawEllipse(new Pen(BorderColor),
				new Rectangle(bounds.Width-2*Rad-1,bounds.Y,2*Rad,2*Rad));
			g.Clip = new Region(new Rectangle(bounds.X,bounds.Y+bounds.Height-Rad,bounds.Width,Rad));
			g.FillEllipse(new SolidBrush(ControlColor),
				new Rectangle(bounds.X,bounds.Height-2*Rad-1,2*Rad,2*Rad));
			g.FillEllipse(new SolidBrush(ControlColor),
				new Rectangle(bounds.Width-2*Rad-1,bounds.Height-2*Rad-1,2*Rad,2*Rad));
			g.DrawEllipse(new Pen(BorderColor),
				new Rectangle(bounds.X,bounds.Height-2*Rad-1,2*Rad,2*Rad));
			g.DrawEllipse(new Pen(BorderColor),
				new Rectangle(bounds.Width-2*Rad-1,bounds.Height-2*Rad-1,2*Rad,2*Rad));
			// The clip must be cleared before the middle fills, or they would be cut to the bottom
			// band.
			g.ResetClip();
				
			g.FillRectangle(new SolidBrush(ControlColor),
				new Rectangle(bounds.X,Rad,bounds.Width,bounds.Height-2*Rad));
			g.FillRectangle(new SolidBrush(ControlColor),
				new Rectangle(Rad,bounds.Y,bounds.Width-2*Rad,bounds.Height));
			g.DrawLine(new Pen(BorderColor),Rad,bounds.Y,bounds.Width-Rad,bounds.Y);
			g.DrawLine(new Pen(BorderColor),Rad,bounds.Height-1,bounds.Width-Rad,bounds.Height-1);
			g.DrawLine(new Pen(BorderColor),bounds.X,Rad,bounds.X,bounds.Height-Rad);
			g.DrawLine(new Pen(BorderColor),bounds.Width-1,Rad,bounds.Width-1,bounds.Height-Rad);
		}

	}
}
