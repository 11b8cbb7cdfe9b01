/*
 * Shows one Outlook contact as a row: a message carrying "contactId" finds the contact, turns its
 * picture into a Direct3D texture and repaints. Each paint draws the background and contact
 * details into an offscreen bitmap. With a contact loaded, that bitmap becomes the background
 * texture and a worker thread animates the new photo swinging in while the previous one swings
 * out. A child form holding the Direct3D device sits inside the control; its paints and taps go to
 * the same handlers as the control's. The device exists only after Init, and LoadContact waits for
 * a running animation to stop before it swaps the photos.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using Microsoft.WindowsMobile.PocketOutlook;
using System.Threading;
using System.Drawing;
using ThrottleLauncher.PluginFrameWork;
using Microsoft.WindowsMobile.DirectX.Direct3D;
using Microsoft.WindowsMobile.DirectX;

namespace ThrottleContact
{
	public class ThrottleContact3D : RowPlugin
	{
		/// <summary>
		/// Hit regions returned by Tools.DrawContactInfo. They are replaced on every paint that has
		/// a contact, and MouseUp tests taps against them.
		/// </summary>
		private List<Tools.Action> Actions = new List<Tools.Action>();
		private Contact contacto = null;
		private OutlookSession session = null;
		private Device device;
		private VertexBuffer vertices;
		private VertexBuffer background;
		private Form f;
		List<ContactProperty> Properties = new List<ContactProperty>();
		private int Height = 0;
		private int Width = 0;
		/// <summary>
		/// True from the moment Paint starts an animation thread until that thread ends. While it
		/// is true, Paint does not rebuild the background texture.
		/// </summary>
		private bool render = false;
		private bool animationended = false;
		/// <summary>
		/// Animation progress in radians, from 0 to 2π, read by Render and SetupMatrices.
		/// </summary>
		private float angle = 0;
		private float initangle = 0;
		private Image img;
		private Texture t = null;
		private IntPtr handle;
        private Tools.CONTACT_DRAWING_INFO cdi;
        Texture photo = null;
        Texture oldphoto = null;

		/// <summary>
		/// True while GameThread is running its loop. LoadContact polls this flag.
		/// </summary>
		private bool rendering = false;

		private System.ComponentModel.IContainer components = null;

		public ThrottleContact3D()
		{
			InitializeComponent();
			// Kept for the UpdateWindow and InvalidateRect calls in LoadContact.
			handle = this.Handle;   
			this.MessageReceived += new ThrottleMessage(ThrottleContact_MessageReceived);
			this.Resize += new EventHandler(ThrottleContact_Resize);
			this.MouseUp += new MouseEventHandler(ThrottleContact_MouseUp);
			this.HideEvent += new VisibilityChangeEvent(ThrottleContact3D_HideEvent);
		}

		private void ThrottleContact3D_HideEvent()
		{
			// A running animation recomputes angle on its next frame, so this value lasts only
			// until then.
			angle = 1E+06F;
		}

		private void ThrottleContact_MouseUp(object sender, MouseEventArgs e)
		{
			// The photo area starts 10 px from the left edge and is Height*0.8*3/4 wide. For
			// example, Height 130 gives 78 px, so it covers x from 10 to 88. Taps there open the
			// contact card, once one is loaded, and skip the action hit test.
			if (contacto != null && e.X - 10 > 0 && e.X - 10 < (Height * 0.8 * 3.0 / 4.0))
			{
				// The card is shown on its own thread so that this handler returns at once.
				new Thread(contacto.ShowDialog).Start();
				return;
			}

			// Every action whose region holds the point runs, so overlapping regions all fire.
			foreach (Tools.Action a in Actions)
			{
				if (a.Contains(new Point(e.X, e.Y)))
				{
					a.Execute();
				}
			}
		}

		private void ThrottleContact_Resize(object sender, EventArgs e)
		{
			// These cached sizes feed the offscreen bitmap, the viewport and the projection aspect
			// ratio.
			Height = base.Height;
			Width = base.Width;
		}

		private void ThrottleContact_MessageReceived(Dictionary<string, string> arguments)
		{
			Contact shown = contacto;
			OutlookSession os = new OutlookSession();
			ContactCollection cc = os.Contacts.Items;
			// This is a linear scan matching ItemId as a string. If no contact matches, nothing
			// changes. An argument set without "contactId" throws here. The shown contact belongs
			// to its session, so that session is kept until another contact replaces it.
			foreach (Contact c in cc)
			{
				if (arguments["contactId"] == c.ItemId.ToString())
				{
					LoadContact(c);
					break;
				}
			}
			// The contact did not change: no match, the same ItemId, or the load failed. The new
			// session is therefore not needed.
			if (contacto == shown)
				os.Dispose();
			else
			{
				if (session != null) session.Dispose();
				session = os;
			}
			Debug.WriteLine("Correct!!!!" + arguments["contactId"]);
		}

		private void Paint(Graphics g2)
		{
			
			Bitmap bm = new Bitmap(Width, Height);
			try
			{
				Graphics g = Graphics.FromImage(bm);
				PaintBackground(g);

				if (contacto != null)
				{
					Width = base.Width;
					Height = base.Height;
					// The sizes are refreshed from the control before drawing, so the bitmap, the
					// viewport and the texture agree.
					Actions = Tools.DrawContactInfo(cdi, g, Width, Height, false, contacto);
					g.Dispose();
					// A new texture and animation start only when none is running. Paints during
					// an animation redraw the bitmap but leave texture t as it was.
					if (!render)
					{
						animationended = true;
						Viewport vp = new Viewport();
						vp.Height = Height;
						vp.Width = Width;
						device.Viewport = vp;
						if(t != null)
							t.Dispose();
						t = CreateOverlayTexture(device, bm);
						render = true;
						new Thread(GameThread).Start();
					}
				}
				else
				{
					g.Dispose();
					// Without a contact there is no 3D pass, and the bitmap is copied straight to
					// the target.
					g2.DrawImage(bm, 0, 0);
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine("Error Contact3D Paint" + e);
			}
			bm.Dispose();
		}
		private void LoadContact(Contact c)
		{
			// This asks a running animation to stop. It then pumps messages while GameThread
			// finishes and disposes oldphoto.
			animationended = true;
			while (rendering)
			{
				Thread.Sleep(10);
				Application.DoEvents();
			}

			// Loading the contact already shown does nothing.
			if (contacto == null || contacto.ItemId != c.ItemId)
			{
				try
				{
					img = Tools.assertContactPicture(c, cdi.Path);
                    // The new photo is made first: if that fails, the shown contact and its photos
                    // stay as they are.
                    Texture next = CreateOverlayTexture(device, img);
                    if (oldphoto != null)
                    {
                        oldphoto.Dispose();
                    }
                    // The current photo becomes the outgoing one for the next animation, and
                    // GameThread disposes it when that animation ends.
                    oldphoto = photo;

                    photo = next;
                    contacto = c;
                    img.Dispose();
					// The forced repaint reaches Paint with render false, which starts the swap
					// animation.
					Tools.UpdateWindow(handle);
					Tools.InvalidateRect(handle, IntPtr.Zero, false);
				}
				catch (Exception e)
				{
					System.Diagnostics.Debug.WriteLine("Error in contacts: " + e);
				}
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// This calls the plugin's own PaintBackground, not base.OnPaintBackground.
			base.PaintBackground(e.Graphics);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			
			// The control's own paints take the same path as the child form's paints.
			f_Paint(this, e );
		}
		private void InitDX()
		{
			// fooForm's empty OnPaintBackground stops the form filling its background over the
			// Direct3D output.
			f = new fooForm();
			f.ControlBox = false;
			f.WindowState = FormWindowState.Maximized; 
			f.Paint += new PaintEventHandler(f_Paint);
			// The device is bound to f.Handle, so the form must exist first.
			InitializeGraphics();
			f.MouseUp += new MouseEventHandler(ThrottleContact_MouseUp);
			// This makes the form a child window of this control.
			Tools.SetParent(f.Handle, this.Handle);
			f.Show();
		}
		public override void Init(Dictionary<string, string> arguments)
		{
            // cdi is built from the same arguments and is used by every later call to
            // DrawContactInfo.
            cdi = new Tools.CONTACT_DRAWING_INFO(arguments);
			base.Init(arguments);
			InitDX();
		}

        private void f_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                Paint(e.Graphics);
            }
            catch (Exception er)
            {
                System.Diagnostics.Debug.WriteLine("Error in contacts: " + er);
            }
        }

		class fooForm : Form
		{
			protected override void OnPaintBackground(PaintEventArgs e)
			{
			}
		}
		#region 3D
		private void GameThread()
		{
			animationended = false;
			rendering = true;
			// Dividing by 150 gives one radian per 150 ms, so angle passes 2π after about 942 ms
			// and is clamped there.
			initangle = Environment.TickCount / 150.0F;
			try
			{
				while (!animationended)
				{
					angle = Environment.TickCount / 150.0F - initangle;
					if (angle > Math.PI * 2)
					{
						angle = (float)(Math.PI * 2);
						animationended = true;
					}
					Render();
					Application.DoEvents();
				}
				// The outgoing photo is no longer drawn once the swing has finished.
				if (oldphoto != null)
				{
					oldphoto.Dispose();
					oldphoto = null;
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine("Exception rendering "+e);
				
				
			}
			// Both flags are reset even after an exception, so the next paint can start a new
			// animation.
			rendering = false;
			render = false;

		}
		private Texture CreateOverlayTexture(Device device, Image bm)
		{
			// The image goes through a temporary BMP beside the assembly, and the file is deleted
			// once loaded. The image passed in is disposed here.
			string codeBase = Assembly.GetExecutingAssembly().Location;
			string folderPath = Path.GetDirectoryName(codeBase);
			
			bm.Save(folderPath + "\\MyBack0001.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
			
			Texture t = TextureLoader.FromFile(device, folderPath + "\\MyBack0001.bmp");
			FileInfo fi = new FileInfo(folderPath + "\\MyBack0001.bmp");
			fi.Delete();
			bm.Dispose();
			return t;
		}
		protected bool InitializeGraphics()
		{
			PresentParameters pp = new PresentParameters();
			pp.Windowed = true;
			pp.SwapEffect = SwapEffect.Discard;
			// A windowed device draws into the child form, with the back buffer discarded on each
			// Present.
			device = new Device(0,DeviceType.Default,f.Handle,CreateFlags.None,pp);
			// Both buffers hold the same 12-vertex card. Render draws the background from the
			// first two triangles only.
			vertices = this.CreateVertexBuffer(device);
			background = CreateVertexBuffer(device);
		 
			return true;
		}

		
		 
		protected VertexBuffer CreateVertexBuffer(Device device)
		{
			// 12 vertices make four triangles: a front square with normal +z and a back square
			// with normal -z.
			VertexBuffer vertices = new VertexBuffer(typeof(CustomVertex.PositionNormalTextured), 12, device, Usage.None, CustomVertex.PositionNormalTextured.Format, Pool.SystemMemory);
			PopulateVertexBuffer(vertices);
			return vertices; 
		}
		protected VertexBuffer CreateBackground(Device device)
		{
			VertexBuffer vertices = new VertexBuffer(typeof(CustomVertex.PositionNormalTextured), 6, device, Usage.None, CustomVertex.PositionNormalTextured.Format, Pool.SystemMemory);
			PopulateBackground(vertices);
			return vertices;
		}
		protected void PopulateBackground(VertexBuffer vertices)
		{
			CustomVertex.PositionNormalTextured[] face = (CustomVertex.PositionNormalTextured[])vertices.Lock(0, LockFlags.None);
			int n = 0;
			float d = 1.0f;
			// cy keeps the quad at the control's aspect ratio. For example, 130/329 gives about
			// 0.395.
			float cy = (float)Height / (float)Width;
			face[n++] = new CustomVertex.PositionNormalTextured( -d, -cy, 0.0f, 0.0f, 0.0f, 1.0f, 1.0f,1.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( d, cy, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f,0.0f);
			face[n++] = new CustomVertex.PositionNormalTextured( d, -cy, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f,1.0f);
			
			face[n++] = new CustomVertex.PositionNormalTextured( -d, -cy, 0.0f, 0.0f, 0.0f, 1.0f, 1.0f,1.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( -d, cy, 0.0f, 0.0f, 0.0f, 1.0f, 1.0f,0.0f);
		    face[n++] = new CustomVertex.PositionNormalTextured( d, cy, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f,0.0f);
			vertices.Unlock();
		}
		protected void PopulateVertexBuffer(VertexBuffer vertices)
		{
			CustomVertex.PositionNormalTextured[] face = (CustomVertex.PositionNormalTextured[])vertices.Lock(0, LockFlags.None);
			int n = 0;
			// u runs from 1 at x = -1 to 0 at x = 1, so the texture maps mirrored along x.
			face[n++] = new CustomVertex.PositionNormalTextured( -1f, -1f, 0.0f, 0.0f, 0.0f, 1.0f, 1.0f,1.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( 1f, -1f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f,1.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( 1f, 1f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f,0.0f); 
			
			face[n++] = new CustomVertex.PositionNormalTextured( -1f, -1f, 0.0f, 0.0f, 0.0f, 1.0f, 1.0f,1.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( 1f, 1f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f,0.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( -1f, 1f, 0.0f, 0.0f, 0.0f, 1.0f, 1.0f,0.0f); 

			// The back pair reverses the winding and flips the normal, so the card shows its
			// picture from behind as well.
			face[n++] = new CustomVertex.PositionNormalTextured( 1f, 1f, 0.0f, 0.0f, 0.0f, -1f, 0.0f,0.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( -1f, -1f, 0.0f, 0.0f, 0.0f, -1f, 1.0f,1.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( -1f, 1f, 0.0f, 0.0f, 0.0f, -1f, 1.0f,0.0f); 
			
			face[n++] = new CustomVertex.PositionNormalTextured( 1f, 1f, 0.0f, 0.0f, 0.0f, -1f, 0.0f,0.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( 1f, -1f, 0.0f, 0.0f, 0.0f, -1f, 0.0f,1.0f); 
			face[n++] = new CustomVertex.PositionNormalTextured( -1f, -1f, 0.0f, 0.0f, 0.0f, -1f, 1.0f,1.0f);
			vertices.Unlock();
		}
		protected void Render()
		{
			device.Clear(ClearFlags.Target, System.Drawing.Color.White, 1.0f, 0);
			device.BeginScene();
			device.SetTexture(0, t);
			// A 1x1 view at near plane 1 is 1 unit wide at distance 2, which matches the ±1 square
			// seen from z = -2. The background therefore fills the viewport.
			device.Transform.Projection = Matrix.PerspectiveLH(1f,1f,1f,10f);
			device.Transform.View = Matrix.LookAtLH(new Vector3(0f,0f,-2f), new Vector3(0f,0f,0f), new Vector3(0f,-1f,0f));
			device.Transform.World =  Matrix.RotationX((float)Math.PI);
			device.SetStreamSource(0,background,0);
			// Only the two front triangles are drawn for the background.
			device.DrawPrimitives(PrimitiveType.TriangleList,0,2);
            if (oldphoto != null)
            {
                device.SetTexture(0, oldphoto);
                // SetupMatrices places the spinning card. The translate, rotate, translate-back
                // sequence then swings it about the vertical line at x = -3. The old photo turns
                // by -0.35·angle, which is about -2.2 rad at 2π.
                SetupMatrices();
                SetupLights();
                Matrix m = device.Transform.World;
                m.Multiply(Matrix.Translation(3, 0, 0));
                m.Multiply(Matrix.RotationY(-1.4f * angle / 4));
                m.Multiply(Matrix.Translation(-3, 0, 0));
                device.Transform.World = m;
                device.SetStreamSource(0, vertices, 0);
                // All four triangles are drawn, so both faces show while the card turns.
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, 4);
            }
            if (photo != null)
            {
                device.SetTexture(0, photo);
                SetupMatrices();
                SetupLights(); 
				Matrix m = device.Transform.World;
				m.Multiply(Matrix.Translation(3, 0, 0));
				// The new photo starts at π/2 and ends at π/2 - 2π/4 = 0, swinging into place.
				m.Multiply(Matrix.RotationY((float)Math.PI / 2.0f - angle / 4));
				m.Multiply(Matrix.Translation(-3, 0, 0));
				device.Transform.World = m;
				device.SetStreamSource(0, vertices, 0);
				device.DrawPrimitives(PrimitiveType.TriangleList, 0, 4);
            }
			device.EndScene();
			device.Present();
		}

		protected void SetupMatrices() 
		{
			// The card turns one full extra revolution about its own Y axis over the animation,
			// then moves to (-1.5, -0.2).
			Matrix m = Matrix.RotationY((float)(Math.PI + angle));
			m.Multiply(Matrix.Translation(-1.5f, -0.2f, 0));
			device.Transform.World =  m;
			device.Transform.View =  Matrix.LookAtLH(new Vector3(0f,0f,-4f), new Vector3(0f,0f,0f), new Vector3(0f,1f,0f));
			// The aspect ratio is Width/Height scaled by 4/3. For example, 329/130 × 4/3 gives
			// about 3.37.
			device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)Width/(float)Height*4.0f/3.0f, 1f, 10f);
		}
        protected void SetupLights()
        {
            device.Lights[0].Diffuse = Color.White;
            device.Lights[0].Type = LightType.Directional;
            device.Lights[0].Direction = new Vector3(-1, -1, 3);
            device.Lights[0].Position = new Vector3(0, 0, 10);
            device.Lights[0].Update();
            device.Lights[0].Enabled = true;
            // The grey ambient keeps faces turned away from the light visible.
            device.RenderState.Ambient = System.Drawing.Color.FromArgb(64, 64, 64);
        }
        #endregion


        #region Component Designer generated code
        
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The child form, the textures and the Direct3D objects are the row's own.
            if (disposing)
                foreach (IDisposable d in new IDisposable[] { f, t, oldphoto, photo, vertices, background, device, session })
                    if (d != null) d.Dispose();
            base.Dispose(disposing);
        }

		#region Code generated by the Component Designer
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ThrottleContact
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name = "ThrottleContact";
			this.Size = new System.Drawing.Size(329, 130);
			this.ResumeLayout(false);

		}

		#endregion
		#endregion

	}
}
