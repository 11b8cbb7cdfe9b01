/*
 * Wraps a checkbox TreeView in a user control, with Up and Down picture buttons on its left that
 * move the selected root node one place. The tree is sized past the space beside the buttons so
 * its border is clipped, and Font and colors pass through to the tree.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Controls
{
	public class NoBorderList : UserControl
	{
		public TreeView treeView1;
		private PictureBox Up;
		private PictureBox Down;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NoBorderList));
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.Up = new System.Windows.Forms.PictureBox();
			this.Down = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.CheckBoxes = true;
			this.treeView1.Location = new System.Drawing.Point(18, 0);
			this.treeView1.Name = "treeView1";
			this.treeView1.ShowLines = false;
			this.treeView1.ShowPlusMinus = false;
			this.treeView1.ShowRootLines = false;
			this.treeView1.Size = new System.Drawing.Size(291, 156);
			this.treeView1.TabIndex = 0;
			// 
			// Up
			// 
			this.Up.Image = ((System.Drawing.Image)(resources.GetObject("Up.Image")));
			this.Up.Location = new System.Drawing.Point(0, 0);
			this.Up.Name = "Up";
			this.Up.Size = new System.Drawing.Size(19, 9);
			this.Up.Click += new System.EventHandler(this.Up_Click);
			// 
			// Down
			// 
			this.Down.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.Down.Image = ((System.Drawing.Image)(resources.GetObject("Down.Image")));
			this.Down.Location = new System.Drawing.Point(0, 147);
			this.Down.Name = "Down";
			this.Down.Size = new System.Drawing.Size(19, 9);
			this.Down.Click += new System.EventHandler(this.Down_Click);
			// 
			// NoBorderList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.Down);
			this.Controls.Add(this.Up);
			this.Controls.Add(this.treeView1);
			this.Location = new System.Drawing.Point(-10, -10);
			this.Name = "NoBorderList";
			this.Size = new System.Drawing.Size(309, 156);
			this.Resize += new System.EventHandler(this.NoBorderCombo_Resize);
			this.ResumeLayout(false);

		}
		public override Font Font 
		{
			set
			{
				treeView1.Font = value;
				base.Font = value;
			}
			get{return base.Font;}
		}

		public override Color BackColor 
		{
			set
			{
				treeView1.BackColor = value;
				base.BackColor = value;
			}
			get{return base.BackColor;}
		}

		public override Color ForeColor 
		{
			set
			{
				treeView1.ForeColor = value;
				base.ForeColor = value;
			}
			get{return base.ForeColor;}
		}

		public NoBorderList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// With Width 309 and Up 19 pixels wide, the tree is 292 wide and reaches x = 311,
			// overhanging the right edge as it does top and bottom.
			treeView1.Left = Up.Width;
			treeView1.Top = -1;
			treeView1.Width = Width + 2 - Up.Width;
			treeView1.Height = Height + 2;
		}

		private void NoBorderCombo_Resize(object sender, System.EventArgs e)
		{
			treeView1.Width = Width + 2 - Up.Width;
			treeView1.Height = Height + 2;
		}

		private void Up_Click(object sender, System.EventArgs e)
		{
			TreeNode nd1 = treeView1.SelectedNode;
			if(nd1 == null) return;

			// IndexOf returns -1 for a child node, so the guard below skips child nodes as well as
			// the first node.
			int ind = treeView1.Nodes.IndexOf(nd1);
			if(ind <= 0) return;
			treeView1.Nodes.Remove(nd1);
			treeView1.Nodes.Insert(ind-1,nd1);
			// Toggling Checked twice leaves the state unchanged but raises the tree's check
			// events, so any AfterCheck handler runs again and sees the new order.
			nd1.Checked = !nd1.Checked;
			nd1.Checked = !nd1.Checked;
			// The selection is set back so repeated clicks keep moving the same node.
			treeView1.SelectedNode = nd1;
		}
		
		private void Down_Click(object sender, System.EventArgs e)
		{
			TreeNode nd1 = treeView1.SelectedNode;
			if(nd1 == null) return;
			
			int ind = treeView1.Nodes.IndexOf(nd1);
			// The last node cannot move further down, nor can a node outside the root collection.
			if(ind < 0 || ind >= treeView1.Nodes.Count - 1) return;
			treeView1.Nodes.Remove(nd1);
			treeView1.Nodes.Insert(ind+1,nd1);
			nd1.Checked = !nd1.Checked;
			nd1.Checked = !nd1.Checked;
			treeView1.SelectedNode = nd1;
		}
	}
}
