/*
 * Draws a single text string inside the control's bounds. When HasBackground is false it first
 * fills the client area with the parent's back color; otherwise it draws only the text. TextAlign
 * sets the horizontal placement through a shared StringFormat, and Texto reads and writes Text.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

namespace Controls
{
	public class TLNoBackTB : TransparentControlBase
	{
		private System.ComponentModel.IContainer components = null;

		private ContentAlignment alignment = ContentAlignment.TopLeft;
		private StringFormat format = new StringFormat();

		public TLNoBackTB()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			format = new StringFormat();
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
			this.SuspendLayout();
			// 
			// TLNoBackTB
			// 
			this.Size = new System.Drawing.Size(100, 15);
			this.ResumeLayout(false);

		}
		public ContentAlignment TextAlign
		{ 
			get{return alignment;}
			set{
				alignment = value;
				// Only the three top alignments change the StringFormat, and each keeps text at
				// the top; any other value is stored and returned by the getter while drawing
				// keeps the previous format.
				switch(alignment)
				{
					case ContentAlignment.TopCenter:
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Near;
						break;

					case ContentAlignment.TopLeft:
						format.Alignment = StringAlignment.Near;
						format.LineAlignment = StringAlignment.Near;
						break;

					case ContentAlignment.TopRight:
						format.Alignment = StringAlignment.Far;
						format.LineAlignment = StringAlignment.Near;
						break;
				}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Texto
		{
			get{return Text;}
			set{Text=value;}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			if(!HasBackground)
			using (SolidBrush bru = new SolidBrush( this.Parent.BackColor )) 
			{
				// The clear is then covered by the parent-color fill over the whole client area.
				e.Graphics.Clear(BackColor);
				e.Graphics.FillRectangle(bru,this.ClientRectangle);
			}
			using (SolidBrush bru = new SolidBrush(ForeColor)) 
			{
				e.Graphics.DrawString(Text,Font,bru,new Rectangle(0,0,Width,Height),format);
			}
		}
	}
}
