/*
 * Hosts the launcher's form. It loads a configuration XML and an optional vars XML from a setup
 * folder and builds a Config, a PluginsPool and a ThrottleWindow from them. Paint, mouse, key,
 * focus and close events are then forwarded to that ThrottleWindow. The form also implements
 * ThrottleWindowListener, so the ThrottleWindow calls back into it for size, skin, graphics,
 * handle, focus state and closing. A timer started on Load asks the ThrottleWindow to update its
 * items roughly once a second.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.TodayPlugin;

namespace ThrottleLibrary
{
	/// <summary>
	/// Descripción breve de Form1.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form,ThrottleWindowListener
	{
		private const int MARGIN = 20;

		protected System.Drawing.Bitmap backBuffer;
		protected System.Drawing.Image constantAlphaImage = null;

        private ThrottleLibrary.Componentes.ThrottleWindow tw;
        private Config config = null;
        private bool preview = false;
        public IntPtr pubhandle;
        private string configpath = "";
		#region Métodos de la interfaz
		public bool nopaintefect = true;
		private System.Windows.Forms.Timer timer;
		private PluginsPool pluginspool;
		private WindowProcWrapper wpw;

		/// <summary>
		/// Compares the OS foreground window with the handle cached in pubhandle, so this reports
		/// false until pubhandle has been set.
		/// </summary>
		public bool isFocused()
		{
			return ThrottleLibrary.Util.PlatformAPIs.GetForegroundWindow().Equals(this.pubhandle);
		}
		public IntPtr GetHandle()
		{
			return this.pubhandle;
		}
		public void throwResize()
		{
			// No need to do anything
		}
		/// <summary>
		/// A nonzero config.State reports the whole primary screen, and State 0 reports only the
		/// working area. If config is still null, the exception is caught and 1x1 is returned.
		/// </summary>
		public Point GetSize()
		{
			try
			{
				if(config.State != 0)
				{
					return new Point(Screen.PrimaryScreen.Bounds.Width,Screen.PrimaryScreen.Bounds.Height);
				}else
				{
					return new Point(Screen.PrimaryScreen.WorkingArea.Width,Screen.PrimaryScreen.WorkingArea.Height);
				}
				
			}catch(Exception)
			{
				return new Point(1,1); // für den emulator
			}
		}
		public Skin GetSkin()
		{
			return config.skin;
		}
		public GraphicsWrapper GetGraphics()
		{
			return new GraphicsWrapper(CreateGraphics());
		}
		#endregion
		/// <summary>
		/// Preview constructor for documents that are already loaded. The preview flag stops
		/// MainForm_Closed from exiting the application, and no WindowProcWrapper is created here.
		/// </summary>
		public MainForm(System.Xml.XmlDocument doc, System.Xml.XmlDocument vars)
		{
			this.preview = true;
			InitializeComponent();
			this.startup(doc,vars);
			this.pubhandle = this.Handle;
		}
		public MainForm(): base()
		{
		}
		/// <summary>
		/// conf is the setup folder. With conf "C:\T" and xmlname "config", this reads
		/// C:\T\config.xml and C:\T\vars.xml.
		/// </summary>
		public MainForm(string conf,string xmlname): base()
		{
			string pvar = conf+"\\vars.xml";
			this.configpath = conf;
			conf = conf+"\\" + xmlname+ ".xml";
			InitializeComponent();
			string path = Path.GetDirectoryName (System.Reflection.Assembly.GetExecutingAssembly().Location);

			// A missing configuration file throws out of the constructor, and Program reports that
			// failure.
			FileStream fs = new FileStream(conf,FileMode.Open);
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			using (StreamReader sr = new StreamReader(fs))
				doc.LoadXml(sr.ReadToEnd());
			XmlDocument vars = new XmlDocument();
			vars.XmlResolver = null;
			// vars.xml is optional: a failed load is only logged, and an empty vars document is
			// passed on.
			try
			{
				vars.Load(pvar);
			}
			catch(Exception e)
			{
				Debug.WriteLine(""+e,"Exception");
			}
			this.startup(doc,vars);
			this.pubhandle = this.Handle;
			// Created last because it needs the skin, pool and window that startup builds.
			this.wpw = new WindowProcWrapper(this,GetSkin(),this.pluginspool,this.tw);
		}
		
		
		/// <summary>
		/// Order matters here: the Config must exist before the PluginsPool and ThrottleWindow that
		/// receive it, and the handle must exist before the pool.
		/// </summary>
		public void startup(XmlDocument doc,XmlDocument vars)
		{
			this.pubhandle = this.Handle;
            this.loadConfig(doc.GetElementsByTagName("configuration")[0], vars);
			this.pluginspool = new PluginsPool(doc,this.pubhandle,this.config);
			this.tw = new ThrottleWindow(this,doc.DocumentElement,this.config,1,this.pluginspool);
            
            // A non-empty registry path replaces the skin's background image. The old image is
            // disposed only after the new bitmap loads, so a bad path keeps the old one.
            Object backgroundPath = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppBackground");
            if(!(backgroundPath==null || backgroundPath.ToString().Length <= 0))
            {
                Image im = this.GetSkin().backgroundImage;
                try
                {
                    this.GetSkin().backgroundImage = new Bitmap(backgroundPath.ToString());
                    im.Dispose();
                }
                catch (System.Exception exc)
                {
                    System.Diagnostics.Debug.WriteLine(""+exc,"Exception");
                }
            }
		}
		private void timer_Tick(object sender, System.EventArgs e)
		{ 
			if(this.tw!=null)this.tw.UpdateItems();
		}

		/// <summary>
		/// Left empty so the form is not erased before Form1_Paint draws it.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Draws through a new GraphicsWrapper from CreateGraphics rather than e.Graphics.
		/// </summary>
		private void Form1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			this.tw.Paint(GetGraphics());
			this.tw.GotFocus();
		}
		
		/// <summary>
		/// Returns without calling the base method, so the form's Resize event is not raised.
		/// </summary>
		protected override void OnResize(System.EventArgs e)
		{
			return;
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
            this.timer = new Timer();
            this.timer.Interval = 990;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.timer.Enabled = true;
		}

		public void FillBackground(GraphicsWrapper g,Rectangle rect)
		{
            // The brush is disposed after this single fill, so this method owns what background
            // returns.
            using (Brush bgb = GetSkin().background)
			g.g.FillRectangle(bgb,rect);
		}
        
		private void MainForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.tw.MouseMove(new Point(e.X,e.Y));
		}
		
		private void MainForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.tw.MouseDown(new Point(e.X,e.Y));
		}

		private void MainForm_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.tw.MouseUp(new Point(e.X,e.Y));
		}

		private void MainForm_Click(object sender, System.EventArgs e)
		{
		}

		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			// Moves the input panel to x 1000 before hiding it, which is right of any screen
			// narrower than 1000 pixels.
			IntPtr hWnd = PlatformAPIs.FindWindow("SipWndClass", null);
			if(hWnd != IntPtr.Zero)
				PlatformAPIs.MoveWindow(hWnd, 1000, 240, this.Width, 80, false);
			WindowHelper.SipShowIM(0);

		}

		/// <summary>
		/// Tears down the window and the timer. Only a non-preview form ends the application.
		/// </summary>
		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			this.tw.Close();
			this.timer.Dispose();
			this.Dispose();
            if (!this.preview) Application.Exit();
		}

		private void MainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.tw.KeyDown(e.KeyCode);
		}
		public void minimize()
		{
			// Minimizes only while this form is the foreground window.
			if(this.isFocused())PlatformAPIs.ShowWindow(this.GetHandle(), PlatformAPIs.SW_MINIMIZE);
		}
		#region ThrottleWindowListener Members

		/// <summary>
		/// Explicit listener members route to the Form's own Close, Hide and Invoke. Invoke runs
		/// the delegate on the form's UI thread.
		/// </summary>
		void ThrottleLibrary.Componentes.ThrottleWindowListener.Close()
		{
			this.Close();
		}

		void ThrottleLibrary.Componentes.ThrottleWindowListener.Hide()
		{
			this.Hide();
		}

		object ThrottleLibrary.Componentes.ThrottleWindowListener.Invoke(Delegate a)
		{
			return this.Invoke(a);
		}

		#endregion

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs before Closed, so the ThrottleWindow is told about closing before Close is
			// called on it.
			this.tw.Closing();
		}

		private void MainForm_LostFocus(object sender, System.EventArgs e)
		{
			
			IntPtr hWnd = PlatformAPIs.FindWindow("SipWndClass", null);
			if(hWnd!=IntPtr.Zero)
				PlatformAPIs.MoveWindow(hWnd, 0, (Screen.PrimaryScreen.Bounds.Height-Screen.PrimaryScreen.WorkingArea.Top)-80 , this.Width, 80, true);
			WindowHelper.SipShowIM(0);
			this.tw.LostFocus();
		}

		private void MainForm_GotFocus(object sender, System.EventArgs e)
		{
			
			IntPtr hWnd = PlatformAPIs.FindWindow("SipWndClass", null);
			if(hWnd!=IntPtr.Zero)
				PlatformAPIs.MoveWindow(hWnd, 1000, 240, this.Width, 80, false);
			WindowHelper.SipShowIM(0);
		}

		private void MainForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.tw.KeyUp();
		}

		private void MainForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
		}

		/// <summary>
		/// State 0 sets Normal and 1 sets Maximized. Any other value leaves WindowState unchanged,
		/// although GetSize still treats it as full screen.
		/// </summary>
		private void loadConfig(XmlNode xn,XmlDocument vars)
		{
			this.config = new Config(xn,vars,this.configpath);
			switch(this.config.State)
			{
				case 0:
					this.WindowState = FormWindowState.Normal;
					break;
				case 1:
					this.WindowState = FormWindowState.Maximized;
					break;
			}
		}
        
        #region minimalment modificat plantilla Windows Forms

        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Código generado por el Diseñador de Windows Forms
		/// <summary>
		/// Método necesario para admitir el Diseñador. No se puede modificar
		/// el contenido del método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.ClientSize = new System.Drawing.Size(638, 455);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.Text = "Throttle Launcher";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseUp);
			this.Click += new System.EventHandler(this.MainForm_Click);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MainForm_KeyPress);
			this.LostFocus += new System.EventHandler(this.MainForm_LostFocus);
			this.GotFocus += new System.EventHandler(this.MainForm_GotFocus);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
        #endregion

    }
}
