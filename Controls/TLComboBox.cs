/*
 * A captioned field that swaps TLTextBox's text box for a NoBorderCombo placed at the same spot
 * with the same colors and font. Text and the combo are kept in step in both directions: picking
 * an item sets Text, and setting Text selects the equal item or clears the selection. Font,
 * BackColor and ForeColor are passed to the combo as well as to the base control, and EnsureHeight
 * sizes the control around the combo instead of the hidden text box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Controls
{
    public class TLComboBox : TLTextBox
    {
        private System.ComponentModel.IContainer components = null;
        public NoBorderCombo noBorderCombo1;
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
            this.noBorderCombo1 = new Controls.NoBorderCombo();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.textBox1.Size = new System.Drawing.Size(462, 21);
            this.textBox1.Visible = false;
            // 
            // noBorderCombo1
            // 
            this.noBorderCombo1.Location = new System.Drawing.Point(148, 10);
            this.noBorderCombo1.Name = "noBorderCombo1";
            this.noBorderCombo1.Size = new System.Drawing.Size(309, 19);
            this.noBorderCombo1.TabIndex = 1;
            // 
            // TLComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.noBorderCombo1);
            this.Name = "TLComboBox";
            this.Controls.SetChildIndex(this.textBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.noBorderCombo1, 0);
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructor
        /// <summary>
        /// The combo copies the text box's look and position, and the text box is hidden. The
        /// combo's SelectedValueChanged is routed to OnComboChanged.
        /// </summary>
        public TLComboBox()
        {
            InitializeComponent();
            noBorderCombo1.BackColor = textBox1.BackColor;
            noBorderCombo1.Font = textBox1.Font;
            noBorderCombo1.Left = textBox1.Left;
            noBorderCombo1.Top = textBox1.Top;
            textBox1.Visible = false;
            noBorderCombo1.comboBox1.SelectedValueChanged += new EventHandler(OnComboChanged);
        }
        #endregion

        #region Events
        /// <summary>
        /// The base OnResize lays out textBox1 first, so the combo copies Top and Width that are
        /// already computed. This also runs from the base constructor before noBorderCombo1 exists,
        /// hence the null check. Any exception is ignored.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            try
            {
                base.OnResize(e);
                if (noBorderCombo1 != null)
                {
                    noBorderCombo1.Top = textBox1.Top;
                    noBorderCombo1.Width = textBox1.Width;
                }
            }catch(Exception ex)
            {
            }
        }
        /// <summary>
        /// The inherited constructor runs before noBorderCombo1 is created, hence the null check.
        /// The height is the caption row, 4 pixels, then the combo.
        /// </summary>
        protected override void EnsureHeight()
        {
            if (noBorderCombo1 == null)
                base.EnsureHeight();
            else if (this.Height != label1.Bottom + 4 + noBorderCombo1.Height)
            {
                this.Height = label1.Bottom + 4 + noBorderCombo1.Height;
            }
        }
        /// <summary>
        /// With no selection, SelectedIndex is -1, Items[-1] throws, and the exception is ignored,
        /// so Text keeps its value. Setting Text runs the Text setter, which finds the first item
        /// equal to the text. With duplicate items, that can move the selection to the first copy.
        /// </summary>
        protected void OnComboChanged(object sender, EventArgs e)
        {
            try
            {
                Text = noBorderCombo1.comboBox1.Items[noBorderCombo1.comboBox1.SelectedIndex].ToString();
            }catch(Exception ex)
            {
            }

        }
        #endregion

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                noBorderCombo1.Font  = value;
                base.Font = value;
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
                noBorderCombo1.BackColor =value;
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
                noBorderCombo1.ForeColor = value;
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
                // A linear search with Equals. If nothing matches, i ends at Items.Count (for
                // example 2 for items "a","b" and value "c"), and the selection is cleared.
                int i = 0;
                foreach (Object v in noBorderCombo1.comboBox1.Items)
                {
                    if (v.Equals(value))
                        break;
                    i++;
                }
                if (i == noBorderCombo1.comboBox1.Items.Count)
                    i = -1;
                try
                {
                    if (noBorderCombo1.comboBox1.SelectedIndex != i)
                        noBorderCombo1.comboBox1.SelectedIndex = i;
                }
                catch (Exception ex)
                {
                }
                base.Text = value;
            }
        }

        /// <summary>
        /// Items are stored as strings. Because the Text setter matches with Equals, a Text with
        /// the same characters selects this item.
        /// </summary>
        public void AddValue(String value)
        {
            noBorderCombo1.comboBox1.Items.Add(value);
        }
    }
}
