/*
 * Shows every catalogued application as a plain tree node, with no checkboxes, and returns the one
 * the user selected in Result when the form closes. Icon sizing, icon caching and list loading
 * work as in the category editor: the icon list is scaled by screen width, each app's icon is
 * loaded once and cached by path, and apps from the "all" category are sorted and added. The New
 * menu opens an Editar_Nueva dialog, and LoadCategories lets the tree be rebuilt on request.
 * Closing leaves the application database as it is, neither saving nor reloading it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ThrottleLibrary.Componentes.AppDB;
using ThrottleLibrary.Util;

namespace ThrottleLibrary
{
	/// <summary>
	/// Lets the user pick an application from the catalogue.
	/// </summary>
    public class AppChooser : System.Windows.Forms.Form, Editar_Nueva_Listener
	{
        private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TreeView Apps;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private ImageList CategorieIcons;
        public String cat;
        Hashtable htImages = new Hashtable();

        public AppChooser(String cat)
		{
            // Starts as OK so that any close other than the Cancel menu reports OK to the caller.
            DialogResult = DialogResult.OK;
            this.cat = cat;
            InitializeComponent();
            System.Drawing.Size s = new System.Drawing.Size();
            int ratio = 2;

            if (Screen.PrimaryScreen.Bounds.Width / 240f < 2)                             
                ratio = 1;

            s.Width = CategorieIcons.ImageSize.Width * ratio;
            s.Height = CategorieIcons.ImageSize.Height * ratio;

            CategorieIcons.ImageSize = s;

			// Fills the tree only after the icon size has been scaled, so every added icon shares
			// that size.
			LoadApps(cat);
		}

        public void LoadCategories()
        {
            Apps.Nodes.Clear();
            LoadApps(cat);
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

		#region Código generado por el Diseñador de Windows Forms
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.Apps = new System.Windows.Forms.TreeView();
            this.CategorieIcons = new System.Windows.Forms.ImageList();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Cancel";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "New";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // Apps
            // 
            this.Apps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Apps.ImageIndex = 0;
            this.Apps.ImageList = this.CategorieIcons;
            this.Apps.Indent = 35;
            this.Apps.Location = new System.Drawing.Point(0, 0);
            this.Apps.Name = "Apps";
            this.Apps.SelectedImageIndex = 0;
            this.Apps.Size = new System.Drawing.Size(638, 455);
            this.Apps.TabIndex = 0;
            // 
            // CategorieIcons
            // 
            this.CategorieIcons.ImageSize = new System.Drawing.Size(32, 32);
            // 
            // AppChooser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.Apps);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "AppChooser";
            this.Text = "App Chooser";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AppChooser_Closing);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Same caching scheme as the category editor: icon file path or executable path is the
        /// key, and a new image's index is Count - 1 right after it is added.
        /// </summary>
        int GetImage(App app)
        {
            int selimg = 0;
            if (app.GetIconNoDef() != null && app.GetIconNoDef().Length > 0)
            {
                if (htImages.ContainsKey(app.GetIconNoDef()))
                {
                    selimg = (int)htImages[app.GetIconNoDef()];
                }
                else
                {
                    Bitmap image = new Bitmap(app.GetIconNoDef());
                    CategorieIcons.Images.Add(image);
                    selimg = CategorieIcons.Images.Count - 1;
                    htImages.Add(app.GetIconNoDef(), selimg);
                }
            }
            else
            {
                if (htImages.ContainsKey(app.GetExec()))
                {
                    selimg = (int)htImages[app.GetExec()];
                }
                else
                {
                    Icon image = ShellIcon.GetLargeIcon(app.GetExec());
                    CategorieIcons.Images.Add(image);
                    selimg = CategorieIcons.Images.Count - 1;
                    htImages.Add(app.GetExec(), selimg);
                }
            }
            return selimg;
        }

        /// <summary>
        /// Stays null until the form closes, and stays null if no node is selected.
        /// </summary>
        public Componentes.AppDB.App Result = null;        
        private void LoadApps(String cat)
        {
            try
            {
                ArrayList List = new ArrayList(((Category)AppDB.GetInstance().categories["all"]).apps.Values);
                // Sorting relies on App's own ordering; a failure here or in icon loading is only
                // written to debug output.
                List.Sort();
                foreach (Object obj in List)
                {
                    if (obj is App)
                    {
                        App app = ((App)obj);
                        TreeNode tn = Apps.Nodes.Add(app.GetName());
                        tn.Tag = app;
                        tn.ImageIndex = GetImage(app);
                        tn.SelectedImageIndex = tn.ImageIndex;
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("" + e, "Exception");
            }
        }
     
        private void menuItem2_Click(object sender, EventArgs e)
        {
            // Opens the dialog modally with this form as owner and disposes it once it returns.
            Editar_Nueva frmEditar = new Editar_Nueva(cat);
            frmEditar.Owner = this;
            frmEditar.ShowDialog();
            frmEditar.Dispose();
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void AppChooser_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Runs on every close, including Cancel, so callers must check DialogResult as
                // well as Result; with no selection SelectedNode is null and the exception is
                // swallowed.
                Result = (Componentes.AppDB.App)Apps.SelectedNode.Tag;
            }
            catch (Exception) 
            {
            }
        }
	}
}
