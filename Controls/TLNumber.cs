/*
 * A captioned field that shows a number on a TrackBar in place of TLTextBox's text box, and also
 * writes the value into the caption after " = ". The slider holds integers, and Precission is the
 * divisor from slider steps to the shown value, so a slider at 25 with Precission 10 reads "2.5".
 * Moving the slider sets Text through OnValueChanged, setting Text moves the slider, and both
 * routes rewrite the caption.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Controls
{
    public class TLNumber : TLTextBox
    {
        private System.ComponentModel.IContainer components = null;
        public TrackBar trackBar1;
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
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Size = new System.Drawing.Size(462, 11);
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.textBox1.Size = new System.Drawing.Size(462, 21);
            this.textBox1.Visible = false;
            // 
            // trackBar1
            // 
            this.trackBar1.Location = new System.Drawing.Point(249, 8);
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new System.Drawing.Size(114, 21);
            this.trackBar1.TabIndex = 1;
            
            // 
            // TLNumber
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.trackBar1);
            this.Name = "TLNumber";
            this.Controls.SetChildIndex(this.textBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.trackBar1, 0);
            this.ResumeLayout(false);

        }

        #endregion

        #region Properties

        private int _precision=1;
        /// <summary>
        /// The value is stored as given. It is used only at the next Text set or slider change, so
        /// changing it neither moves the slider nor redraws the caption.
        /// </summary>
        public int Precission
        {
            get
            {
                return _precision;
            }
            set
            {
                _precision = value;
            }
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                trackBar1.BackColor = value;
                base.BackColor = value;
            }
        }

        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                trackBar1.ForeColor = value;
                base.ForeColor = value;
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                try
                {
                    // Text is multiplied by Precission and truncated to an integer, so "2.57" with
                    // 10 gives 25. It is read with ".", as GetValue writes it, whatever the current
                    // culture. Text that does not parse, or a value outside the slider's range,
                    // leaves the slider unchanged.
                    int v = (int)(float.Parse(value, System.Globalization.CultureInfo.InvariantCulture)* Precission);
                    if (trackBar1.Value != v) trackBar1.Value = v;
                }
                catch (Exception ex)
                {
                }
                // The caption keeps the part before its first '=' and takes the slider's current
                // value, not the text given. For example, "Speed = 3" with the slider at 40 and
                // Precission 10 becomes "Speed = 4".
                Label = Label.Split('=')[0].Trim() + " = " + GetValue();
                base.Text = value;
            }
        }

        #endregion

        #region Constructor

        public TLNumber()
        {
            InitializeComponent();
            trackBar1.BackColor = textBox1.BackColor;
            trackBar1.Left = textBox1.Left;
            trackBar1.Top = textBox1.Top;
            textBox1.Visible = false;
            trackBar1.ValueChanged += new EventHandler(OnValueChanged);
        }

        #endregion

        #region Functions


        /// <summary>
        /// At a Precission of 1 or less this uses integer division, so at 1 it returns the slider
        /// value itself. Above 1 it divides as a float and formats with "." as the separator: 25
        /// with 10 gives "2.5".
        /// </summary>
        public string GetValue()
        {
            if (Precission <= 1)
            {
                return (trackBar1.Value / Precission).ToString();
            }
            else
            {
                System.Globalization.NumberFormatInfo format = new System.Globalization.NumberFormatInfo();
                format.NumberDecimalSeparator = ".";
                
                float f = ((float)trackBar1.Value / Precission);
                return f.ToString(format);
            }
        }

        #region Overrides
        /// <summary>
        /// This runs from the base constructor before trackBar1 exists, hence the null check. The
        /// base OnResize has already placed textBox1, and its Top and Width are copied to the
        /// slider.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (trackBar1 != null)
            {
                trackBar1.Top = textBox1.Top;
                trackBar1.Width = textBox1.Width;
            }
        }

        protected override void EnsureHeight()
        {
            if (trackBar1 == null)
                base.EnsureHeight();
            else if (this.Height != label1.Bottom + 2 + trackBar1.Height)
            {
                    // The caption row, 2 pixels, then the slider.
                    this.Height=label1.Bottom+2+trackBar1.Height;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Setting Text goes back through the Text setter. When the parsed number times Precission
        /// gives back the same integer, that setter leaves the slider alone and only rewrites the
        /// caption.
        /// </summary>
        protected void OnValueChanged(object sender, EventArgs e)
        {
            
            try
            {
                
                this.Text = GetValue();
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #endregion
    }
}
