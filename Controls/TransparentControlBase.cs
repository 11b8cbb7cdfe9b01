/*
 * The base for controls that look see-through over a parent's background image. When the parent
 * implements IControlBackground and has an image, the control draws the part of the image that
 * lies behind its own bounds. Changes of text or parent invalidate the control, so the background
 * is redrawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Controls
{
    public class TransparentControlBase:UserControl
    {

        protected bool HasBackground = false;

        #region Overrides

        /// <summary>
        /// The source region is the control's bounds in the parent, scaled by Escala. At Escala 2,
        /// a 100 by 30 control at (40, 10) draws image region (80, 20, 200, 60) stretched to its
        /// own size.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            IControlBackground img = this.Parent as IControlBackground;

            if (img == null || img.BackgroundImage == null)
            {
                base.OnPaintBackground(e);
            }
            else if (HasBackground = true && img.BackgroundImage != null)
            {
                base.OnPaintBackground(e);
                e.Graphics.DrawImage(img.BackgroundImage, new Rectangle(0, 0, this.Width, this.Height),new Rectangle((int)(this.Bounds.Left * img.Escala), (int)(this.Bounds.Top * img.Escala), (int)(this.Width * img.Escala), (int)(this.Height*img.Escala)),GraphicsUnit.Pixel);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            Invalidate();
        }
        #endregion

        public TransparentControlBase()
            : base()
        {

        }
    }
}
