/*
 * Wraps a ComboBox in a user control one pixel smaller on each side, so the combo's border falls
 * outside and is clipped. The control's height follows the combo's height, the combo's width
 * follows the control's width, and Font and colors pass through to the combo.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Controls
{
	public class NoBorderCombo : UserControl
	{
		public ComboBox comboBox1;

		private bool resizing = false;
		private System.ComponentModel.IContainer components = null;

		public override Font Font 
		{
			set
			{
				comboBox1.Font = value;
				base.Font = value;
			}
			get{return base.Font;}
		}

		public override Color BackColor 
		{
			set
			{
				comboBox1.BackColor = value;
				base.BackColor = value;
			}
			get{return base.BackColor;}
		}

		public override Color ForeColor 
		{
			set
			{
				comboBox1.ForeColor = value;
				base.ForeColor = value;
			}
			get{return base.ForeColor;}
		}

		public NoBorderCombo()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The offset of -1 and the extra 2 pixels push the border outside on every side; a
			// 22-pixel combo gives a 20-pixel control.
			comboBox1.Left = -1;
			comboBox1.Top = -1;
			comboBox1.Width = Width + 2;
			Height = comboBox1.Height - 2;
		}

		private void NoBorderCombo_Resize(object sender, System.EventArgs e)
		{
			// Setting Height raises Resize again; on that second pass the heights match and the
			// else branch widens the combo.
			if(Height != comboBox1.Height - 2)
				Height = comboBox1.Height - 2;
			else
				comboBox1.Width = Width + 2;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// comboBox1
			// 
			this.comboBox1.Location = new System.Drawing.Point(0, -9);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(100, 22);
			this.comboBox1.TabIndex = 0;
			// 
			// NoBorderCombo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.comboBox1);
			this.Location = new System.Drawing.Point(-10, -10);
			this.Name = "NoBorderCombo";
			this.Size = new System.Drawing.Size(309, 156);
			this.Resize += new System.EventHandler(this.NoBorderCombo_Resize);
			this.ResumeLayout(false);

		}
	}
}
