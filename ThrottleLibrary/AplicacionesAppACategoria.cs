/*
 * Shows every catalogued application as a checkable tree node and lets the user tick which ones
 * belong to the category passed in. The constructor scales the icon list and fills the tree
 * through LoadApps, which asks GetImage for a shared icon index for each app. Ticking or unticking
 * a node edits the Categories string of the App object held by the AppDB singleton at once, so
 * edits sit in shared memory until the form closes. Closing saves the database unless the dialog
 * result is Cancel, in which case the file is reloaded to drop the edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.WindowsMobile.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ThrottleLibrary.Componentes.AppDB;
using ThrottleLibrary.Util;

namespace ThrottleLibrary
{
	/// <summary>
	/// Lets the user tick which applications belong to a category.
	/// </summary>
    public class AplicacionesAppACategoria : System.Windows.Forms.Form, Editar_Nueva_Listener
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
        /// <summary>
        /// Maps an icon file path or executable path to its index in CategorieIcons, so each
        /// distinct icon is loaded and added only once.
        /// </summary>
        Hashtable htImages = new Hashtable();

        public AplicacionesAppACategoria(String cat)
		{
            this.cat = cat;
            InitializeComponent();

            System.Drawing.Size s = new System.Drawing.Size();
            int ratio = 2;

            // Screens 480 pixels wide or more give 480 / 240 = 2, so the 32x32 icons become 64x64;
            // a 240-pixel screen gives 1 and keeps 32x32. This runs before LoadApps adds any
            // image, so all icons share one size.
            if (Screen.PrimaryScreen.Bounds.Width / 240f < 2)
                ratio = 1;

            s.Width = CategorieIcons.ImageSize.Width * ratio;
            s.Height = CategorieIcons.ImageSize.Height * ratio;

            CategorieIcons.ImageSize = s;

            LoadApps(cat);				        
		}

        public void LoadCategories()
        {
            // Clearing first keeps a reload from duplicating nodes; htImages is kept because
            // CategorieIcons is not cleared, so its cached indices stay valid.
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
            this.Apps.CheckBoxes = true;
            this.Apps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Apps.ImageIndex = 0;
            this.Apps.ImageList = this.CategorieIcons;
            this.Apps.Indent = 35;
            this.Apps.Location = new System.Drawing.Point(0, 0);
            this.Apps.Name = "Apps";
            this.Apps.SelectedImageIndex = 0;
            this.Apps.Size = new System.Drawing.Size(638, 455);
            this.Apps.TabIndex = 0;
            this.Apps.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Apps_AfterSelect);
            this.Apps.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.Apps_AfterCheck);
            // 
            // CategorieIcons
            // 
            this.CategorieIcons.ImageSize = new System.Drawing.Size(32, 32);
            // 
            // AplicacionesAppACategoria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.Apps);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "AplicacionesAppACategoria";
            this.Text = "Apps2Cat";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AplicacionesAppACategoria_Closing);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Returns the image index for an app: a non-empty icon path is loaded as a bitmap,
        /// otherwise the executable's shell icon is used. The new image is the last one added, so
        /// its index is Count - 1, and that index is cached under the same key.
        /// </summary>
        int GetImage(App app)
        {
            int selimg = 0;
            if (app.GetIconNoDef() !=null && app.GetIconNoDef().Length>0)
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
                    htImages.Add(app.GetIconNoDef(),selimg);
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
                
        private void LoadApps(String cat){            
            try
            {
                // Lists the apps of the "all" category sorted by App's own ordering; any
                // exception, from sorting or icon loading, is written to debug output and leaves
                // the tree filled only up to that point.
                ArrayList List = new ArrayList(((Category)AppDB.GetInstance().categories["all"]).apps.Values);
                List.Sort();
                foreach (Object obj in List)
                {
                    if (obj is App)
                    {
                        App app = ((App)obj);
                        TreeNode tn = Apps.Nodes.Add(app.GetName());
                        tn.Tag = app;
                        // Commas on both sides match whole names only, so "Games" is not in
                        // "Games/Cards".
                        tn.Checked = app.Used && ("," + app.Categories + ",").IndexOf("," + cat + ",")>=0;
                        // Setting Checked above raises AfterCheck with action Unknown, which
                        // Apps_AfterCheck ignores, so loading does not edit any app.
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
            Editar_Nueva frmEditar = new Editar_Nueva(cat);
            frmEditar.Owner = this;
            frmEditar.ShowDialog();
            frmEditar.Dispose();
        }

        private void Apps_AfterCheck(object sender, TreeViewEventArgs e){
            // Only user clicks get past this check; programmatic changes such as the ones made in
            // LoadApps are skipped.
            if (e.Action == TreeViewAction.Unknown) return;                
            App app = (App)e.Node.Tag;
            if (e.Node.Checked)
            {
                app.Used = true;
                if (("," + app.Categories + ",").IndexOf("," + cat + ",") < 0)
                {
                    // Appends the category with a comma only when the list is non-empty: "Tools"
                    // plus "Games" gives "Tools,Games", and an empty list gives "Games".
                    app.Categories = app.Categories + (app.Categories.Length>0?",":"")+cat;                    
                }
            }
            else
            {
                // Unticking leaves Used as it is and only removes the category from the list.
                if (("," + app.Categories + ",").IndexOf("," + cat + ",") >= 0)
                {
                    String ncat = "";
                    // Rebuilds the list without this category and without "all", each with a
                    // leading comma; for "Tools,Games" and cat "Games" this gives ",Tools", and
                    // the Substring below trims it to "Tools".
                    foreach (String s in app.GetCategories())
                    {
                        if (!s.Equals("all") && !s.Equals(cat))
                        {  
                            ncat += "," + s;
                        }
                    }
                    if(ncat.Length>0) ncat = ncat.Substring(1);
                    app.Categories = ncat;
                }
            }            
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void Apps_AfterSelect(object sender, TreeViewEventArgs e)
        {            
        }



        /// <summary>
        /// Any close other than the Cancel menu saves the edited apps; Cancel reloads the file, so
        /// the in-memory edits are discarded for every other user of the singleton too.
        /// </summary>
        private void AplicacionesAppACategoria_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult != DialogResult.Cancel)
                AppDB.GetInstance().save();
            else
                AppDB.GetInstance().load();
        }
	}
}
