using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Controls
{
	/// <summary>
	/// Field variant of TLTextBox that shows a checklist. Text is the comma-separated list of
	/// checked item texts, in list order.
	/// </summary>
	public class TLListBox : TLTextBox
	{
		private NoBorderList noBorderList1;
		private System.ComponentModel.IContainer components = null;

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
			this.noBorderList1 = new Controls.NoBorderList();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label1.Size = new System.Drawing.Size(462, 21);
			// 
			// textBox1
			// 
			this.textBox1.Font = new System.Drawing.Font("Tahoma", 9F);
			this.textBox1.Location = new System.Drawing.Point(10, 23);
			this.textBox1.Size = new System.Drawing.Size(462, 21);
			// 
			// noBorderList1
			// 
			this.noBorderList1.Location = new System.Drawing.Point(120, 3);
			this.noBorderList1.Name = "noBorderList1";
			this.noBorderList1.Size = new System.Drawing.Size(276, 123);
			this.noBorderList1.TabIndex = 1;
			// 
			// TLListBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.noBorderList1);
			this.Name = "TLListBox";
			this.Size = new System.Drawing.Size(483, 45);
			this.Controls.SetChildIndex(this.textBox1, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.noBorderList1, 0);
			this.ResumeLayout(false);

		}

		public override Font Font 
		{
			set
			{
				noBorderList1.Font = value;
				base.Font = value;
			}
			get{return base.Font;}
		}

		public override Color BackColor 
		{
			set
			{
				noBorderList1.BackColor = value;
				base.BackColor = value;
			}
			get{return base.BackColor;}
		}

		public override Color ForeColor 
		{
			set
			{
				noBorderList1.ForeColor = value;
				base.ForeColor = value;
			}
			get{return base.ForeColor;}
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
				// Commas on both sides make the match whole-item only. For example, "a,bc" checks
				// "a" and "bc" but not "b".
				string tt = ","+value+",";
				foreach(TreeNode nd in noBorderList1.treeView1.Nodes)
				{
					if(tt.IndexOf(","+nd.Text+",")>=0)
					{
						// Checked is written only when it changes, because every change raises
						// AfterCheck, which rebuilds Text.
						if(!nd.Checked)
							nd.Checked = true;
					}
					else
					{
						if(nd.Checked)
							nd.Checked = false;
					}
				}
				base.Text = value;
			}
			get{return base.Text;}
		}

		public TLListBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			noBorderList1.BackColor = textBox1.BackColor;
			noBorderList1.Font = textBox1.Font;
			noBorderList1.Left = textBox1.Left;			
			// The list sits one pixel under the label. OnResize restores this position and the
			// width.
			noBorderList1.Top = label1.Bottom+1;
			textBox1.Visible = false;
			noBorderList1.treeView1.AfterCheck +=new TreeViewEventHandler(OnAfterCheck);
		}

		protected override void OnResize(EventArgs e)
		{
			try
			{
				base.OnResize(e);
				if(noBorderList1 !=null)
				{
					noBorderList1.Top = label1.Bottom+1;
					noBorderList1.Width = textBox1.Width;
				}			
			}
			catch(Exception){}
		}

		protected override void EnsureHeight()
		{
			// The base class can ask for the height before InitializeComponent has created
			// noBorderList1.
			if(noBorderList1 == null)
				base.EnsureHeight();
			else
				if(Height != label1.Bottom + 4 + noBorderList1.Height)
			{
				// Height is the caption row's bottom, plus 4 pixels of spacing, plus the list
				// height. For example, 22 + 4 + 123 = 149.
				Height = label1.Bottom + 4 + noBorderList1.Height;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}

		private void OnAfterCheck(object sender, TreeViewEventArgs e)
		{
			string tx = "";
			foreach(TreeNode nd in ((TreeView)sender).Nodes)
				if(nd.Checked)
					tx += ","+nd.Text;
		
			// For example, checked "a" and "c" build ",a,c", which becomes "a,c". With nothing
			// checked, Text is "".
			Text = tx.Length>0?tx.Substring(1):"";
		}

		public void AddValue(string value)
		{
			// The new item starts checked if the current Text already names it. It is checked
			// before it joins the list, so no AfterCheck rebuilds Text from the items added so far.
			TreeNode nd = new TreeNode(value);
			if((","+Text+",").IndexOf(","+value+",")>=0)
				nd.Checked = true;
			noBorderList1.treeView1.Nodes.Add(nd);
		}
	}
}
