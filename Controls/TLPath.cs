/*
 * A captioned text field for a path that draws "..." to the right of its text box. A mouse release
 * on the control to the right of the text box raises OnMoreClick. On each resize, the text box is
 * narrowed to leave room for the dots.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Controls
{
    public class TLPath : TLTextBox
    {
        private System.ComponentModel.IContainer components = null;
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
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Size = new System.Drawing.Size(486, 21);
            // 
            // TLPath2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "TLPath2";
            this.Size = new System.Drawing.Size(507, 44);
            this.MouseUp+=new MouseEventHandler(TLPath2_MouseUp);
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructor
        public TLPath()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        private EventHandler _OnMoreClick = null;
        public event EventHandler OnMoreClick
        {
            add
            {
                _OnMoreClick += value;
            }
            remove
            {
                _OnMoreClick -= value;
            }
        }

        #endregion

        #region Functions

        #region Overrided and derived events

        /// <summary>
        /// The base OnResize sets textBox1 to its full width first, so the width of "..." is taken
        /// off only once per layout. The Font setter also calls OnResize, so the gap follows font
        /// changes.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            using (Graphics g = this.CreateGraphics())
                textBox1.Width -= (int)g.MeasureString("...", Font).Width;
        }

        /// <summary>
        /// The dots are drawn one pixel right of the text box, in a box one pixel wider than their
        /// measured width and as tall as the text box.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int Width=(int)e.Graphics.MeasureString("...",Font).Width+1;
            using (SolidBrush brush = new SolidBrush(this.ForeColor))
                e.Graphics.DrawString("...",Font,brush,new Rectangle(textBox1.Right+1,textBox1.Top,Width,textBox1.Height));

        }

        #endregion


        /// <summary>
        /// Mouse releases over the text box or the caption go to those child controls, not here.
        /// Only releases on this control's own surface right of the text box raise the event.
        /// </summary>
        private void TLPath2_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.X > textBox1.Right && _OnMoreClick != null)
                _OnMoreClick(this, e);
        }
        #endregion

    }
}
