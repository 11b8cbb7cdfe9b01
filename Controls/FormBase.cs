/*
 * Defines a form that, when a background image is set, paints it scaled so the image's full width
 * fits the form, and exposes the image and scale through IControlBackground.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Controls
{
	public interface IControlBackground
	{
		Image BackgroundImage{get;}
		float Escala{get;}
	}

	public class FormBase : System.Windows.Forms.Form, IControlBackground
	{
		protected Image background = null;

		public FormBase()
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if(background != null)
			{
				// The source region is Width and Height times Escala, so an 800-pixel-wide image
				// on a 400-pixel form uses an 800 by 2·Height region drawn into 400 by Height.
				e.Graphics.DrawImage(background,
					new Rectangle(0,0,Width,Height),
					new Rectangle(0,0,(int)(Width*Escala),(int)(Height*Escala)),
					GraphicsUnit.Pixel);
			}
			else
				base.OnPaint (e);
		}
		public Image BackgroundImage{get{return background;}}

		#region code before intialize
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// FormBase
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ResumeLayout(false);
		}
		public float Escala{get{return background==null?1.0f:(float)background.Width/(float)Width;}}
		#endregion
	}
}
