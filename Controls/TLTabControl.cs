/*
 * A strip of tab headers that replaces a TabControl's own headers. Assigning Tabs moves the real
 * tabs to the bottom and creates one TLNoBackTB label per page, laid left to right 2 pixels apart,
 * and OnPaint draws black dividers between them. Clicking a label selects its page and recolors
 * all labels, with the selected one in SelectedColor. Dragging a label more than 20 pixels
 * sideways scrolls the whole strip, and the click that ends a drag does not switch tabs. The
 * background image and scale come from the parent when it implements IControlBackground.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Controls
{
    public class TLTabControl : TransparentControlBase, IControlBackground
    {
        private List<TLNoBackTB> Labels = new List<TLNoBackTB>();
        private TabControl tabs = null;
        public Color SelectedColor = Color.Blue;
        private System.ComponentModel.IContainer components = null;

        #region Properties
        /// <summary>
        /// This forwards the parent's image when the parent implements IControlBackground, and is
        /// null otherwise.
        /// </summary>
        public Image BackgroundImage
        {
            get
            {
                if (Parent is IControlBackground)
                    return (Parent as IControlBackground).BackgroundImage;
                else return null;
            }
        }

        public float Escala
        {
            get
            {
                if (Parent is IControlBackground)
                    return (Parent as IControlBackground).Escala;
                else return 1;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int i = 0; i < Labels.Count; i++)
            {
                e.Graphics.DrawLine(Pens.Black, Labels[i].Right + 1, 0, Labels[i].Right + 1, Labels[i].Bottom);
            }
            if (Labels.Count > 0)
            {
                e.Graphics.DrawLine(Pens.Black, 0, Labels[0].Bottom + 1, this.Width, Labels[0].Bottom + 1);
                e.Graphics.DrawLine(Pens.Black, Labels[0].Left - 1, 0, Labels[0].Left - 1, Labels[0].Bottom);
            }

        }

        /// <summary>
        /// This reads TabPages[0], so the tab control needs at least one page. Each assignment
        /// appends new labels after any already in Labels.
        /// </summary>
        public TabControl Tabs
        {
            get
            {
                return tabs;
            }
            set
            {
                tabs = value;
                tabs.Alignment = TabAlignment.Bottom;
                Graphics g = this.CreateGraphics();
                foreach (TabPage tp in TabPages)
                {
                    TLNoBackTB nb = new TLNoBackTB();
                    nb.TextAlign = ContentAlignment.TopLeft;
                    nb.Font = tabs.Font;
                    if (tabs.SelectedIndex == tabs.TabPages.IndexOf(tp))
                    {
                        nb.ForeColor = SelectedColor;
                    }
                    else
                    {
                        nb.ForeColor = ForeColor;
                    }
                    nb.Texto = tp.Text;
                    nb.TextAlign = ContentAlignment.TopCenter;
                    SizeF TW = g.MeasureString(tp.Text, nb.Font);
                    // The label height is the tab control's height minus its page height, minus
                    // one pixel. The width is the text width plus 10 pixels at 96 DPI, scaled by
                    // the screen's DPI.
                    nb.Height = Tabs.Height - TabPages[0].Height-1;
                    nb.Width = (int)(TW.Width + 10 * g.DpiX / 96);
                    nb.Tag = tp;
                    nb.Top = 0;
                    
                    // The first label starts at 0, and each later label starts 2 pixels past the
                    // previous label's right edge. OnPaint uses that gap for a divider one pixel
                    // right of each label.
                    nb.Left = Labels.Count > 0 ? Labels[Labels.Count - 1].Right + 2 : 0;
                    Labels.Add(nb);
                    nb.Click += new EventHandler(nb_Click);
                    nb.MouseMove += new MouseEventHandler(nb_MouseMove);
                    nb.MouseDown += new MouseEventHandler(nb_MouseDown);
                    nb.MouseUp += new MouseEventHandler(nb_MouseUp);
                    this.Controls.Add(nb);

                }
                g.Dispose();
            }
        }

        void nb_MouseUp(object sender, MouseEventArgs e)
        {
            moving = false;
        }

        /// <summary>
        /// This is the mouse X in the pressed label's coordinates at MouseDown, used as the drag
        /// origin.
        /// </summary>
        int x = 0;
        TLNoBackTB current=null;

        void nb_MouseDown(object sender, MouseEventArgs e)
        {
            current = sender as TLNoBackTB;
            x = e.X;

        }
        bool moving = false;
        /// <summary>
        /// Moves under 20 pixels are ignored until a drag starts, after which moves of any size
        /// scroll the strip. The strip's left end is stopped at 0, and its right end is stopped at
        /// the control's width only while the strip is wider than the control.
        /// </summary>
        void nb_MouseMove(object sender, MouseEventArgs e)
        {
            if (Labels.Count > 0)
            {
                int dx = e.X - x;
                if (Math.Abs(dx) < 20 && !moving)
                    return;
                // Worked example with labels spanning -50 to 300 in a 249-wide control: a drag of
                // +80 is cut to +50, so the first label lands at 0. A drag of -80 gives a right
                // end of 220, so dx becomes 249 - 300 = -51 and the last label ends at the right
                // edge.
                if (Labels[0].Left + dx >= 0)
                    dx = -Labels[0].Left;
                else if (Labels[Labels.Count - 1].Right + dx <= this.Width)
                {
                    dx = this.Width - Labels[Labels.Count - 1].Right;
                    if (Labels[0].Left + dx >= 0)
                        return;
                }
                moving = true;
                foreach (TLNoBackTB tab in Labels)
                {
                    tab.Left += dx;
                }
                Refresh();
            }
        }

        public TabControl.TabPageCollection TabPages
        {
            get
            {
                if(Tabs!=null)
                    return Tabs.TabPages;
                return null;
            }
        }
        #endregion

        #region Constructor

        public TLTabControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        /// <summary>
        /// In WinForms, Click arrives before MouseUp, so moving is still set here when the press
        /// ended a drag.
        /// </summary>
        private void nb_Click(object sender, EventArgs e)
        {
            if (moving)
                return;
            TLNoBackTB nb = sender as TLNoBackTB;
            if (nb != null)
            {
                Tabs.SelectedIndex = TabPages.IndexOf(nb.Tag as TabPage);
                foreach (TLNoBackTB tab in Labels)
                {
                    if (tabs.SelectedIndex == tabs.TabPages.IndexOf(tab.Tag as TabPage))
                    {
                        tab.ForeColor = SelectedColor;
                    }
                    else
                    {
                        tab.ForeColor = ForeColor;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The tab control fills this control but is moved down by its header height, which is the
        /// total height minus the page height. The labels are made 2 pixels shorter than that
        /// offset: with a height of 221 and a page height of 195, the tabs start at 26 and the
        /// labels are 24 high.
        /// </summary>
        private void TLTabControl_Resize(object sender, EventArgs e)
        {
            if (Tabs != null)
            {
                Tabs.Left = 0;
                Tabs.Width = this.Width;
                Tabs.Height = this.Height;
                Tabs.Top = Tabs.Height - TabPages[0].Height;
                foreach (TLNoBackTB tab in Labels)
                {
                    tab.Height = Tabs.Top - 2;
                }
            }
        }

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
            // TLTabControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Name = "TLTabControl";
            this.Size = new System.Drawing.Size(249, 221);
            this.Resize += new System.EventHandler(this.TLTabControl_Resize);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
