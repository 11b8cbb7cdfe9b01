/*
 * A drop-down picker built on a TreeView: the header row shows the selected node's text and a gray
 * arrow, and a click opens the tree below it by growing the control's own Height. The header
 * height is kept in prevheight, which Resize updates only while the tree is hidden, so opening and
 * closing return to the same header size. Selecting a leaf closes the list and raises Changed,
 * while selecting a branch moves the selection down to its first child and keeps the list open.
 * Losing focus, by the control or by the tree, closes the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Controls
{
    public class TLCatComboBox : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        public TreeView Tree;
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
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Nodo0");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Nodo1");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Nodo2");
            this.Tree = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // Tree
            // 
            this.Tree.Indent = 10;
            this.Tree.Location = new System.Drawing.Point(0, 23);
            this.Tree.Name = "Tree";
            treeNode1.Checked = true;
            treeNode2.Text = "Nodo1";
            treeNode1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode2});
            treeNode1.Text = "Nodo0";
            treeNode3.Checked = true;
            treeNode3.Text = "Nodo2";
            this.Tree.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode3});
            this.Tree.ShowLines = false;
            this.Tree.ShowPlusMinus = false;
            this.Tree.ShowRootLines = false;
            this.Tree.Size = new System.Drawing.Size(200, 200);
            this.Tree.TabIndex = 1;
            this.Tree.Visible = false;
            this.Tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Tree_AfterSelect);
            // 
            // TLCatComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.Controls.Add(this.Tree);
            this.Name = "TLCatComboBox";
            this.Size = new System.Drawing.Size(239, 203);
            this.Click += new System.EventHandler(this.TLCatComboBox_Click);
            this.GotFocus += new System.EventHandler(this.TLCatComboBox_GotFocus);
            this.Resize += new System.EventHandler(this.TLCatComboBox_Resize);
            this.LostFocus += new System.EventHandler(this.TLCatComboBox_LostFocus);
            this.ResumeLayout(false);

        }

        #endregion

        #region Events
        private ItemChangedEventHandler _event = null;
        /// <summary>
        /// Handlers are stored in _event, which Tree_AfterSelect invokes with this control as
        /// sender and null event arguments.
        /// </summary>
        public event ItemChangedEventHandler Changed
        {
            add
            {
                _event += value;
            }
            remove
            {
                _event-=value;
            }
        }
        #endregion

        /// <summary>
        /// prevheight is the closed (header) height. selectingFirstChild marks a selection that the
        /// code makes itself when it moves to a first child.
        /// </summary>
        private int prevheight=0;
        private bool selectingFirstChild=false;
        /// <summary>
        /// Height is set to 20 before prevheight is read, so the header is 20 pixels and the tree
        /// starts right below it. The tree's LostFocus shares the control's handler, so focus
        /// leaving the open tree closes the list too.
        /// </summary>
        public TLCatComboBox()
        {
            InitializeComponent();
            Height = 20;
            prevheight = Height;
            Tree.Visible = false;
            Tree.Left = -1;
            Tree.Top=prevheight;
            Tree.LostFocus+=new EventHandler(TLCatComboBox_LostFocus);
        }
        

        private void TLCatComboBox_Click(object sender, EventArgs e)
        {
            if (Tree.Visible)
            {
                Tree.Visible = false;
                Height = prevheight;
                Refresh();
            }
            else
            {
                Tree.Visible = true;
                // Tree.Visible is set first so that the Resize caused by the Height change keeps
                // prevheight at the header height. The tree reaches down to 5 pixels above the
                // parent's bottom: with a parent 400 high, Top 50 and a 20-pixel header, the tree
                // gets 325 and the control grows from 20 to 345.
                Tree.Height = Parent.Height - this.Top - prevheight - 5;
                Height = Height + Tree.Height;
                Tree.Focus();
            }


        }

        /// <summary>
        /// The arrow is a downward triangle sized at 96 DPI and scaled by the screen's DPI. At 96
        /// DPI and Height 20, its top corners are 20 and 6 pixels from the right edge at y = (20 -
        /// 10) / 2 - 5 = 0, and its tip is 13 pixels from the right edge at y = 10.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Tree.SelectedNode != null)
            {
                using (SolidBrush brush = new SolidBrush(ForeColor))
                    e.Graphics.DrawString(Tree.SelectedNode.Text, Font, brush, 0, 0);
            }

            e.Graphics.FillPolygon(Brushes.Gray, new Point[]{
                new Point(Width - (int)(20 * e.Graphics.DpiX / 96), (Height - (int)(10 * e.Graphics.DpiY / 96)) / 2 - (int)(5 * e.Graphics.DpiY / 96)),
                new Point(Width - (int)(6 * e.Graphics.DpiX / 96), (Height - (int)(10 * e.Graphics.DpiY / 96)) / 2 - (int)(5 * e.Graphics.DpiY / 96)),
                new Point(Width - (int)(13 * e.Graphics.DpiX / 96), (Height - (int)(10 * e.Graphics.DpiY / 96)) / 2 + (int)(5 * e.Graphics.DpiY / 96))});
        }

        /// <summary>
        /// This closes the list without Refresh and without raising Changed.
        /// </summary>
        private void TLCatComboBox_LostFocus(object sender, EventArgs e)
        {
            Tree.Visible = false;
            this.Height=prevheight;
        }

        /// <summary>
        /// While the tree is open, Height covers both the header and the tree, so only a closed
        /// control's height is saved as the header height.
        /// </summary>
        private void TLCatComboBox_Resize(object sender, EventArgs e)
        {
            if (!Tree.Visible)
            {
                prevheight = Height;
            }
            Tree.Top = prevheight;
            Tree.Width = Width;
        }

        private void TLCatComboBox_GotFocus(object sender, EventArgs e)
        {
        }

        private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only a leaf closes the list. When the leaf was reached through the code's own jump,
            // selectingFirstChild holds the list open and no extra Changed is raised.
            if (Tree.SelectedNode.Nodes.Count == 0)
            {
                if (!selectingFirstChild)
                {
                    Tree.Visible = false;
                    this.Height = prevheight;
                    Refresh();
                    if(_event!=null)
                    {
                        _event(this,null);
                    }
                }
                selectingFirstChild = false;
            }
            else
            {
                // Only top-level nodes other than the selected one are collapsed, and deeper
                // levels are left as they are. The flag is set before the selection changes
                // because that selection runs this handler again.
                selectingFirstChild = true;
                foreach (TreeNode node in Tree.Nodes)
                {
                    if (node != Tree.SelectedNode)
                    {
                        node.Collapse();
                    }
                }
                // This selection runs AfterSelect again, going down first children until it
                // reaches a leaf. That leaf does not close the list because selectingFirstChild is
                // set, and Changed is raised once, below.
                Tree.SelectedNode = Tree.SelectedNode.Nodes[0];
                Refresh();
                if(_event!=null)
                {
                    _event(this,null);
                }
            }

        }
    }
}
