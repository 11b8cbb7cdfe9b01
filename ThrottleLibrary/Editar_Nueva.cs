/*
 * A Windows Forms dialog that edits an existing AppDB application entry or creates a new one. Its
 * check-box tree is built from AppDB's categories. Checking or unchecking a node adds or removes
 * that node's Tag, the full category name, in a hidden comma-separated text box. Ok copies every
 * field into the entry, re-registers it with AppDB and makes the owner reload its categories. The
 * tree must be filled before any node is checked, because AfterCheck reads each node's Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using ThrottleConfig;
using ThrottleLibrary.Componentes.AppDB;
namespace ThrottleLibrary
{
  public class Editar_Nueva : Form
  {
    private MainMenu mainMenu1;
    private TextBox nombre;
    /// <summary>
    /// Hidden field that holds the comma-separated category list saved into the entry's Categories.
    /// </summary>
    private TextBox categorias;
    private TextBox titulo;
    private Label label6;
    private TextBox parametros;
    private Button button1;
    private TextBox icono;
    private Button SelectApp;
    private TextBox exec;
    private Label label8;
    private Label label7;
    private Label label5;
    private Label label4;
    private Label label3;
    private MenuItem menuItem1;
    private MenuItem menuItem2;
    private TreeView Categories;
    private ContextMenu contextMenu1;
    private MenuItem menuItem3;
    private MenuItem menuItem4;
    /// <summary>
    /// Null when the dialog creates a new entry; set by the editing constructor, and Ok then writes
    /// into this same object.
    /// </summary>
    private ThrottleLibrary.Componentes.AppDB.App app = null;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Matches the given text against root nodes and their direct children. Setting Checked raises
    /// AfterCheck, which appends the node's Tag to categorias.
    /// </summary>
    public Editar_Nueva(string category)
    {
      this.InitializeComponent();

      this.LoadCategories();
      foreach (TreeNode node in Categories.Nodes)
      {
        if (node.Text.Equals(category)) node.Checked = true;
        foreach (TreeNode child in node.Nodes)
        {
          if (child.Text.Equals(category)) child.Checked = true;
        }
      }
    }

    public Editar_Nueva(ThrottleLibrary.Componentes.AppDB.App app)
    {
      this.app = app;
      this.InitializeComponent();

      this.LoadCategories();

      // Hacer visibles las categorías de la aplicación
      string[] strCateg = app.GetCategories();
      for (int i = 0; i < strCateg.Length; i++)
      {
        string nodo = strCateg[i];

        // A leading slash (index 0) counts as a root name. Only the first slash splits, so
        // "Games/Cards" checks child "Cards" under "Games", while "A/B/C" looks for a child whose
        // text is "B/C".
        if (nodo.IndexOf("/") > 0)
        {
          string root = nodo.Substring(0, nodo.IndexOf("/"));
          foreach (TreeNode tn in Categories.Nodes)
          {
            if (tn.Text.Equals(root))
            {
              foreach (TreeNode sub in tn.Nodes)
              {
                if (sub.Text.Equals(nodo.Substring(nodo.IndexOf("/") + 1)))
                {
                  sub.Checked = true;
                }
              }
            }
          }
        }
        else
        {
          foreach (TreeNode tn in Categories.Nodes)
          {
            if (tn.Text.Equals(nodo))
            {
              tn.Checked = true;
            }
          }
        }
      }

      if (app.GetExecNoDef() != null) exec.Text = app.GetExecNoDef();
      else exec.Text = "";

      parametros.Text = app.GetParams();
      nombre.Text = app.GetName();

      if (app.GetIconNoDef() != null) icono.Text = app.GetIconNoDef();
      else icono.Text = "";

      // Overwrites whatever the checks above appended through AfterCheck, so the saved text comes
      // from the entry rather than the tree.
      categorias.Text = app.GetPlainCategories();

      titulo.Text = app.ToString();
    }

    private void button1_Click(object sender, EventArgs e)
    {
    }

    private void SelectApp_Click(object sender, EventArgs e)
    {
    }

    private void menuItem2_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void menuItem1_Click(object sender, EventArgs e)
    {
      ThrottleLibrary.Componentes.AppDB.App aplicacion = new ThrottleLibrary.Componentes.AppDB.App();

      // When editing, the passed-in object is reused, so the fields below update it in place.
      if (this.app != null) aplicacion = app;
      // An empty Exec or Icon box keeps the value already in the entry.
      if (exec.Text.Length > 0) aplicacion.Exec = exec.Text;
      aplicacion.Param = parametros.Text;
      if (icono.Text.Length > 0) aplicacion.Icon = icono.Text;
      aplicacion.Name = nombre.Text;
      aplicacion.Categories = categorias.Text;
      aplicacion.Title = titulo.Text;

      // Removal first, so the add that follows replaces the stored entry. The Owner must implement
      // Editar_Nueva_Listener for the cast on the next line.
      AppDB.GetInstance().removeApp(aplicacion);
      AppDB.GetInstance().addApp(aplicacion);
      ((Editar_Nueva_Listener)this.Owner).LoadCategories();

      this.Close();
    }

    private void LoadCategories()
    {
      TreeNode parent = null;
      Categories.Nodes.Clear();
      TreeNode childs = null;
      List<string> sortedList = new List<string>();
      foreach (ThrottleLibrary.Componentes.AppDB.Category c in AppDB.GetInstance().categories.Values)
      {
        // Skips duplicate names and the "all" category, so neither appears in the tree.
        if (!sortedList.Contains(c.GetName()) && !c.GetName().Equals("all"))
        {
          sortedList.Add(c.GetName());
        }
      }
      sortedList.Sort();

      int subcategory = 0;
      foreach (string name in sortedList)
      {
        subcategory = name.IndexOf("/");
        if (subcategory > 0)
        {
          // This relies on the sort above keeping sub categories of one root next to each other.
          // For example, "Games/Cards" and "Games/Puzzle" share one "Games" node, and a plain
          // "Games" entry sorted just before them is reused as that node; a made root is tagged
          // with its name, as a plain entry is.
          if (parent == null || parent.Text != name.Substring(0, subcategory)) { parent = Categories.Nodes.Add(name.Substring(0, subcategory)); parent.Tag = parent.Text; }
          // The child shows only the text after the first slash, but its Tag keeps the full name,
          // e.g. "Games/Cards".
          childs = parent.Nodes.Add(name.Substring(subcategory + 1));
          childs.Tag = name;
        }
        else
        {
          // Kept as parent so that sub categories sorted right after it attach to this node
          // instead of a new one.
          parent = Categories.Nodes.Add(name);
          parent.Tag = name;
        }
      }
    }

    private void Editar_Nueva_Load(object sender, EventArgs e)
    {
    }

    private void Categories_AfterSelect(object sender, TreeViewEventArgs e)
    {
    }

    private void Categories_AfterSelect_1(object sender, TreeViewEventArgs e)
    {
    }

    private void addCategory(string s)
    {
      // Whole names only: "Games" is not in "Games/Cards".
      if (("," + categorias.Text + ",").IndexOf("," + s + ",") < 0)
      {
        // Adds the comma only after an existing entry, so "" becomes "Games" and then
        // "Games,Games/Cards".
        if (categorias.Text.Length > 0) categorias.Text += ",";
        categorias.Text += s;
      }
    }

    /// <summary>
    /// Rebuilds the list without segments equal to s. Removing "Games" from "Games,Games/Cards"
    /// leaves "Games/Cards".
    /// </summary>
    private void removeCategory(string s)
    {
      string tmp = "";
      string[] splitted = categorias.Text.Split(new char[] { ',' });
      for (int i = 0; i < splitted.Length; i++)
      {
        string c = splitted[i];
        if (c != s)
        {
          if (tmp.Length != 0)
            tmp += ",";
          tmp += c;
        }
      }
      categorias.Text = tmp;
    }

    /// <summary>
    /// Also raised by the Checked assignments in both constructors, not only by user clicks.
    /// </summary>
    private void Categories_AfterCheck(object sender, TreeViewEventArgs e)
    {
      if (!e.Node.Checked)
      {
        removeCategory(e.Node.Tag.ToString());
      }
      else
      {
        addCategory(e.Node.Tag.ToString());
      }
    }

    /// <summary>
    /// A child is added only under a selected root node, tagged "root/name". With nothing selected,
    /// a root is added instead. A selected child node leads to no change.
    /// </summary>
    private void menuItem3_Click(object sender, EventArgs e)
    {
      if (Categories.SelectedNode != null && Categories.SelectedNode.Parent == null)
      {
        string newc = Microsoft.VisualBasic.Interaction.InputBox("Enter the new category name.", "New category", "", 0, 0);
        string fullpath = Categories.SelectedNode.Text + "/" + newc;
        TreeNode child = Categories.SelectedNode.Nodes.Add(newc);
        child.Tag = fullpath;
      }
      else if (Categories.SelectedNode == null)
      {
        string newc = Microsoft.VisualBasic.Interaction.InputBox("Enter the new category name.", "New category", "", 0, 0);
        TreeNode c = Categories.Nodes.Add(newc);
        c.Tag = newc;
      }
    }

    private void SelectApp_Click_1(object sender, EventArgs e)
    {
      ThrottleConfig.OpenFileDialog fd = new ThrottleConfig.OpenFileDialog();
      fd.Filter = "*.exe,*.lnk";
      // The Exec box changes only when the dialog returns OK.
      if (fd.ShowDialog() == DialogResult.OK)
        exec.Text = fd.FileName;
    }

    /// <summary>
    /// Icon picker, wired to the "..." button beside the Icon box; a cancelled dialog leaves the
    /// box unchanged.
    /// </summary>
    private void button1_Click_1(object sender, EventArgs e)
    {
      ThrottleConfig.OpenFileDialog fd = new ThrottleConfig.OpenFileDialog();
      fd.Filter = "*.ico,*.png";
      if (fd.ShowDialog() == DialogResult.OK)
        icono.Text = fd.FileName;
    }

    /// <summary>
    /// Always adds at root level, with Tag equal to the typed name, whatever node is selected.
    /// </summary>
    private void menuItem4_Click(object sender, EventArgs e)
    {
      string newc = Microsoft.VisualBasic.Interaction.InputBox("Enter the new category name.", "New category", "", 0, 0);
      TreeNode c = Categories.Nodes.Add(newc);
      c.Tag = newc;
    }

    /// <summary>
    /// Releases the designer's component container when one was created, then lets the base Form
    /// dispose its controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Código generado por el Diseñador de Windows Forms

    /// <summary>
    /// Método necesario para admitir el Diseñador. No se puede modificar
    /// el contenido del método con el editor de código.
    /// </summary>
    private void InitializeComponent()
    {
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.menuItem2 = new System.Windows.Forms.MenuItem();
      this.nombre = new System.Windows.Forms.TextBox();
      this.categorias = new System.Windows.Forms.TextBox();
      this.titulo = new System.Windows.Forms.TextBox();
      this.label6 = new System.Windows.Forms.Label();
      this.parametros = new System.Windows.Forms.TextBox();
      this.button1 = new System.Windows.Forms.Button();
      this.icono = new System.Windows.Forms.TextBox();
      this.SelectApp = new System.Windows.Forms.Button();
      this.exec = new System.Windows.Forms.TextBox();
      this.label8 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.Categories = new System.Windows.Forms.TreeView();
      this.contextMenu1 = new System.Windows.Forms.ContextMenu();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      this.menuItem4 = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
      //
      // mainMenu1
      //
      this.mainMenu1.MenuItems.Add(this.menuItem1);
      this.mainMenu1.MenuItems.Add(this.menuItem2);
      //
      // menuItem1
      //
      this.menuItem1.Text = "Ok";
      this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
      //
      // menuItem2
      //
      this.menuItem2.Text = "Cancel";
      this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
      //
      // nombre
      //
      this.nombre.Location = new System.Drawing.Point(172, 2);
      this.nombre.Name = "nombre";
      this.nombre.Size = new System.Drawing.Size(62, 21);
      this.nombre.TabIndex = 40;
      //
      // categorias
      //
      this.categorias.Location = new System.Drawing.Point(0, 139);
      this.categorias.Name = "categorias";
      this.categorias.Size = new System.Drawing.Size(53, 21);
      this.categorias.TabIndex = 38;
      this.categorias.Visible = false;
      //
      // titulo
      //
      this.titulo.Location = new System.Drawing.Point(59, 3);
      this.titulo.Name = "titulo";
      this.titulo.Size = new System.Drawing.Size(70, 21);
      this.titulo.TabIndex = 39;
      //
      // label6
      //
      this.label6.Location = new System.Drawing.Point(4, 116);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(49, 20);
      this.label6.Text = "Cats";
      //
      // parametros
      //
      this.parametros.Location = new System.Drawing.Point(59, 61);
      this.parametros.Name = "parametros";
      this.parametros.Size = new System.Drawing.Size(176, 21);
      this.parametros.TabIndex = 37;
      //
      // button1
      //
      this.button1.Location = new System.Drawing.Point(209, 87);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(26, 22);
      this.button1.TabIndex = 36;
      this.button1.Text = "...";
      this.button1.Click += new System.EventHandler(this.button1_Click_1);
      //
      // icono
      //
      this.icono.Location = new System.Drawing.Point(59, 88);
      this.icono.Name = "icono";
      this.icono.Size = new System.Drawing.Size(144, 21);
      this.icono.TabIndex = 35;
      //
      // SelectApp
      //
      this.SelectApp.Location = new System.Drawing.Point(209, 34);
      this.SelectApp.Name = "SelectApp";
      this.SelectApp.Size = new System.Drawing.Size(26, 22);
      this.SelectApp.TabIndex = 34;
      this.SelectApp.Text = "...";
      this.SelectApp.Click += new System.EventHandler(this.SelectApp_Click_1);
      //
      // exec
      //
      this.exec.Location = new System.Drawing.Point(59, 34);
      this.exec.Name = "exec";
      this.exec.Size = new System.Drawing.Size(144, 21);
      this.exec.TabIndex = 33;
      //
      // label8
      //
      this.label8.Location = new System.Drawing.Point(135, 3);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(49, 20);
      this.label8.Text = "Name";
      //
      // label7
      //
      this.label7.Location = new System.Drawing.Point(4, 5);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(49, 20);
      this.label7.Text = "Title";
      //
      // label5
      //
      this.label5.Location = new System.Drawing.Point(4, 63);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(59, 20);
      this.label5.Text = "Params";
      //
      // label4
      //
      this.label4.Location = new System.Drawing.Point(4, 90);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(59, 20);
      this.label4.Text = "Icon";
      //
      // label3
      //
      this.label3.Location = new System.Drawing.Point(4, 36);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(59, 20);
      this.label3.Text = "Exec";
      //
      // Categories
      //
      this.Categories.CheckBoxes = true;
      this.Categories.ContextMenu = this.contextMenu1;
      this.Categories.Indent = 35;
      this.Categories.Location = new System.Drawing.Point(59, 116);
      this.Categories.Name = "Categories";
      this.Categories.Size = new System.Drawing.Size(175, 143);
      this.Categories.TabIndex = 47;
      this.Categories.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.Categories_AfterCheck);
      this.Categories.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Categories_AfterSelect_1);
      //
      // contextMenu1
      //
      this.contextMenu1.MenuItems.Add(this.menuItem3);
      this.contextMenu1.MenuItems.Add(this.menuItem4);
      //
      // menuItem3
      //
      this.menuItem3.Text = "Add child category";
      this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
      //
      // menuItem4
      //
      this.menuItem4.Text = "Add root category";
      this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
      //
      // Editar_Nueva
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(240, 268);
      this.Controls.Add(this.Categories);
      this.Controls.Add(this.nombre);
      this.Controls.Add(this.categorias);
      this.Controls.Add(this.titulo);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.parametros);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.icono);
      this.Controls.Add(this.SelectApp);
      this.Controls.Add(this.exec);
      this.Controls.Add(this.label8);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label3);
      this.Menu = this.mainMenu1;
      this.Name = "Editar_Nueva";
      this.Text = "Edit App";
      this.Load += new System.EventHandler(this.Editar_Nueva_Load);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
