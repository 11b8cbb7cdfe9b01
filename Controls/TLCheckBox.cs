using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Controls
{
	/// <summary>
	/// Field variant of TLTextBox whose value is a checkbox. Text carries "True" or "False", and
	/// the text box stays hidden.
	/// </summary>
	public class TLCheckBox : TLTextBox
	{
		private CheckBox checkBox1;
		private System.ComponentModel.IContainer components = null;

		public override Color BackColor 
		{
			set
			{
				checkBox1.BackColor = value;
				base.BackColor = value;
			}
			get{return base.BackColor;}
		}

		/// <summary>
		/// The current text associated with this control. 
		/// </summary>
		/// <value></value>
		/// <returns>
		/// A <see cref="T:System.String"></see> that represents the current text of the control.
		/// </returns>
		/// <PermissionSet><IPermission class="System.Security.Permissions.EnvironmentPermission, mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true"></IPermission><IPermission class="System.Security.Permissions.UIPermission, mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Window="AllWindows"></IPermission></PermissionSet>
		public override string Text 
		{
			set
			{
				try
				{
					// bool.Parse accepts only "True" or "False", ignoring case and surrounding
					// blanks. For any other text the check state is left as it was, but Text still
					// takes the value.
					checkBox1.CheckState = bool.Parse(value)?CheckState.Checked:CheckState.Unchecked;
				}
				catch(Exception){}
				base.Text = value;
			}
			get{return base.Text;}
		}

		public TLCheckBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			checkBox1.BackColor = textBox1.BackColor;
			// Right-aligns the checkbox with the hidden text box. OnResize repeats this.
			checkBox1.Left = textBox1.Right - checkBox1.Width;
			checkBox1.Top = label1.Top;
			textBox1.Visible = false;
			checkBox1.CheckStateChanged += new EventHandler(OnCheckChanged);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Util.DrawRoundedBorders(e.Graphics,BORDER,new Rectangle(0,0,Width,Height),
				Parent.BackColor,BackColor,BorderColor);
		}

		protected override void OnResize(EventArgs e)
		{
			try
			{
				base.OnResize(e);
				// The base class can raise a resize before InitializeComponent has created
				// checkBox1.
				if(checkBox1 !=null)
				{
					checkBox1.Left = textBox1.Right - checkBox1.Width;
				}			
			}
			catch(Exception){}
		}
		protected override void EnsureHeight()
		{
			// The field is locked to the checkbox height plus 2 pixels for the border.
			if(Height != checkBox1.Height + 2)
				Height = checkBox1.Height + 2;
		}

		protected void OnCheckChanged(object sender, EventArgs e)
		{
			try
			{
				// This re-enters the Text setter, which sets the same CheckState, so
				// CheckStateChanged does not fire again.
				Text = (checkBox1.CheckState== CheckState.Checked).ToString();
			}
			catch(Exception){}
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
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			// 
			// textBox1
			// 
			this.textBox1.Font = new System.Drawing.Font("Tahoma", 9F);
			this.textBox1.Size = new System.Drawing.Size(462, 21);
			this.textBox1.Visible = false;
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(196, 6);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(23, 20);
			this.checkBox1.TabIndex = 1;
			// 
			// TLCheckBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.checkBox1);
			this.Name = "TLCheckBox";
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.textBox1, 0);
			this.Controls.SetChildIndex(this.checkBox1, 0);
			this.ResumeLayout(false);

		}
	}
}
