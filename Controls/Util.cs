/*
 * Paints a filled rectangle with rounded corners of radius Rad and a one-pixel outline, with the
 * area outside the corners left in Backcolor.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Controls
{
	internal class  Util
	{
		public static void DrawRoundedBorders(Graphics g, int Rad,
			Rectangle bounds,Color Backcolor, Color ControlColor,Color BorderColor)
		{
			g.FillRectangle(new SolidBrush(Backcolor), bounds );
			// Clipping to the top strip of height Rad keeps only the upper halves of the two
			// corner circles.
			g.Clip = new Region(new Rectangle(bounds.X,bounds.Y,bounds.Width,Rad));
			g.FillEllipse(new SolidBrush(ControlColor),
				new Rectangle(bounds.X,bounds.Y,2*Rad,2*Rad));
			g.FillEllipse(new SolidBrush(ControlColor),
				new Rectangle(bounds.Right-2*Rad-1,bounds.Y,2*Rad,2*Rad));
			g.DrawEllipse(new Pen(BorderColor),
				new Rectangle(bounds.X,bounds.Y,2*Rad,2*Rad));
			g.DrawEllipse(new Pen(BorderColor),
				new Rectangle(bounds.Right-2*Rad-1,bounds.Y,2*Rad,2*Rad));
			g.Clip = new Region(new Rectangle(bounds.X,bounds.Y+bounds.Height-Rad,bounds.Width,Rad));
			g.FillEllipse(new SolidBrush(ControlColor),
				new Rectangle(bounds.X,bounds.Bottom-2*Rad-1,2*Rad,2*Rad));
			g.FillEllipse(new SolidBrush(ControlColor),
				new Rectangle(bounds.Right-2*Rad-1,bounds.Bottom-2*Rad-1,2*Rad,2*Rad));
			g.DrawEllipse(new Pen(BorderColor),
				new Rectangle(bounds.X,bounds.Bottom-2*Rad-1,2*Rad,2*Rad));
			g.DrawEllipse(new Pen(BorderColor),
				new Rectangle(bounds.Right-2*Rad-1,bounds.Bottom-2*Rad-1,2*Rad,2*Rad));
			g.ResetClip();
				
			// The two overlapping fills cover the circles' inner parts, leaving outline only on
			// the corner arcs; for Rad 5 and bounds 100 by 30 they span y 5 to 25 and x 5 to 95.
			g.FillRectangle(new SolidBrush(ControlColor),
				new Rectangle(bounds.X,bounds.Y+Rad,bounds.Width,bounds.Height-2*Rad));
			g.FillRectangle(new SolidBrush(ControlColor),
				new Rectangle(bounds.X+Rad,bounds.Y,bounds.Width-2*Rad,bounds.Height));
			// Straight edges join the arcs; the bottom and right edges use Bottom-1 and Right-1 so
			// they stay inside bounds.
			g.DrawLine(new Pen(BorderColor),bounds.X+Rad,bounds.Y,bounds.Right-Rad,bounds.Y);
			g.DrawLine(new Pen(BorderColor),bounds.X+Rad,bounds.Bottom-1,bounds.Right-Rad,bounds.Bottom-1);
			g.DrawLine(new Pen(BorderColor),bounds.X,bounds.Y+Rad,bounds.X,bounds.Bottom-Rad);
			g.DrawLine(new Pen(BorderColor),bounds.Right-1,bounds.Y+Rad,bounds.Right-1,bounds.Bottom-Rad);
		}

	}
}
