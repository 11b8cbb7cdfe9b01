/*
 * The base for the captioned fields: a bold caption Label above a borderless TextBox, inside a
 * rounded border with a line under the caption. OnResize does the layout: it sizes the caption to
 * its font, calls the virtual EnsureHeight to force a fitting height, then places the text box
 * under the caption. Subclasses hide the text box and override EnsureHeight to fit their own input
 * control. Text and the TextChanged event go to the inner text box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Controls
{
    public class TLTextBox : UserControl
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
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(119, 24);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(148, 21);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = "textBox1";
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(118, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "label1";
            // 
            // TLTextBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Name = "TLTextBox";
            this.Size = new System.Drawing.Size(483, 93);
            this.Click += new System.EventHandler(this.TLTextBox_Click);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// This static value is shared by every instance. It sets the left inset of the caption and
        /// text box, and is also passed to Util.DrawRoundedBorders.
        /// </summary>
        public static int BORDER = 10;

        #region Constructor

        public TLTextBox()
        {
            InitializeComponent();

            this.Height = textBox1.Height + 2;
            textBox1.Width = this.Width - 2 * BORDER - 1;
            textBox1.Left = BORDER;
            textBox1.BackColor = System.Drawing.Color.White;


            label1.Top = 1;
            label1.Left = BORDER;
            label1.Height = textBox1.Height;

            textBox1.Top = label1.Bottom;
            // Any height assigned here goes through OnResize, and EnsureHeight replaces it with
            // label1.Bottom + textBox1.Height + 2. For example, a 21-pixel caption row and a
            // 21-pixel text box give 45.
            this.Height = 200;

        }

        #endregion

        #region Events

        private EventHandler _event = null;
        /// <summary>
        /// This event has its own storage and is raised from textBox1's TextChanged with this
        /// control as sender, so subscribers hear edits made in the inner text box.
        /// </summary>
        public event EventHandler TextChanged
        {
            add
            {
                _event += value;
            }
            remove
            {
                _event -= value;
            }
        }

        #endregion


        protected TextBox textBox1;
        public Label label1;

        #region Properties

        /// <summary>
        /// Reads come from textBox1, and writes go to both the text box and the base, so the two
        /// agree after a set.
        /// </summary>
        public override string Text
        {
            get
            {
                return textBox1.Text;
            }
            set
            {
                textBox1.Text = value;
                base.Text = value;
            }
        }
        public string Label
        {
            get
            {
                return label1.Text;
            }
            set
            {
                label1.Text = value;
            }
        }

        private Color _BorderColor = Color.Black;
        public Color BorderColor
        {
            get
            {
                return _BorderColor;
            }
            set
            {
                _BorderColor = value;
            }
        }

        /// <summary>
        /// The caption gets a bold font of the same family and size. OnResize is rerun so the
        /// caption's height follows the new font.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                textBox1.Font = value;
                label1.Font = new Font(value.Name, value.Size, FontStyle.Bold);
                OnResize(EventArgs.Empty);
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
                label1.BackColor = value;
                textBox1.BackColor = value;
                base.BackColor = value;
            }
        }

        #endregion

        #region Functions

        #region Overrides

        protected override void OnResize(EventArgs e)
        {
            try
            {
                // Mono's Label draws no line of text that it cannot show whole: the caption row is
                // one pixel taller than the caption font's line.
                label1.Height = label1.Font.Height + 1;
                // EnsureHeight reads label1.Bottom, so it must run after the caption height is
                // set. When it changes Height, OnResize runs again, finds the height already
                // right, and goes on. Any exception during layout is ignored.
                EnsureHeight();
                textBox1.Top = label1.Bottom + 1;
                textBox1.Width = this.Width - 2 * BORDER - 1;
                label1.Width = textBox1.Width;
                textBox1.Left = BORDER;
                base.OnResize(e);
            }
            catch (Exception ex)
            {
            }
        }

        protected virtual void EnsureHeight()
        {
            if (this.Height != label1.Bottom + textBox1.Height + 2)
            {
                this.Height = label1.Bottom + textBox1.Height + 2;
            }
        }

        /// <summary>
        /// Parent.BackColor, BackColor and BorderColor are passed to Util.DrawRoundedBorders over
        /// the whole control. The caption's underline is then drawn in BorderColor across the full
        /// width.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Util.DrawRoundedBorders(e.Graphics, BORDER, new Rectangle(0, 0, this.Width, this.Height), Parent.BackColor, BackColor, BorderColor);
            using (Pen pen = new Pen(BorderColor))
                e.Graphics.DrawLine(pen, 0, label1.Bottom, this.Width, label1.Bottom);
        }

        #endregion

        #region Events
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (_event != null)
            {
                _event(this, e);
            }
        }

        #endregion

        private void TLTextBox_Click(object sender, EventArgs e)
        {

        }
        #endregion

    }
}
