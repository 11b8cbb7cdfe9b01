/*
 * A Panel that holds a background image for its children. It draws the image scaled to its own
 * size and, through IControlBackground, exposes the image and the scale factor that child controls
 * use to cut out the part of the image behind them.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Controls
{
    public class TLPanelTransHost : Panel, IControlBackground
    {
        private Image back;
        protected bool HasBackground = false;
        private System.ComponentModel.IContainer components = null;
        public TLPanelTransHost()
        {
            InitializeComponent();
        }

        #region Overrides
        /// <summary>
        /// The source rectangle is the panel's size times Escala. For example, a 1000-pixel-wide
        /// image on a 500 by 300 panel gives Escala 2, so the image's top-left 1000 by 600 region
        /// is drawn.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (BackgroundImage != null)
            {
                base.OnPaintBackground(e);
                // The panel owns the image, so it shows it from the image's origin, scaled the same
                // way as its children.
                e.Graphics.DrawImage(BackgroundImage, new Rectangle(0, 0, this.Width, this.Height),new Rectangle(0, 0, (int)(this.Width * Escala), (int)(this.Height*Escala)),GraphicsUnit.Pixel);
            }
            else
                base.OnPaintBackground(e);

        }
        #endregion

        #region Properties

        public Image BackgroundImage
        {
            get
            {
                return back;
            }
            set
            {
                back = value;
                if (value != null)
                    HasBackground = true;
            }
        }
        /// <summary>
        /// This is the ratio of image width to panel width, or 1 with no image. The same factor is
        /// also applied to heights by the panel and its children.
        /// </summary>
        public float Escala
        {
            get
            {
                return BackgroundImage == null ? 1 : (float)BackgroundImage.Width/(float)Width;
            }
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }

    
}
