/*
 * Builds a scrolling form of typed fields from the var elements of a setup's config.xml, filling
 * each from vars.xml or the var's default. Save writes a fresh vars.xml holding every field.
 * Preview builds the same document without saving and opens a MainForm with it. Path and widget
 * fields open a file picker or a WidgetManager; the manager's configure request opens a nested
 * SetupConfig on that widget's folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ThrottleLibrary.Conf;

namespace ThrottleLibrary
{
    /// <summary>
    /// Edits the variables of a setup: one field per var of config.xml, showing the value from
    /// vars.xml or else the var's default. Save writes every field back to vars.xml.
    /// </summary>
    public class SetupConfig : Form
    {
        /// <summary>
        /// The soft-key menu reads Save, Preview, Cancel, because menuItem3 is added second.
        /// </summary>
        private MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.ComponentModel.IContainer components = null;
        private string setupFolder;
        /// <summary>
        /// Kept so Preview can rebuild the setup from it.
        /// </summary>
        private XmlDocument configDoc;
        /// <summary>
        /// One field per var, in document order. Each field's Name is the var's name.
        /// </summary>
        private List<Controls.TLTextBox> fields = new List<Controls.TLTextBox>();

        /// <summary>
        /// A malformed config.xml throws XmlException from here; the caller reports its line.
        /// </summary>
        public SetupConfig(string setupFolder)
        {
            this.setupFolder = setupFolder;
            // Runs before the fields are built, so ClientSize is already set when their widths are
            // computed.
            InitializeComponent();
            configDoc = new XmlDocument();
            configDoc.Load(setupFolder + "\\config.xml");
            XmlDocument vars = new XmlDocument();
            // vars.xml is optional; without it the document stays empty and GetValue falls back to
            // the defaults.
            if (File.Exists(setupFolder + "\\vars.xml"))
            {
                vars.Load(setupFolder + "\\vars.xml");
            }

            XmlElement configuration = (XmlElement)configDoc.GetElementsByTagName("configuration")[0];
            int y = 0;
            // Only direct var children of configuration get fields, whereas Config reads var
            // elements at any depth.
            foreach (XmlNode node in configuration.ChildNodes)
            {
                XmlElement v = node as XmlElement;
                if (v == null || v.Name != "var") continue;
                Controls.TLTextBox field = CreateField(v);
                // The field's Name ties it to its var when GetVarsDoc writes it back.
                field.Name = v.GetAttribute("name");
                // Label goes first: TLNumber's Text setter appends " = value" to it.
                field.Label = v.GetAttribute("label");
                field.Text = GetValue(vars, v);
                field.Left = 0;
                field.Top = y;
                // Leaves room for the vertical scrollbar that AutoScroll adds once the fields
                // overflow.
                field.Width = this.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
                // Fields stack top to bottom with no gap; each starts where the previous one ends.
                y = field.Bottom;
                Controls.Add(field);
                fields.Add(field);
            }
        }

        /// <summary>
        /// Builds the control for the var's type. Lists and combos get their values here, before
        /// Text is set, so the current value can select them.
        /// </summary>
        private Controls.TLTextBox CreateField(XmlElement v)
        {
            // A missing or unknown type falls through to a plain text box.
            string type = v.GetAttribute("type");
            if (type == "bool")
            {
                return new Controls.TLCheckBox();
            }
            else if (type == "number")
            {
                Controls.TLNumber number = new Controls.TLNumber();
                // min, max and precision must be integers; a missing one makes Int32.Parse throw
                // out of the constructor.
                number.trackBar1.Minimum = int.Parse(v.GetAttribute("min"));
                number.trackBar1.Maximum = int.Parse(v.GetAttribute("max"));
                number.Precission = int.Parse(v.GetAttribute("precision"));
                return number;
            }
            else if (type == "list")
            {
                Controls.TLListBox list = new Controls.TLListBox();
                // values is a comma list; each piece becomes one option, spaces included.
                foreach (string s in v.GetAttribute("values").Split(','))
                    list.AddValue(s);
                return list;
            }
            else if (type == "combo")
            {
                Controls.TLComboBox combo = new Controls.TLComboBox();
                foreach (string s in v.GetAttribute("values").Split(','))
                    combo.AddValue(s);
                return combo;
            }
            else if (type == "path")
            {
                Controls.TLPath path = new Controls.TLPath();
                path.OnMoreClick += path_OnMoreClick;
                return path;
            }
            else if (type == "widgets")
            {
                Controls.TLPath widgets = new Controls.TLPath();
                widgets.OnMoreClick += widgets_OnMoreClick;
                return widgets;
            }
            return new Controls.TLTextBox();
        }

        /// <summary>
        /// The value vars.xml holds for the var, else its default.
        /// </summary>
        private string GetValue(XmlDocument vars, XmlElement v)
        {
            // Searches the whole vars document; the first saved var with a matching name wins.
            foreach (XmlElement saved in vars.GetElementsByTagName("var"))
            {
                if (saved.GetAttribute("name") == v.GetAttribute("name"))
                    return saved.GetAttribute("value");
            }
            // A var with no default yields the empty string, since GetAttribute returns "" for a
            // missing attribute.
            return v.GetAttribute("default");
        }

        /// <summary>
        /// A vars document holding every field's current value.
        /// </summary>
        private XmlDocument GetVarsDoc()
        {
            // A new document on each call, with every field written, even ones still at their
            // default: a field named color holding "255,0,0" becomes var name="color"
            // value="255,0,0".
            XmlDocument doc = new XmlDocument();
            XmlNode decl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(decl);
            XmlElement root = doc.CreateElement("vars");
            doc.AppendChild(root);
            foreach (Controls.TLTextBox field in fields)
            {
                XmlElement v = doc.CreateElement("var");
                v.SetAttribute("name", field.Name);
                v.SetAttribute("value", field.Text);
                root.AppendChild(v);
            }
            return doc;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem3);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Save";
            this.menuItem1.Click += menuItem1_Click;
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Cancel";
            this.menuItem2.Click += menuItem2_Click;
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Preview";
            this.menuItem3.Click += menuItem3_Click;
            // 
            // SetupConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = mainMenu1;
            this.MinimizeBox = false;
            this.Name = "SetupConfig";
            this.Text = "Setup Config";
            this.ResumeLayout(false);
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // Replaces vars.xml completely; saved vars that have no field in config.xml are not
            // kept.
            GetVarsDoc().Save(setupFolder + "\\vars.xml");
            Close();
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows the setup with the fields' values, saved or not.
        /// </summary>
        private void menuItem3_Click(object sender, EventArgs e)
        {
            // The preview uses the current, possibly unsaved values and opens without blocking
            // this form.
            new MainForm(configDoc, GetVarsDoc()).Show();
        }

        private void path_OnMoreClick(object sender, EventArgs e)
        {
            Controls.TLPath field = (Controls.TLPath)sender;
            ThrottleConfig.OpenFileDialog fd = new ThrottleConfig.OpenFileDialog();
            // Only OK changes the field; the chosen file name is stored as it is.
            if (fd.ShowDialog() == DialogResult.OK)
                field.Text = fd.FileName;
        }

        private void widgets_OnMoreClick(object sender, EventArgs e)
        {
            Controls.TLPath field = (Controls.TLPath)sender;
            // The manager starts from the current comma list and its Value replaces the field only
            // on OK.
            WidgetManager wm = new WidgetManager(field.Text);
            wm.ConfigLauncher += wm_ConfigLauncher;
            if (wm.ShowDialog() == DialogResult.OK)
                field.Text = wm.Value;
        }

        /// <summary>
        /// Opens the settings of one widget, from its own folder's config.xml and vars.xml.
        /// </summary>
        private void wm_ConfigLauncher(string widget)
        {
            try
            {
                // A malformed or missing config.xml in the widget folder throws here; it is logged
                // and no form opens.
                SetupConfig sc = new SetupConfig(WidgetManager.WidgetsPath + widget);
                sc.ShowDialog();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("" + ex, "Exception");
            }
        }
    }
}
