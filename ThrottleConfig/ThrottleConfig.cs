/*
 * Runs the launcher's configuration form. The constructor shows a splash popup and starts a worker
 * thread for the background image. It builds the controls and wraps the tab control in a
 * TLTabControl. Load fills the two setup trees with resetSetups, then reads the registry into the
 * controls, selects the stored setups and closes the popup. The Apps tab loads the AppDB singleton
 * only when it is first opened and rebuilds its tree on every Changed event. save() writes every
 * setting back. Handlers share htImages (icon cache), cfginifBottom (height adjustment state) and
 * checking (reentrancy guard).
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;

using ThrottleLibrary;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.AppDB;
using ThrottleConfig.Properties;
using Controls;

using System.Reflection;
using System.Collections.Generic;

namespace ThrottleConfig
{
	/// <summary>
	/// The form behind every handler below; it also implements Editar_Nueva_Listener, and the edit
	/// and new dialogs it opens are owned by this form.
	/// </summary>
	public class ThrottleConfig : FormBase, Editar_Nueva_Listener
	{
		
		/// <summary>
		/// Shown by the constructor and kept until the end of ThrottleConfig_Load, which closes it
		/// and sets it to null.
		/// </summary>
		private Popup popup;

        /// <summary>
        /// True while the gap between screen bounds and working area is counted in ValHeight, so
        /// dciHide_CheckStateChanged adds or removes that gap at most once;
        /// TodaySetup_SelectedIndexChanged sets it straight from a setup's config.
        /// </summary>
        private bool cfginifBottom=false;

		private bool updateingflag;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage TodayPlugin;
		private System.Windows.Forms.TabPage Standalone;
		private System.Windows.Forms.TabPage About;
		private System.Windows.Forms.LinkLabel Link;
		private System.Windows.Forms.Label TxtLnc2;
		private System.Windows.Forms.Label TxtLnc;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button ConfigMain;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.TextBox bckgrOverride;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.PictureBox todaypreview;
		private System.Windows.Forms.PictureBox mainpreview;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.TrackBar ValHeight;
		private System.Windows.Forms.TabPage AppCats;
		private System.Windows.Forms.TreeView Categories;
		private System.Windows.Forms.ImageList CategorieIcons;
		private System.Windows.Forms.ContextMenu AppMenu;
		private System.Windows.Forms.MenuItem DeleteApp;
		private System.Windows.Forms.Button ResetToday;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.CheckBox OutsideScroll;
		private System.Windows.Forms.MenuItem EditMI;
		private System.Windows.Forms.MenuItem New;
		private System.Windows.Forms.TextBox TxtHeight_Val;
		private System.Windows.Forms.CheckBox dciHide;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox Tray;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TextBox textBox1;
		private Controls.TLCatComboBox TodaySetup;
		private Controls.TLCatComboBox MainSetup;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Panel TodayConfigPanel;
		private Controls.TLNoBackTB tlNoBackTB1;
		private Controls.TLPanelTransHost tlPanelTransHost1;
		private Controls.TLNoBackTB IDDispositivo;
		private System.Windows.Forms.Panel panel4;
		private Controls.TLNoBackTB linfo;
		private System.Windows.Forms.Panel AdvancedPanel;
		private System.Windows.Forms.Button Advanced;

		/// <summary>
		/// Runs on the thread started in the constructor, so the resource image is fetched while
		/// InitializeComponent builds the controls on the UI thread.
		/// </summary>
		public void LoadBackground() 
		{
            background = Resources.myport5456;
		}

		/// <summary>
		/// Maps an icon file path, or an executable path when the app has no icon, to its index in
		/// CategorieIcons. It is never cleared, so rebuilding the tree reuses images already added.
		/// </summary>
		Hashtable htImages = new Hashtable();

		/// <summary>
		/// Each setup folder path found by resetSetups is appended here.
		/// </summary>
		List<string> Paths = new List<string>();

		public ThrottleConfig()
		{
            // Dump debug messages to a file.
            string directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The log file sits next to the executing assembly, and every Debug.WriteLine in this
            // form is written to it.
            ThrottleLibrary.Util.TextWriterTraceListener DumpListener = new ThrottleLibrary.Util.TextWriterTraceListener(directory + "\\throttleconfig.txt");
            System.Diagnostics.Debug.Listeners.Add(DumpListener);

            popup=new Popup();

			// The popup is shown before the slow setup below; DoEvents lets it paint because the
			// form's message loop is not running yet.
			popup.Show();

			Application.DoEvents();
			popup.BringToFront();

			System.Threading.Thread t=new System.Threading.Thread(new System.Threading.ThreadStart(this.LoadBackground));

			t.Start();


			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The designer-built tab control is taken off the form and re-hosted inside a
			// TLTabControl that fills the form; Dock is cleared because the wrapper now owns the
			// layout.
			this.Controls.Remove(this.tabControl1);
			this.tabControl1.Dock=DockStyle.None;
			TLTabControl tlt=new TLTabControl();
			tlt.Dock=DockStyle.Fill;
			tlt.Tabs=this.tabControl1;
			tlt.Controls.Add(this.tabControl1);
			this.Controls.Add(tlt);
			this.tlPanelTransHost1.BackgroundImage=Resources.myport5456;
			// Attached here so the About and Apps pages are filled only when they are shown.
			tabControl1.SelectedIndexChanged += new EventHandler(tabControl1_SelectedIndexChanged);
		}

		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 3 is the About page, the fourth page added in InitializeComponent; its licence
			// text and device ID are refreshed on every visit.
			if (tabControl1.SelectedIndex==3)
			{
				if (OSL.Y) {
					linfo.ForeColor=Color.Red;
					linfo.Texto="Licensed not valid or expired.\nPlease go to: www.launcher-licensing.example\nto get a completly free license";
				} else {
					linfo.ForeColor=Color.DarkGreen;
					linfo.Texto="Licensed by: "+OSL.g+(OSL.type>1 ? "\nValid until: "+OSL.dt.ToString("dd MMM yyyy"):"")+"\nSN:"+OSL.s;
				}
					
				
				IDDispositivo.Text=DeviceID.GetDeviceID();
					
			}
			// Index 2 is the Apps page. AppDB is loaded and the tree rebuilt each time it is
			// selected, and the Changed handler is attached on each of those visits.
			if (tabControl1.SelectedIndex==2)
			{
				AppDB.GetInstance().load();
				LoadCategories();
				AppDB.GetInstance().Changed+=new AppDB.AppDBChangedEventHandler(ThrottleConfig_Changed);
			}
		}

		/// <summary>
		/// Called when AppDB raises Changed; reloads the database and rebuilds the Categories tree
		/// from it.
		/// </summary>
		private void ThrottleConfig_Changed()
		{
			AppDB.GetInstance().load();
			LoadCategories();
		}

		private void Link_Click_1(object sender, EventArgs e)
		{	
		}

		private void menuItem2_Click(object sender, EventArgs e)
		{
			Application.Exit();
		}

		private void AppDB_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Depth-first search for a leaf node whose Tag equals tagvalue. Nodes that have children
		/// are never compared themselves; their subtree is searched with a null default instead.
		/// Returns def when nothing matches. For example, with a tree ThrottleLauncher &gt; Foo,
		/// where Foo's Tag is its folder path, passing that path returns Foo, and any other path
		/// returns def.
		/// </summary>
		private TreeNode SelectNode(TreeNodeCollection tw, String tagvalue, TreeNode def)
		{
			TreeNode ret=def;
			foreach (TreeNode tn in tw )
			{
				if (tn.Nodes.Count>0)
				{
					TreeNode found=SelectNode(tn.Nodes,tagvalue,null);
					if (found!=null)
					{
						ret=found;
						break;
					}
				}
				else
				{
					// A string is compared with the object Tag, so only string Tags equal to the
					// path match; Tags that are null never match.
					if (tagvalue.Equals(tn.Tag))
					{
						return tn;
					}
				}
			}
			return ret;
		}

		private void ThrottleConfig_Load(object sender, EventArgs evt)
		{
			this.tabControl1.Top=26;
			pictureBox1.Image = Resources.NewLogo128;
			
			MainSetup.Tree.SelectedNode=null;
			TodaySetup.Tree.SelectedNode=null;

			TodaySetup.Tree.ImageList=this.CategorieIcons;
			MainSetup.Tree.ImageList=this.CategorieIcons;


			try
			{
				// The limit is screen height plus 2, the same margin button4_Click adds to the
				// desktop height.
				this.ValHeight.Maximum=Screen.PrimaryScreen.Bounds.Height+2;

				// Must run before the stored setups are selected below, because SelectNode
				// searches the trees it builds.
				resetSetups();

				// Screen resolution
				Size s=new Size();

				// Icons are doubled on screens at least 480 pixels wide. For example, width 480
				// gives 480/240 = 2.0, so ss stays 2 and 32x32 becomes 64x64; width 240 gives 1.0,
				// so ss is 1. This must happen before GetImage, which scales icons to ImageSize.
				int ss=2;
				if (((float)Screen.PrimaryScreen.Bounds.Width/240.0)<2) {
					ss=1;
				}

				s.Width=CategorieIcons.ImageSize.Width*ss;
				s.Height=CategorieIcons.ImageSize.Height*ss;
				CategorieIcons.ImageSize=s;
				// Backgroud
				Object valueo=RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppBackground");
				if (valueo!=null)
				{
					this.bckgrOverride.Text=valueo.ToString();
				}

				// Bottom config
				valueo=RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\HideBottom");
				bool dci=false;
				if (valueo!=null)
				{
					// A stored value that is not a boolean is logged, and the checkbox keeps its
					// designer state.
					try
					{
						dci=Boolean.Parse(valueo.ToString());
						dciHide.Checked=dci;
					} 
					catch (Exception e)
					{
						System.Diagnostics.Debug.WriteLine(""+e, "Exception");
						}
				}
				// Value 5 checks OutsideScroll, matching save(), which writes 5 when checked and 4
				// otherwise.
				OutsideScroll.Checked=RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\type").ToString().Equals("5");
				string h=RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\TodayHeight").ToString();
				// An empty value falls back to 100. Int32.Parse throws on non-numeric text, which
				// goes to the outer catch and skips the remaining steps. Setting Value also
				// updates TxtHeight_Val through ValHeight_ValueChanged.
				if ( h!="")
				{
					ValHeight.Value=Int32.Parse(h);
				}
				else
				{
					ValHeight.Value=100;
				}


				Object valueOo=RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\TodayPluginSetup");
				if (!"".Equals(valueOo))
				{
					try 
					{
						// The stored path is normalised with FileInfo.FullName to match the
						// DirectoryInfo full names resetSetups put in the Tags. With no match, the
						// first top-level node is selected; it has no Tag, so
						// getTodaySelectedFullPath then returns an empty string.
						TodaySetup.Tree.SelectedNode=SelectNode(TodaySetup.Tree.Nodes,new FileInfo(valueOo.ToString()).FullName,TodaySetup.Tree.Nodes[0]);
					} 
					catch (Exception e)
					{
						if (TodaySetup.Tree.Nodes.Count>0)
						{
							TodaySetup.Tree.SelectedNode=TodaySetup.Tree.Nodes[0];
						}
						System.Diagnostics.Debug.WriteLine(""+e, "Exception");
					}
				}
				else
				{
					if (TodaySetup.Tree.Nodes.Count>0)
					{
						TodaySetup.Tree.SelectedNode=TodaySetup.Tree.Nodes[0];
					}
				}
				

				// Main App SEtup
				valueOo=RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppSetup");
				if (!"".Equals(valueOo))
				{
					try 
					{
						// Same lookup and fallback as the Today setup, against the tree cloned for
						// the standalone app.
						MainSetup.Tree.SelectedNode=SelectNode(MainSetup.Tree.Nodes,new FileInfo(valueOo.ToString()).FullName,MainSetup.Tree.Nodes[0]);
					} 
					catch (Exception e)
					{
						if (MainSetup.Tree.Nodes.Count>0)
						{
							MainSetup.Tree.SelectedNode=MainSetup.Tree.Nodes[0];
						}
						System.Diagnostics.Debug.WriteLine(""+e, "Exception");
					}
				}
				else
				{
					if (MainSetup.Tree.Nodes.Count>0)
					{
						MainSetup.Tree.SelectedNode=MainSetup.Tree.Nodes[0];
					}
				}


				// The popup closes only after every setting above has been loaded into the
				// controls.
				if (popup!=null) 
				{
					popup.Close();
					popup=null;
				}

			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(""+ex, "Exception");
				}
			
		}

       
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


        


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ThrottleConfig));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.TodayPlugin = new System.Windows.Forms.TabPage();
			this.TodayConfigPanel = new System.Windows.Forms.Panel();
			this.TodaySetup = new Controls.TLCatComboBox();
			this.TxtHeight_Val = new System.Windows.Forms.TextBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.button4 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.todaypreview = new System.Windows.Forms.PictureBox();
			this.ResetToday = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.OutsideScroll = new System.Windows.Forms.CheckBox();
			this.Tray = new System.Windows.Forms.CheckBox();
			this.ValHeight = new System.Windows.Forms.TrackBar();
			this.dciHide = new System.Windows.Forms.CheckBox();
			this.label26 = new System.Windows.Forms.Label();
			this.Standalone = new System.Windows.Forms.TabPage();
			this.MainSetup = new Controls.TLCatComboBox();
			this.panel3 = new System.Windows.Forms.Panel();
			this.label6 = new System.Windows.Forms.Label();
			this.mainpreview = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.bckgrOverride = new System.Windows.Forms.TextBox();
			this.ConfigMain = new System.Windows.Forms.Button();
			this.AppCats = new System.Windows.Forms.TabPage();
			this.Categories = new System.Windows.Forms.TreeView();
			this.AppMenu = new System.Windows.Forms.ContextMenu();
			this.DeleteApp = new System.Windows.Forms.MenuItem();
			this.EditMI = new System.Windows.Forms.MenuItem();
			this.New = new System.Windows.Forms.MenuItem();
			this.CategorieIcons = new System.Windows.Forms.ImageList();
			this.About = new System.Windows.Forms.TabPage();
			this.tlPanelTransHost1 = new Controls.TLPanelTransHost();
			this.tlNoBackTB1 = new Controls.TLNoBackTB();
			this.linfo = new Controls.TLNoBackTB();
			this.IDDispositivo = new Controls.TLNoBackTB();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.TxtLnc = new System.Windows.Forms.Label();
			this.panel4 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.Link = new System.Windows.Forms.LinkLabel();
			this.TxtLnc2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.Advanced = new System.Windows.Forms.Button();
			this.AdvancedPanel = new System.Windows.Forms.Panel();
			this.tabControl1.SuspendLayout();
			this.TodayPlugin.SuspendLayout();
			this.TodayConfigPanel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.Standalone.SuspendLayout();
			this.panel3.SuspendLayout();
			this.AppCats.SuspendLayout();
			this.About.SuspendLayout();
			this.tlPanelTransHost1.SuspendLayout();
			this.panel4.SuspendLayout();
			this.AdvancedPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Save";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Exit";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.TodayPlugin);
			this.tabControl1.Controls.Add(this.Standalone);
			this.tabControl1.Controls.Add(this.AppCats);
			this.tabControl1.Controls.Add(this.About);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(240, 268);
			this.tabControl1.TabIndex = 0;
			// 
			// TodayPlugin
			// 
			this.TodayPlugin.Controls.Add(this.TodayConfigPanel);
			this.TodayPlugin.Location = new System.Drawing.Point(0, 0);
			this.TodayPlugin.Name = "TodayPlugin";
			this.TodayPlugin.Size = new System.Drawing.Size(240, 240);
			this.TodayPlugin.Text = "Today";
			this.TodayPlugin.Click += new System.EventHandler(this.TodayPlugin_Click);
			// 
			// TodayConfigPanel
			// 
			this.TodayConfigPanel.Controls.Add(this.TodaySetup);
			this.TodayConfigPanel.Controls.Add(this.Advanced);
			this.TodayConfigPanel.Controls.Add(this.panel2);
			this.TodayConfigPanel.Controls.Add(this.button1);
			this.TodayConfigPanel.Controls.Add(this.panel1);
			this.TodayConfigPanel.Controls.Add(this.ResetToday);
			this.TodayConfigPanel.Controls.Add(this.AdvancedPanel);
			this.TodayConfigPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TodayConfigPanel.Location = new System.Drawing.Point(0, 0);
			this.TodayConfigPanel.Name = "TodayConfigPanel";
			this.TodayConfigPanel.Size = new System.Drawing.Size(240, 240);
			// 
			// TodaySetup
			// 
			this.TodaySetup.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
			this.TodaySetup.BackColor = System.Drawing.SystemColors.ControlLight;
			this.TodaySetup.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.TodaySetup.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.TodaySetup.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.TodaySetup.Location = new System.Drawing.Point(3, 3);
			this.TodaySetup.Name = "TodaySetup";
			this.TodaySetup.Size = new System.Drawing.Size(181, 22);
			this.TodaySetup.TabIndex = 59;
			this.TodaySetup.Changed += new System.Windows.Forms.ItemChangedEventHandler(this.TodaySetup_SelectedIndexChanged);
			// 
			// TxtHeight_Val
			// 
			this.TxtHeight_Val.Location = new System.Drawing.Point(52, 1);
			this.TxtHeight_Val.Name = "TxtHeight_Val";
			this.TxtHeight_Val.Size = new System.Drawing.Size(46, 21);
			this.TxtHeight_Val.TabIndex = 52;
			this.TxtHeight_Val.Text = "textBox2";
			this.TxtHeight_Val.TextChanged += new System.EventHandler(this.TxtHeight_Val_TextChanged);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.panel2.Location = new System.Drawing.Point(7, 31);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(240, 1);
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(4, 43);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(97, 22);
			this.button4.TabIndex = 47;
			this.button4.Text = "full";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(190, 3);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(47, 22);
			this.button1.TabIndex = 3;
			this.button1.Text = "Config";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.todaypreview);
			this.panel1.Location = new System.Drawing.Point(108, 59);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(129, 178);
			// 
			// label5
			// 
			this.label5.Dock = System.Windows.Forms.DockStyle.Top;
			this.label5.Location = new System.Drawing.Point(0, 0);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(129, 15);
			this.label5.Text = "Preview";
			// 
			// todaypreview
			// 
			this.todaypreview.BackColor = System.Drawing.Color.Black;
			this.todaypreview.Location = new System.Drawing.Point(5, 15);
			this.todaypreview.Name = "todaypreview";
			this.todaypreview.Size = new System.Drawing.Size(120, 160);
			// 
			// ResetToday
			// 
			this.ResetToday.Location = new System.Drawing.Point(3, 59);
			this.ResetToday.Name = "ResetToday";
			this.ResetToday.Size = new System.Drawing.Size(97, 22);
			this.ResetToday.TabIndex = 46;
			this.ResetToday.Text = "Reload Plugin";
			this.ResetToday.Click += new System.EventHandler(this.ResetToday_Click);
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(27, 68);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(76, 32);
			this.label4.Text = "Outside today\r\nscrolling panel";
			// 
			// OutsideScroll
			// 
			this.OutsideScroll.BackColor = System.Drawing.Color.Transparent;
			this.OutsideScroll.Location = new System.Drawing.Point(4, 60);
			this.OutsideScroll.Name = "OutsideScroll";
			this.OutsideScroll.Size = new System.Drawing.Size(26, 40);
			this.OutsideScroll.TabIndex = 48;
			// 
			// Tray
			// 
			this.Tray.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Tray.Location = new System.Drawing.Point(4, 124);
			this.Tray.Name = "Tray";
			this.Tray.Size = new System.Drawing.Size(98, 33);
			this.Tray.TabIndex = 57;
			this.Tray.Text = "hide traybar";
			// 
			// ValHeight
			// 
			this.ValHeight.AutoSize = false;
			this.ValHeight.LargeChange = 1;
			this.ValHeight.Location = new System.Drawing.Point(3, 20);
			this.ValHeight.Maximum = 640;
			this.ValHeight.Minimum = 1;
			this.ValHeight.Name = "ValHeight";
			this.ValHeight.Size = new System.Drawing.Size(95, 20);
			this.ValHeight.TabIndex = 45;
			this.ValHeight.Value = 3;
			this.ValHeight.ValueChanged += new System.EventHandler(this.ValHeight_ValueChanged);
			// 
			// dciHide
			// 
			this.dciHide.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.dciHide.Location = new System.Drawing.Point(4, 94);
			this.dciHide.Name = "dciHide";
			this.dciHide.Size = new System.Drawing.Size(111, 35);
			this.dciHide.TabIndex = 55;
			this.dciHide.Text = "hide bottom";
			this.dciHide.CheckedChanged += new System.EventHandler(this.dciHide_CheckStateChanged);
			// 
			// label26
			// 
			this.label26.Location = new System.Drawing.Point(4, 2);
			this.label26.Name = "label26";
			this.label26.Size = new System.Drawing.Size(84, 20);
			this.label26.Text = "Height";
			// 
			// Standalone
			// 
			this.Standalone.Controls.Add(this.MainSetup);
			this.Standalone.Controls.Add(this.panel3);
			this.Standalone.Controls.Add(this.label3);
			this.Standalone.Controls.Add(this.button2);
			this.Standalone.Controls.Add(this.bckgrOverride);
			this.Standalone.Controls.Add(this.ConfigMain);
			this.Standalone.Location = new System.Drawing.Point(0, 0);
			this.Standalone.Name = "Standalone";
			this.Standalone.Size = new System.Drawing.Size(232, 237);
			this.Standalone.Text = "Standalone";
			// 
			// MainSetup
			// 
			this.MainSetup.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
			this.MainSetup.BackColor = System.Drawing.SystemColors.ControlLight;
			this.MainSetup.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.MainSetup.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.MainSetup.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.MainSetup.Location = new System.Drawing.Point(3, 3);
			this.MainSetup.Name = "MainSetup";
			this.MainSetup.Size = new System.Drawing.Size(181, 22);
			this.MainSetup.TabIndex = 60;
			this.MainSetup.Changed += new System.Windows.Forms.ItemChangedEventHandler(this.MainSetup_SelectedIndexChanged);
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.panel3.Controls.Add(this.label6);
			this.panel3.Controls.Add(this.mainpreview);
			this.panel3.Location = new System.Drawing.Point(108, 58);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(129, 178);
			// 
			// label6
			// 
			this.label6.Dock = System.Windows.Forms.DockStyle.Top;
			this.label6.Location = new System.Drawing.Point(0, 0);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(129, 15);
			this.label6.Text = "Preview";
			// 
			// mainpreview
			// 
			this.mainpreview.BackColor = System.Drawing.Color.Black;
			this.mainpreview.Location = new System.Drawing.Point(5, 15);
			this.mainpreview.Name = "mainpreview";
			this.mainpreview.Size = new System.Drawing.Size(120, 160);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(3, 32);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(73, 20);
			this.label3.Text = "Background";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(205, 31);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(32, 21);
			this.button2.TabIndex = 4;
			this.button2.Text = "...";
			this.button2.Click += new System.EventHandler(this.button2_Click_1);
			// 
			// bckgrOverride
			// 
			this.bckgrOverride.Location = new System.Drawing.Point(81, 31);
			this.bckgrOverride.Name = "bckgrOverride";
			this.bckgrOverride.Size = new System.Drawing.Size(126, 21);
			this.bckgrOverride.TabIndex = 3;
			// 
			// ConfigMain
			// 
			this.ConfigMain.Location = new System.Drawing.Point(190, 3);
			this.ConfigMain.Name = "ConfigMain";
			this.ConfigMain.Size = new System.Drawing.Size(47, 22);
			this.ConfigMain.TabIndex = 2;
			this.ConfigMain.Text = "Config";
			this.ConfigMain.Click += new System.EventHandler(this.ConfigMain_Click);
			// 
			// AppCats
			// 
			this.AppCats.Controls.Add(this.Categories);
			this.AppCats.Location = new System.Drawing.Point(0, 0);
			this.AppCats.Name = "AppCats";
			this.AppCats.Size = new System.Drawing.Size(232, 237);
			this.AppCats.Text = "Apps";
			this.AppCats.Click += new System.EventHandler(this.AppCats_Click);
			// 
			// Categories
			// 
			this.Categories.CheckBoxes = true;
			this.Categories.ContextMenu = this.AppMenu;
			this.Categories.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Categories.ImageIndex = 0;
			this.Categories.ImageList = this.CategorieIcons;
			this.Categories.Indent = 35;
			this.Categories.Location = new System.Drawing.Point(0, 0);
			this.Categories.Name = "Categories";
			this.Categories.SelectedImageIndex = 0;
			this.Categories.Size = new System.Drawing.Size(232, 237);
			this.Categories.TabIndex = 0;
			this.Categories.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.Categories_AfterCheck);
			this.Categories.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Categories_AfterSelect);
			// 
			// AppMenu
			// 
			this.AppMenu.MenuItems.Add(this.DeleteApp);
			this.AppMenu.MenuItems.Add(this.EditMI);
			this.AppMenu.MenuItems.Add(this.New);
			this.AppMenu.Popup += new System.EventHandler(this.AppMenu_Popup);
			// 
			// DeleteApp
			// 
			this.DeleteApp.Text = "Delete";
			this.DeleteApp.Click += new System.EventHandler(this.DeleteApp_Click);
			// 
			// EditMI
			// 
			this.EditMI.Text = "Edit";
			this.EditMI.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// New
			// 
			this.New.Text = "New";
			this.New.Click += new System.EventHandler(this.New_Click_1);
			// 
			// CategorieIcons
			// 
			this.CategorieIcons.ImageSize = new System.Drawing.Size(32, 32);
			this.CategorieIcons.Images.Clear();
			this.CategorieIcons.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.CategorieIcons.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			// 
			// About
			// 
			this.About.Controls.Add(this.tlPanelTransHost1);
			this.About.Location = new System.Drawing.Point(0, 0);
			this.About.Name = "About";
			this.About.Size = new System.Drawing.Size(240, 240);
			this.About.Text = "About";
			// 
			// tlPanelTransHost1
			// 
			this.tlPanelTransHost1.BackgroundImage = null;
			this.tlPanelTransHost1.Controls.Add(this.tlNoBackTB1);
			this.tlPanelTransHost1.Controls.Add(this.linfo);
			this.tlPanelTransHost1.Controls.Add(this.IDDispositivo);
			this.tlPanelTransHost1.Controls.Add(this.pictureBox1);
			this.tlPanelTransHost1.Controls.Add(this.textBox1);
			this.tlPanelTransHost1.Controls.Add(this.TxtLnc);
			this.tlPanelTransHost1.Controls.Add(this.panel4);
			this.tlPanelTransHost1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlPanelTransHost1.Location = new System.Drawing.Point(0, 0);
			this.tlPanelTransHost1.Name = "tlPanelTransHost1";
			this.tlPanelTransHost1.Size = new System.Drawing.Size(240, 240);
			// 
			// tlNoBackTB1
			// 
			this.tlNoBackTB1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.tlNoBackTB1.Location = new System.Drawing.Point(0, 170);
			this.tlNoBackTB1.Name = "tlNoBackTB1";
			this.tlNoBackTB1.Size = new System.Drawing.Size(240, 52);
			this.tlNoBackTB1.TabIndex = 30;
			this.tlNoBackTB1.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.tlNoBackTB1.Texto = "This app is a UI creation framework licensed for personal use or to be included on allowed comercial products.\nClick on the deviceid to copy it to the clipboard.";
			
			// 
			// linfo
			// 
			this.linfo.Location = new System.Drawing.Point(0, 128);
			this.linfo.Name = "linfo";
			this.linfo.Size = new System.Drawing.Size(237, 49);
			this.linfo.TabIndex = 41;
			this.linfo.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.linfo.Texto = "";
			// 
			// IDDispositivo
			// 
			this.IDDispositivo.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.IDDispositivo.ForeColor = System.Drawing.Color.Blue;
			this.IDDispositivo.Location = new System.Drawing.Point(0, 222);
			this.IDDispositivo.Name = "IDDispositivo";
			this.IDDispositivo.Size = new System.Drawing.Size(240, 18);
			this.IDDispositivo.TabIndex = 36;
			this.IDDispositivo.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.IDDispositivo.Texto = "";
			this.IDDispositivo.Click += new System.EventHandler(this.IDDispositivo_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(7, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(77, 128);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.Color.White;
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Location = new System.Drawing.Point(192, 128);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox1.Size = new System.Drawing.Size(240, 104);
			this.textBox1.TabIndex = 24;
			this.textBox1.Text = resources.GetString("textBox1.Text");
			this.textBox1.Visible = false;
			// 
			// TxtLnc
			// 
			this.TxtLnc.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
			this.TxtLnc.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.TxtLnc.Location = new System.Drawing.Point(206, 121);
			this.TxtLnc.Name = "TxtLnc";
			this.TxtLnc.Size = new System.Drawing.Size(239, 98);
			this.TxtLnc.Text = resources.GetString("TxtLnc.Text");
			this.TxtLnc.Visible = false;
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.label2);
			this.panel4.Controls.Add(this.Link);
			this.panel4.Controls.Add(this.TxtLnc2);
			this.panel4.Controls.Add(this.label1);
			this.panel4.Location = new System.Drawing.Point(0, 0);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(240, 128);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.label2.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(90, 58);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(59, 12);
			this.label2.Text = "Beta 0.9.6 © ";
			// 
			// Link
			// 
			this.Link.Location = new System.Drawing.Point(131, 0);
			this.Link.Name = "Link";
			this.Link.Size = new System.Drawing.Size(109, 20);
			this.Link.TabIndex = 12;
			this.Link.Text = "Check for Updates";
			// 
			// TxtLnc2
			// 
			this.TxtLnc2.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.TxtLnc2.Location = new System.Drawing.Point(141, 74);
			this.TxtLnc2.Name = "TxtLnc2";
			this.TxtLnc2.Size = new System.Drawing.Size(130, 25);
			this.TxtLnc2.Text = "by Jordan Vale";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular);
			this.label1.ForeColor = System.Drawing.Color.Navy;
			this.label1.Location = new System.Drawing.Point(90, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(150, 42);
			this.label1.Text = "Throttle Launcher";
			// 
			// Advanced
			// 
			this.Advanced.Location = new System.Drawing.Point(3, 87);
			this.Advanced.Name = "Advanced";
			this.Advanced.Size = new System.Drawing.Size(97, 22);
			this.Advanced.TabIndex = 64;
			this.Advanced.Text = "Advanced";
			this.Advanced.Click += new System.EventHandler(this.Advanced_Click);
			// 
			// AdvancedPanel
			// 
			this.AdvancedPanel.Controls.Add(this.TxtHeight_Val);
			this.AdvancedPanel.Controls.Add(this.ValHeight);
			this.AdvancedPanel.Controls.Add(this.label26);
			this.AdvancedPanel.Controls.Add(this.dciHide);
			this.AdvancedPanel.Controls.Add(this.Tray);
			this.AdvancedPanel.Controls.Add(this.button4);
			this.AdvancedPanel.Controls.Add(this.label4);
			this.AdvancedPanel.Controls.Add(this.OutsideScroll);
			this.AdvancedPanel.Location = new System.Drawing.Point(0, 86);
			this.AdvancedPanel.Name = "AdvancedPanel";
			this.AdvancedPanel.Size = new System.Drawing.Size(107, 152);
			this.AdvancedPanel.Visible = false;
			// 
			// ThrottleConfig
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.tabControl1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "ThrottleConfig";
			this.Text = "ThrottleConfig";
			this.Load += new System.EventHandler(this.ThrottleConfig_Load);
			this.Activated += new System.EventHandler(this.TodaySetup_GotFocus);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ThrottleConfig_KeyDown);
			this.tabControl1.ResumeLayout(false);
			this.TodayPlugin.ResumeLayout(false);
			this.TodayConfigPanel.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.Standalone.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.AppCats.ResumeLayout(false);
			this.About.ResumeLayout(false);
			this.tlPanelTransHost1.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.AdvancedPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void TodayPlugin_Click(object sender, EventArgs e)
		{
		
		}

		// Load Categories and put them in the TreeView
		public void LoadCategories() 
		{
			// Builds a tree of category > subcategory > app from AppDB. A key such as "Tools/Net"
			// puts a subcategory "Net" under a top-level "Tools"; a key without a slash, or with
			// one at index 0, becomes a top-level node.
			TreeNode cat = null;
			Categories.Nodes.Clear();

			TreeNode subcat=null;
			int slashIndex=0;
			int subcatindex=0;

			TreeNode app;

			ArrayList keys=new ArrayList(AppDB.GetInstance().categories.Keys);
			// Sorting makes keys sharing a prefix adjacent. The code depends on that, because a
			// parent node is reused only when the previous one has the same text. For example,
			// "Tools", "Tools/Net", "Tools/Zip" give one Tools node holding Tools' apps plus Net
			// and Zip.
			keys.Sort();

			foreach (String key in keys) 
			{
				try
				{
					slashIndex=key.IndexOf("/");
					if (slashIndex>0)
					{
						if (cat==null || !cat.Text.Equals(key.Substring(0,slashIndex)))
						{
							cat=Categories.Nodes.Add(key.Substring(0,slashIndex));
							cat.Tag=key.Substring(0,slashIndex);
						}
						subcatindex=0;
						// Counts the leading non-app children, so the new subcategory goes before
						// the first app node and subcategories stay above the apps of the same
						// parent.
						foreach (TreeNode ntn in cat.Nodes)
						{
							if (ntn.Tag is App)
							{
								break;
							}
							subcatindex++;
						}
						subcat=new TreeNode(key.Substring(slashIndex+1));
						cat.Nodes.Insert(subcatindex,subcat);
						// The Tag holds only the part after the slash, so New_Click_1 passes
						// "Net", not "Tools/Net", to the dialog.
						subcat.Tag=key.Substring(slashIndex+1);

						ArrayList values=new ArrayList(((Category)AppDB.GetInstance().categories[key]).apps.Values);
						// Sorting relies on the App values being comparable; if a key throws here
						// or elsewhere, it is logged, and later keys are still loaded.
						values.Sort();

						foreach (Object o in values) 
						{
							if (o is App)
							{
								App app2=(App)o;
								app=subcat.Nodes.Add(app2.GetName());
								app.Tag=app2;
								app.Checked=app2.Used;
								app.ImageIndex=GetImage(app2);
								app.SelectedImageIndex=app.ImageIndex;
							}
						}
					}
					else
					{
						cat=Categories.Nodes.Add(key);
						cat.Tag=key;

						subcat=cat;

						ArrayList values=new ArrayList(((Category)AppDB.GetInstance().categories[key]).apps.Values);
						values.Sort();

						foreach (Object o in values) 
						{
							if (o is App)
							{
								App app2=(App)o;
								app=subcat.Nodes.Add(app2.GetName());
								app.Tag=app2;
								app.Checked=app2.Used;
								app.ImageIndex=GetImage(app2);
								app.SelectedImageIndex=app.ImageIndex;
							}
						}
					}
				}
				catch (Exception e)
				{
					System.Diagnostics.Debug.WriteLine(""+e, "Exception");
					}
			}
		}

		/// <summary>
		/// Returns the CategorieIcons index for an app. An icon file path takes priority over the
		/// executable's shell icon, and each path is cached in htImages so it is added only once.
		/// Index 0, the first built-in image, is returned when the icon file cannot be loaded.
		/// </summary>
		private int GetImage(App app)
		{
			int image=0;
			Bitmap bmp;
			if (app.GetIconNoDef()!=null && app.GetIconNoDef().Length>0)
			{
				if (htImages.ContainsKey(app.GetIconNoDef()))
				{
					image=((int)htImages[app.GetIconNoDef()]);
				}
				else 
				{
					try
					{
						bmp=new Bitmap(app.GetIconNoDef());
					}
					catch (Exception ex)
					{
						return image;
					}
					// Only images taller than ImageSize are scaled down, redrawn into a bitmap of
					// ImageSize. For example, a 128x128 icon with 64x64 slots becomes 64x64;
					// smaller images are added unchanged.
					if (bmp.Height>CategorieIcons.ImageSize.Height) 
					{
						Size s=CategorieIcons.ImageSize;
						Bitmap bitmap=new Bitmap(s.Width,CategorieIcons.ImageSize.Height);
						Graphics g = Graphics.FromImage(bitmap);
						g.DrawImage(bmp,new Rectangle(0,0, CategorieIcons.ImageSize.Width,CategorieIcons.ImageSize.Height) ,new Rectangle(0,0, bmp.Width,bmp.Height), GraphicsUnit.Pixel);
						g.Dispose();
						bmp.Dispose();
						bmp=bitmap;
					}
					CategorieIcons.Images.Add(bmp);
					// The image just added is the last one, so its index is Count minus 1.
					image=CategorieIcons.Images.Count-1;
					htImages.Add(app.GetIconNoDef(),image);
				}
			}
			else
			{
				if (htImages.ContainsKey(app.GetExec()))
				{
					image=((int)htImages[app.GetExec()]);
				}
				else 
				{
					Icon ico=ShellIcon.GetLargeIcon(app.GetExec());
					CategorieIcons.Images.Add(ico);
					image=CategorieIcons.Images.Count-1;
					htImages.Add(app.GetExec(),image);
				}
			}
			return image;
		}

		private void Categories_AfterSelect(object sender, TreeViewEventArgs e)
		{
		}

		private void ResetToday_Click(object sender, EventArgs e)
		{
			DialogResult dialogResult=MessageBox.Show("This will save all your changes and reload your today plugin. Do you want to reload the plugin?","Reload",MessageBoxButtons.YesNo,MessageBoxIcon.Question

				,MessageBoxDefaultButton.Button1); 

			if (DialogResult.Yes==dialogResult) 
			{
				// Saves first so the reloaded plugin reads the new registry values. The reload
				// runs on its own thread because reloadPlugin sleeps for 500 ms between
				// broadcasts.
				save();
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(reloadPlugin));
                thread.Start();
            }
		}

		private void save()
		{
			// An empty text box writes nothing, so clearing the field leaves the previous
			// background value in the registry.
			if (bckgrOverride.Text.Length>0)
			{
				RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppBackground",""+bckgrOverride.Text);
			}
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\TodayHeight",""+ValHeight.Value);
			// The selected setup paths are empty strings when no setup folder is selected or when
			// a top-level node is selected.
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppSetup",getMainSelectedFullPath());
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\TodayPluginSetup",getTodaySelectedFullPath());
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\type",OutsideScroll.Checked ? 5: 4);
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\HideBottom",dciHide.Checked.ToString());
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\HideTray",Tray.Checked.ToString());
			// The app database is saved after all registry keys.
			AppDB.GetInstance().save();
		}

		private void menuItem1_Click(object sender, EventArgs e)
		{
			save();
			String message="All changes maked through ThrottleConfig have been saved.";
			MessageBox.Show(message, "Saved!", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}
        
        /// <summary>
        /// Static and uses no controls, so it can run on the worker thread started by
        /// ResetToday_Click.
        /// </summary>
        static void reloadPlugin()
        {
            RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\enabled", 0);
            // WM_SETTINGCHANGE goes to every top-level window with the enabled value set
            // to 0 and then again with it set to 1, so the Today screen drops the plugin and loads
            // it again. The 500 ms sleep gives the first broadcast time to take effect before the
            // second one.
            PlatformAPIs.SendMessage(PlatformAPIs.HWND_BROADCAST,PlatformAPIs.WM_SETTINGCHANGE, 0x0F2, 0);
            PlatformAPIs.SetForegroundWindow(PlatformAPIs.GetDesktopWindow());
            System.Threading.Thread.Sleep(500);
            RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\enabled", 1);
            PlatformAPIs.SendMessage(PlatformAPIs.HWND_BROADCAST, PlatformAPIs.WM_SETTINGCHANGE, 0x0F2, 0);
        }

		/// <summary>
		/// Sets the full-screen layout. Checking dciHide runs its handler, which adds the
		/// bottom-bar gap and locks Tray. The height is then overwritten with the desktop client
		/// height plus 2: for a 320-pixel desktop, 322. That is within ValHeight.Maximum when the
		/// screen height is also 320. Failures are ignored.
		/// </summary>
		private void button4_Click(object sender, EventArgs e)
		{
			OutsideScroll.Checked=true;
			dciHide.Checked=true;
			try
			{
				PlatformAPIs.RECT r;
				PlatformAPIs.GetClientRect(PlatformAPIs.GetDesktopWindow(),out r);
				ValHeight.Value=r.Height+2;
			}
			catch (Exception ex)
			{
			}
		}

		// Edit
		private void menuItem3_Click(object sender, EventArgs e)
		{
			// Only app nodes can be edited; the dialog is modal and owned by this form.
			if (!(Categories.SelectedNode.Tag is App))
			{
				return;
			}
			App app=(App)Categories.SelectedNode.Tag;
			Editar_Nueva en=new Editar_Nueva(app);
			en.Owner=this;
			en.ShowDialog();

			return;
		}

		/// <summary>
		/// Guards Categories_AfterCheck against itself, because setting Checked on nodes inside the
		/// handler raises AfterCheck again.
		/// </summary>
		bool checking=false;
		private void Categories_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (checking)
			{
				return;
			}
			checking=true;
			// A category check goes down two levels, to children and grandchildren, which matches
			// the category > subcategory > app depth LoadCategories builds.
			if (!(e.Node.Tag is App))
			{
				// Cathegory
				foreach (TreeNode tn in e.Node.Nodes)
				{
					tn.Checked=e.Node.Checked;

					if (tn.Tag is App)
					{
						this.checkApp((App)tn.Tag,e.Node.Checked);
					}

					foreach (TreeNode tn2 in tn.Nodes)
					{
						tn2.Checked=e.Node.Checked;

						if (tn2.Tag is App)
						{
							this.checkApp((App)tn2.Tag,e.Node.Checked);
						}
					}
				}
			}
			else
			{
				App app=(App)e.Node.Tag;
				// The same App object can sit under several categories, so checkApp marks it used
				// or unused and updates every node that shows it.
				this.checkApp(app,e.Node.Checked);
			}
			checking=false;
		}

		/// <summary>
		/// New is enabled only on category nodes; Edit and Delete only on app nodes; all three are
		/// disabled when nothing is selected.
		/// </summary>
		private void AppMenu_Popup(object sender, EventArgs e)
		{
			if (this.Categories.SelectedNode==null)
			{
				this.New.Enabled=false;
				this.EditMI.Enabled=false;
				this.DeleteApp.Enabled=false;
				return;
			}
			if (this.Categories.SelectedNode.Tag is App)
			{
				this.New.Enabled=false;
				this.EditMI.Enabled=true;
				this.DeleteApp.Enabled=true;
			}
			else
			{
				this.New.Enabled=true;
				this.EditMI.Enabled=false;
				this.DeleteApp.Enabled=false;
			}
		}

		/// <summary>
		/// Matches nodes by reference to the same App object, down to three levels, and sets each
		/// one to status.
		/// </summary>
		private void checkApp(App app, bool status)
		{
			app.Used=status;
			foreach (TreeNode tn in this.Categories.Nodes)
			{
				if (tn.Tag==app)
				{
					tn.Checked=status;
				}
				foreach (TreeNode tn2 in tn.Nodes)
				{
					if (tn2.Tag==app)
					{
						tn2.Checked=status;
					}

					foreach (TreeNode tn3 in tn2.Nodes)
					{
						if (tn3.Tag==app)
						{
							tn3.Checked=status;
						}
					}
				}
			}
		}

		private void DeleteApp_Click(object sender, EventArgs e)
		{
			DialogResult dialogResult=MessageBox.Show("This will delete the app form all the categories. To remove it from a particular category edit it.","Delete",MessageBoxButtons.YesNo,MessageBoxIcon.Question

				,MessageBoxDefaultButton.Button1); 

			if (DialogResult.Yes==dialogResult) 
			{
				App app=(App)this.Categories.SelectedNode.Tag;
				List<TreeNode> toremove=new List<TreeNode>();
				// Matching nodes are collected first and removed afterwards, because removing
				// nodes while iterating a Nodes collection would change it during the loop.
				foreach (TreeNode tn in this.Categories.Nodes)
				{
					if (tn.Tag==app)
					{
						toremove.Add(tn);
					}

					foreach (TreeNode tn2 in tn.Nodes)
					{
						if (tn2.Tag==app)
						{
							toremove.Add(tn2);
						}

						foreach (TreeNode tn3 in tn2.Nodes)
						{
							if (tn3.Tag==app)
							{
								toremove.Add(tn3);
							}
						}
					}
				}
				foreach (TreeNode tn3 in toremove)
				{
					tn3.Remove();
				}
				// The app is removed from AppDB as well, and the tree is then rebuilt from the
				// database.
				AppDB.GetInstance().removeApp(app);
				this.LoadCategories();
			}
		}

		private void New_Click_1(object sender, EventArgs e)
		{
			// The category's Tag string is passed, which for a subcategory is only the text after
			// the slash.
			Editar_Nueva en=new Editar_Nueva(Categories.SelectedNode.Tag.ToString());
			en.Owner=this;
			en.ShowDialog();
		}

		private void button2_Click_1(object sender, EventArgs e)
		{
			OpenFileDialog f = new OpenFileDialog ();
			f.Filter="*.jpg,*.png";
			if (f.ShowDialog()==DialogResult.OK)
			{
				this.bckgrOverride.Text=f.FileName;
			}
		}

		private void ThrottleConfig_KeyDown(object sender, KeyEventArgs e)
		{			
			if(e.KeyCode == System.Windows.Forms.Keys.Up)
			{				
			}
			if(e.KeyCode == System.Windows.Forms.Keys.Down)
			{
			}
			if(e.KeyCode == System.Windows.Forms.Keys.Left)
			{				
			}
			if(e.KeyCode == System.Windows.Forms.Keys.Right)
			{				
			}
			if(e.KeyCode == System.Windows.Forms.Keys.Enter)
			{				
			}
		}

		private void dciHide_CheckStateChanged(object sender, EventArgs e)
		{
            if (dciHide.Checked)
            {
                if (!cfginifBottom)
                {
                    // Adds the gap between the screen bounds and the working area, so the plugin
                    // height grows by at most the hidden bottom bar. cfginifBottom makes sure the
                    // gap is added only once; unchecking subtracts the same amount only if it was
                    // added. For example, bounds of 320 and a working area of 294 add 26.
                    ValHeight.Value = Math.Min(ValHeight.Maximum, ValHeight.Value + Screen.PrimaryScreen.Bounds.Height-Screen.PrimaryScreen.WorkingArea.Height);
                    cfginifBottom = true;
                }
                // Hiding the bottom bar forces Tray on and locks it; unchecking re-enables Tray
                // but leaves it checked.
                Tray.Checked=true;
                Tray.Enabled = false;
            }
            else
            {
                if (cfginifBottom)
                {
                    // Clamped to Minimum (1) so that subtracting the gap can never push Value out
                    // of range.
                    ValHeight.Value = Math.Max(ValHeight.Minimum, ValHeight.Value - (Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height));
                    cfginifBottom = false;
                }
                Tray.Enabled = true;
            }
		}

		private void pictureBox1_Click(object sender, EventArgs e)
		{
		
		}

		private void IDDispositivo_Click(object sender, EventArgs e)
		{
			// Copies the same ID the About page shows.
			Clipboard.SetDataObject(DeviceID.GetDeviceID());
		}

		/// <summary>
		/// Keeps the text box and ValHeight in step. The string comparison ends the loop, because
		/// ValHeight_ValueChanged writes the value back here. A value above Maximum is replaced
		/// with Maximum's text, which fires this handler again and then sets the value. Parse
		/// failures and values the TrackBar rejects both end up in the catch, which writes "0".
		/// </summary>
		private void TxtHeight_Val_TextChanged(object sender, EventArgs e)
		{
			try
			{
				int v=Int32.Parse(TxtHeight_Val.Text);
				int current=ValHeight.Value;
				if (current.ToString()!=TxtHeight_Val.Text)
				{
					if (v>ValHeight.Maximum) 
					{
						TxtHeight_Val.Text=ValHeight.Maximum.ToString();
					} 
					else 
					{
						ValHeight.Value=Int32.Parse(TxtHeight_Val.Text);
					}
				}
			}
			catch (Exception ex)
			{
				TxtHeight_Val.Text="0";
			}
		}

		private void Advanced_Click(object sender, EventArgs e)
		{
			// Reveals the advanced panel once; nothing here hides it again.
			this.Advanced.Visible=false;
			this.AdvancedPanel.Visible=true;
		}

		private void MainSetup_SelectedIndexChanged(object sender, ItemChangedEventArgs e)
		{
			// A 1x1 placeholder is assigned before the old image is disposed, so the PictureBox
			// never holds a disposed image. If there is no preview.jpg, the placeholder remains.
			Image old=mainpreview.Image;
			mainpreview.Image=new Bitmap(1,1);
			if (old!=null)
			{
				old.Dispose();
			}
			try
			{
				// The file is read into memory first so the Bitmap does not keep the file open.
				mainpreview.Image=new Bitmap(new MemoryStream(File.ReadAllBytes(getMainSelectedFullPath()+"\\preview.jpg")));
				mainpreview.SizeMode=PictureBoxSizeMode.StretchImage;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(""+ex, "Exception");
				}
		}

		/// <summary>
		/// Returns the selected node's Tag, a setup folder path, or an empty string when nothing is
		/// selected or a top-level node, which has no Tag, is selected.
		/// </summary>
		private String getMainSelectedFullPath()
		{
			try
			{
				return MainSetup.Tree.SelectedNode.Tag.ToString();
				}
			catch (Exception e)
			{
				return "";
			}
		}

		private String getTodaySelectedFullPath()
		{
			try
			{
				return TodaySetup.Tree.SelectedNode.Tag.ToString();
				}
			catch (Exception e)
			{
				return "";
			}
		}

		private void TodaySetup_SelectedIndexChanged(object sender, ItemChangedEventArgs e)
		{
			Image old=todaypreview.Image;
			todaypreview.Image=new Bitmap(1,1);
			if (old!=null)
			{
				old.Dispose();
			}
			try
			{
				todaypreview.Image=new Bitmap(new MemoryStream(File.ReadAllBytes(getTodaySelectedFullPath()+"\\preview.jpg")));
				todaypreview.SizeMode=PictureBoxSizeMode.StretchImage;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(""+ex, "Exception");
				}

			try
			{
				XmlDocument doc=new XmlDocument();
				// config.xml is required; a missing or bad file is logged, and height settings
				// stay unchanged. vars.xml is optional and stays an empty document when it cannot
				// be loaded.
				doc.Load(getTodaySelectedFullPath()+"\\config.xml");

				XmlDocument docvars=new XmlDocument();
				try
				{
					docvars.Load(getTodaySelectedFullPath()+"\\vars.xml");
				} 
				catch (Exception ex)
				{
				}
		
				// The shared Config state is reset before a new Config is built for this setup.
				Config.ResetConfig();
		
				Config config=new Config(doc.GetElementsByTagName("configuration")[0],docvars,getTodaySelectedFullPath());
		
				// A positive configured height replaces the current one. cfginifBottom is set
				// before dciHide.Checked, so the checkbox handler neither adds nor subtracts the
				// gap: with HideBottomBar true it sees the flag already set, and with false it
				// sees it clear, so config.Height is kept exactly.
				if (config.Height>0)
				{
					this.ValHeight.Value=config.Height;
					this.cfginifBottom=config.HideBottomBar;
					this.dciHide.Checked=config.HideBottomBar;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(""+ex, "Exception");
				}
			
	
		}

		private void button1_Click(object sender, EventArgs e)
		{
			try
			{
				// The dialog is modal; afterwards the selection handler is run again so that
				// preview and height reflect any edits. A config.xml parse error is reported with
				// its line and position.
				SetupConfig sc=new SetupConfig(getTodaySelectedFullPath());
				sc.ShowDialog();
				TodaySetup_SelectedIndexChanged(null,null);
			}
			catch (XmlException ex)
			{
				System.Diagnostics.Debug.WriteLine(""+ex, "Exception");
				System.Windows.Forms.MessageBox.Show("XmlException parsing config.xml. \nLine number: "+ex.LineNumber+"\nCharacter: "+ex.LinePosition+"\nMessage: "+ex.Message);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(""+ex, "Exception");
				}
			
		}

		private void ConfigMain_Click(object sender, EventArgs e)
		{
			try 
			{
				SetupConfig sc=new SetupConfig(getMainSelectedFullPath());
				// Shown without waiting, so unlike button1_Click the preview is not refreshed when
				// it closes.
				sc.Show();
			}
			catch (XmlException ex)
			{
				System.Diagnostics.Debug.WriteLine(""+ex, "Exception");
				System.Windows.Forms.MessageBox.Show("XmlException parsing config.xml. \nLine number: "+ex.LineNumber+"\nCharacter: "+ex.LinePosition+"\nMessage: "+ex.Message);
			} 
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(""+ex, "Exception");
				}
		}

		private void TxtWidth_ValueChanged_1(object sender, EventArgs e)
		{
		}

		private void ValHeight_ValueChanged(object sender, EventArgs e)
		{
			// Mirrors the slider into the text box; TxtHeight_Val_TextChanged then sees equal
			// values and does nothing more.
			TxtHeight_Val.Text=ValHeight.Value.ToString();
		}

		private void button2_Click(object sender, EventArgs e)
		{
		}

		private void New_Click(object sender, EventArgs e)
		{
		}

		private void Del_Click(object sender, EventArgs e)
		{
		}

		private void Add_Click(object sender, EventArgs e)
		{
		}
		private void NotUsed_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void AppCats_Click(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Attached to the form's Activated event, so AppDB.UpdateChanges runs each time the form
		/// becomes active, for example after a dialog closes.
		/// </summary>
		private void TodaySetup_GotFocus(object sender, EventArgs e)
		{
			AppDB.GetInstance().UpdateChanges();
		}

        /// <summary>
        /// Looks for the setups folder under the root and under every top-level directory. Each
        /// location found gets a top-level node, named "ThrottleLauncher" for the root or the
        /// directory name without its leading backslash, for example "\Card" shows as "Card". Its
        /// children are entries without an extension, tagged with their full path.
        /// </summary>
        private void resetSetups()
        {
            string throt=PlatformAPIs.getPath(38);
            throt+="\\ThrottleLauncher\\setups";
            TodaySetup.Tree.Nodes.Clear();
            MainSetup.Tree.Nodes.Clear();
            List<string> folders = new List<string>();
            folders.Add("");
            folders.AddRange(Directory.GetDirectories("\\"));
            foreach (string folder in folders)
            {
                TreeNode plugins = new TreeNode(folder == "" ? "ThrottleLauncher" : folder.Substring(1));
                DirectoryInfo dirp = null;
                try
                {
                    dirp = new DirectoryInfo(folder + throt);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(folder + throt + " not found" + e, "Exception");
                }
                if (dirp != null && dirp.Exists)
                {
                    // The node is added to the Today tree before its children are filled, and the
                    // standalone tree receives a clone afterwards, so the two trees hold separate
                    // but equal nodes.
                    TodaySetup.Tree.Nodes.Add(plugins);
                    System.Diagnostics.Debug.WriteLine(folder + throt + " found. Loading subfolders....");
                    FileSystemInfo[] pluginsfiles = dirp.GetFileSystemInfos();
                    foreach (FileSystemInfo pfi in pluginsfiles)
                    {
                        if (pfi.Extension == null || pfi.Extension.Equals(""))
                        {
                            Paths.Add(pfi.FullName);
                            TreeNode tn2 = new TreeNode(pfi.Name);
                            tn2.Tag = pfi.FullName;
                            tn2.SelectedImageIndex = 1;
                            tn2.ImageIndex = 1;
                            plugins.Nodes.Add(tn2);
                        }
                    }
                    MainSetup.Tree.Nodes.Add((TreeNode)plugins.Clone());
                }
            }
        }
	}
}
