/*
 * A base user control for row plugins that starts at zero height and passes string-dictionary
 * messages on to its subscribers. It holds a host set through SetParent, and both PaintBackground
 * overloads read that host, so SetParent must be called before any painting. Its own visibility
 * flag raises show and hide events only when the flag changes, and it leaves the control's real
 * display untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace ThrottleLauncher.PluginFrameWork
{
    public class RowPlugin : UserControl, ActionPlugin
    {
        public delegate void ThrottleMessage(Dictionary<string, string> arguments);
        public event ThrottleMessage MessageReceived;

        public delegate void BackChangedEvent();

        public delegate void VisibilityChangeEvent();
        public event VisibilityChangeEvent ShowEvent;
        public event VisibilityChangeEvent HideEvent;

        private PluginParent parent = null;

        private bool visible = false;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Hides the inherited Control.Parent and returns the host given to SetParent, or null
        /// before that call.
        /// </summary>
        public PluginParent Parent 
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// Hides the inherited Control.Visible; setting it goes only through ChangeVisibility and
        /// does not show or hide the control itself.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                ChangeVisibility(value);
            }
        }

        public RowPlugin()
        {
            InitializeComponent();
            // Starts collapsed at zero height.
            this.Height = 0;
        }

        public void SetParent(PluginParent pp)
        {
            parent = pp;
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to read their arguments.
        /// </summary>
        public virtual void Init(Dictionary<string, string> arguments)
        {

        }

        private void ChangeVisibility(bool visible)
        {
            // Events fire only on a real change, so setting true twice raises ShowEvent once.
            if (visible != this.visible)
            {
                if (visible)
                {
                    if (ShowEvent != null)
                        ShowEvent();
                }
                else
                {
                    if (HideEvent != null)
                        HideEvent();
                }
            }

            this.visible = visible;
        }

        public void PaintBackground(Graphics g, Point p)
        {
            Image img = parent.GetBackground();

            if (img != null)
            {
                try
                {
                    // Offsetting by the host's Top lines the shared image up with this row; with p
                    // at (0, 10) and Top 50, the image is drawn at y = -40.
                    g.DrawImage(img, p.X, p.Y - parent.Top);
                }
                catch (Exception ex)
                {
                    // A drawing failure is written to debug output and swallowed, so painting
                    // carries on.
                    Debug.WriteLine("" + ex);
                }
            }
        }


        public void PaintBackground(Graphics g)
        {
           
            Image img = parent.GetBackground();

            if (img != null)
            {
                try
                {
                    // Same alignment with the origin at the control's corner, so a Top of 50 draws
                    // the image at y = -50.
                    g.DrawImage(img, 0, -parent.Top);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("" + ex);
                }
            }
        }

        public void SendMessage(Dictionary<string, string> arguments)
        {
            // With no subscribers, the message is dropped without error.
            if (MessageReceived != null)
            {
                MessageReceived(arguments);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Name = "RowPlugin";
            this.ResumeLayout(false);
        }
    }
}
