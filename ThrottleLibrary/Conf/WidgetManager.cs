/*
 * Shows a form that lists every widget folder under the application's Widgets directory, so the
 * user can tick which widgets are active, delete them or open their settings. The tick state is
 * carried as a comma-separated string of folder names in Value: it is read into the rows on load
 * and rebuilt from them when the form closes. The nested Lista control draws the rows itself,
 * hit-tests taps and supports drag scrolling with a decaying fling. Its row items pass delete and
 * settings taps back to the form through delegates. The "New" menu writes a widget.xml, and for
 * contacts picture files too, into a new folder and then reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace ThrottleLibrary.Conf
{
    public class WidgetManager : Form
    {
        private MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        /// <summary>
        /// Shared row images, loaded once from the resources; row height is derived from the
        /// checkbox image.
        /// </summary>
        public static Image _checked = Utils.Recursos._checked;
        public static Image _unchecked = Utils.Recursos._unchecked;
        public static Image delete = Utils.Recursos.delete;
        public static Image settings = Utils.Recursos.settings;
        private Lista lista;
        /// <summary>
        /// Minimum row height: the checkbox height plus 2 pixels. The constructor recalculates it
        /// and doubles it on large screens.
        /// </summary>
        public static int minHeight = _checked.Height + 2;

        /// <summary>
        /// A PictureBox that paints its own list of rows from Items, scrolled by ListStart pixels.
        /// </summary>
        private class Lista : PictureBox
        {
            /// <summary>
            /// One row. Its position (Top) is assigned during each OnPaint, and its hit regions are
            /// computed relative to the row's top edge.
            /// </summary>
            public class  Item {
                public delegate void ClickListener(Item sender);
                public Lista                Parent   ;
                public int                  Top = 0  ;
                public Image                image = null;
                public bool                 Selected = false;
                public ClickListener        DeleteClicked = null;
                public ClickListener        CheckedClicked = null;
                public ClickListener        ConfigClicked = null;
                public string               text = "";

                public Item(string text, Image img)
                {
                    this.text = text;
                    this.image = img;
                }
                
                /// <summary>
                /// A preview image is scaled by the ratio minHeight to checkbox height: with a 16px
                /// checkbox (minHeight 18), a 40px preview gives 40*18/16+2 = 47, and the row is
                /// never smaller than minHeight.
                /// </summary>
                public int Height{  get{ 
                    if ( image != null)
                        return Math.Max( ( image.Height * WidgetManager.minHeight / WidgetManager._checked.Height) + 2, WidgetManager.minHeight);
                    else
                        return WidgetManager.minHeight;
                }}
                
                public Rectangle Rectangle { get { return new Rectangle(0,Top,Parent.Width,Height); }}
                
                public int Bottom { get { return Top + Height;}}
                
                /// <summary>
                /// Centres a minHeight-tall text band in the row, 2px below its top.
                /// </summary>
                public int TextTop { get { return ( Height - WidgetManager.minHeight)/2 + 2 + Top;}}

                /// <summary>
                /// Draws the row at Top shifted up by ListStart. When scrolling is true the
                /// checkbox and the delete and settings icons are left out, and only the
                /// background, divider lines, preview and text are drawn.
                /// </summary>
                public void Paint(int ListStart, bool scrolling, Graphics g)
                {
                    int x = 0;
                    Color color = Parent.BackColor;
                    Rectangle r = new Rectangle(0, Top - ListStart,Parent.Width,Height);
                    using (Brush back = new SolidBrush(color)) g.FillRectangle(back, r);
                    if (!scrolling)
                    {
                        if (Selected)
                            g.DrawImage(WidgetManager._checked,x,Top - ListStart + ( Height - WidgetManager._checked.Height )/2);
                        else
                            g.DrawImage(WidgetManager._unchecked,x,Top - ListStart + ( Height - WidgetManager._unchecked.Height )/2);
                    }
                    // The text column starts after the checkbox width plus a 10px gap, whether or
                    // not the checkbox was drawn.
                    x += WidgetManager._unchecked.Width + 10;
                    g.DrawLine(Pens.Gray, 0, Top - ListStart, Parent.Width, Top - ListStart);
                    g.DrawLine(Pens.Gray, 0, Bottom - ListStart, Parent.Width, Bottom - ListStart);
                    if ( image != null)
                    {
                        g.DrawImage(image, x, Top + 1 - Parent.ListStart);
                        x += image.Width;
                    }
                    using (Brush fore = new SolidBrush(Parent.ForeColor)) g.DrawString(text, Parent.Font,fore,x,TextTop - ListStart);
                    if (!scrolling)
                    {
                        g.DrawImage(WidgetManager.delete,Parent.Width - WidgetManager.delete.Width,Top - ListStart + ( Height - WidgetManager.delete.Height)/2);
                        g.DrawImage(WidgetManager.settings,Parent.Width - WidgetManager.settings.Width - WidgetManager.delete.Width,Top - ListStart + ( Height - WidgetManager.settings.Height)/2);
                    }
                }

                /// <summary>
                /// p is relative to the row's top edge, as OnMouseUp passes it. The delete icon at
                /// the far right is tested first, then the settings icon to its left. Any other
                /// point toggles the checkbox.
                /// </summary>
                public void Click(Point p)
                {
                    // Both boxes are vertically centred inside the row, matching where Paint draws
                    // the icons.
                    Rectangle deleteBox = new Rectangle(Parent.Width - WidgetManager.delete.Width,(Height - WidgetManager.delete.Height)/2,WidgetManager.delete.Width,WidgetManager.delete.Height);
                    if ( deleteBox.Contains(p) && DeleteClicked != null)
                        DeleteClicked(this);
                    else
                    {
                        Rectangle config = new Rectangle(Parent.Width - WidgetManager.delete.Width - WidgetManager.settings.Width,(Height - WidgetManager.settings.Height)/2,WidgetManager.settings.Width,WidgetManager.settings.Height);
                        if (config.Contains(p) && ConfigClicked != null)
                            ConfigClicked(this);
                        else
                        {
                            // A tap on an icon with no handler attached falls through to here and
                            // toggles the selection.
                            Selected = !Selected;
                            if ( CheckedClicked != null ) CheckedClicked(this);
                        }
                    }
                }
            }
            
            /// <summary>
            /// Row under the last press; it is recorded but not read elsewhere in this class.
            /// </summary>
            public Item LastItem = null;

            /// <summary>
            /// Background erasing is skipped because OnPaint covers the whole area from a buffer,
            /// so there is no flicker.
            /// </summary>
            protected override void OnPaintBackground(PaintEventArgs e)
            {
            }

            /// <summary>
            /// Font and colour come from the hosting form once the control is attached, and setting
            /// them writes through to that form.
            /// </summary>
            public override System.Drawing.Font Font { get { return Parent == null ? base.Font : Parent.Font; } set { Parent.Font = value;}}
            
            public override System.Drawing.Color ForeColor { get { return Parent == null ? base.ForeColor : Parent.ForeColor; } set { Parent.ForeColor = value;}}

            public List<Item> Items = new List<Item>();
            public int _ListStart = 0;

            public int ListStart { 
            get { return _ListStart; }
            set {
                // Clamps the scroll offset: it is 0 when the value is negative, the list is empty
                // or all rows fit; otherwise it is at most lastBottom - Height. With Height 200
                // and rows ending at 500, setting 400 gives 300.
                if ( value < 0 || Items.Count == 0 || Height > Items[Items.Count - 1].Bottom)
                    _ListStart = 0;
                else
                if ( value + Height > Items[Items.Count-1].Bottom)
                    _ListStart = Items[Items.Count-1].Bottom - Height;
                else
                    _ListStart = value;
            
            }}

            /// <summary>
            /// Double-buffered painting: rows are drawn into an off-screen bitmap, which is copied
            /// to the screen once. Any drawing exception is swallowed, and the buffer is disposed
            /// either way.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Bitmap buffer = new Bitmap(Width, Height);
                try
                {
                    Graphics g = Graphics.FromImage(buffer);
                    g.Clear(Parent.BackColor);
                    int y = 0;
                    foreach(Item item in Items)
                    {
                        // Top is assigned for every row, even rows off screen, because hit-testing
                        // and the ListStart clamp read Top and Bottom.
                        item.Top = y;
                        // Only rows that overlap the visible band [ListStart, ListStart + Height)
                        // are painted.
                        if (y - ListStart < Height && ( y - ListStart + item.Height ) > 0 )
                        {
                            item.Parent = this;
                            item.Paint(ListStart, false, g);
                        }
                        y = item.Bottom;
                    }
                    e.Graphics.DrawImage(buffer, 0, 0);
                    g.Dispose();
                }catch(Exception){}
                buffer.Dispose();
            }

            /// <summary>
            /// Finds the row under the pointer by converting its screen Y into list space; the
            /// strict comparisons mean a tap exactly on a divider line matches no row.
            /// </summary>
            Item GetItem(MouseEventArgs e)
            {
                foreach(Item item in Items)
                    if ( e.Y > item.Top - ListStart && e.Y < item.Bottom - ListStart)
                        return item;
                return null;
            }

            /// <summary>
            /// A release that was not a drag counts as a tap on the row, with the point converted
            /// to row-relative coordinates. After a drag, the list keeps moving by itself.
            /// </summary>
            protected override void OnMouseUp(MouseEventArgs e)
            {
                mousedown = false;
                if (!scrolling)
                {
                    Item item = GetItem(e);
                    if (item != null)
                        item.Click(new Point(e.X,e.Y - item.Top + ListStart));
                    Refresh();
                }
                else
                {
                    int sign = Math.Sign(speed);
                    // The fling starts at five times the last drag speed and is divided by 1.2
                    // every 30ms until it drops below 1. A speed of 2 gives steps of about 8, 6,
                    // 5, 4 pixels and so on. ListStart clamping stops it at either end.
                    speed = Math.Abs(speed) * 5;
                    while(!mousedown && speed != 0)
                    {
                        speed/=1.2;
                        ListStart+=(int)(sign*speed);
                        if (speed < 1) speed = 0;
                        Refresh();
                        Thread.Sleep(30);
                        // Pumping messages lets a new press set mousedown, which ends the fling at
                        // once.
                        Application.DoEvents();
                    }
                    scrolling = false;
                    if ( !mousedown) Refresh();
                }
                base.OnMouseUp (e);
            }

            /// <summary>
            /// Y of the press, and after that of the last drag step; each move scrolls by the
            /// difference from it.
            /// </summary>
            private int YInit = 0;
            
            protected override void OnMouseDown(MouseEventArgs e)
            {
                LastItem = GetItem(e);
                mousedown = true;
                YInit = e.Y;
                base.OnMouseDown (e);
            }

            double anttime = 0;
            double speed = 0;
            double acumulativespeed = 0;
            bool scrolling = false;
            bool mousedown = false;
            
            /// <summary>
            /// A drag counts only after the pointer is more than 10px from the press point; until
            /// then moves are ignored, so small jitter still counts as a tap.
            /// </summary>
            protected override void OnMouseMove(MouseEventArgs e)
            {
                if ( Math.Abs(YInit - e.Y) > 10)
                    scrolling = true;
                if ( !scrolling) return;
                // Elapsed time is measured in tens of milliseconds since the previous move, which
                // makes speed pixels per 10ms. On the first move anttime is 0, so t is large.
                double t = (Environment.TickCount - anttime)/10;
                anttime = Environment.TickCount;
                // A zero interval is skipped so the division below never uses 0.
                if ( t == 0) return;
                if ( YInit != e.Y || t > 10)
                {
                    speed = (double)(YInit - e.Y)/t ;
                    acumulativespeed = 0*speed + 0*acumulativespeed;
                    if ( Math.Sign(speed) != Math.Sign(acumulativespeed)) acumulativespeed = speed;
                    Refresh();
                }
                // Moving the finger up (smaller Y) increases ListStart, so the content follows the
                // finger.
                ListStart += YInit-e.Y;
                YInit = e.Y;
                base.OnMouseMove (e);
            }

            /// <summary>
            /// The list owns the preview bitmaps of its rows and frees them with itself.
            /// </summary>
            protected override void Dispose( bool disposing )
            {
                foreach(Item it in Items)
                {
                    if ( it.image != null)
                    {
                        it.image.Dispose();
                    }
                }
                base.Dispose (disposing);
            }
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
            this.menuItem1.Text = "Cancel";
            this.menuItem1.Click += menuItem1_Click;
            // 
            // menuItem2
            // 
            this.menuItem2.MenuItems.Add(this.menuItem3);
            this.menuItem2.MenuItems.Add(this.menuItem4);
            this.menuItem2.Text = "New";
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Direct Access";
            this.menuItem3.Click += menuItem3_Click;
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Contact Widget";
            this.menuItem4.Click += menuItem4_Click;
            // 
            // WidgetManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = mainMenu1;
            this.MinimizeBox = false;
            this.Name = "WidgetManager";
            this.Text = "Widget Manager";
            this.Load += new System.EventHandler(this.WidgetManager_Load);
            this.Closed += new System.EventHandler(this.WidgetManager_Closed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Folder next to the running assembly; each subfolder of it is one widget, and the folder
        /// name is the widget's identifier.
        /// </summary>
        public static String WidgetsPath 
        {
            get
            {
                String ret = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                ret += "\\Widgets\\";
                return ret;
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Comma-separated names of the ticked widget folders, passed in and read back by the
        /// caller.
        /// </summary>
        public string Value = "";
        public delegate void ClickListener(string widget);
        /// <summary>
        /// Raised with the folder name when a row's settings icon is tapped.
        /// </summary>
        public event ClickListener ConfigLauncher;
        
        /// <summary>
        /// minHeight is static and reset here before any row is measured; it is doubled when the
        /// smaller screen side is over 320px.
        /// </summary>
        public WidgetManager(String value)
        {
            minHeight = _checked.Height + 2;
            if ( Math.Min(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height) > 320)
                minHeight *= 2;
            
            // OK is the default result, so any close other than the Cancel menu reports OK.
            this.DialogResult = DialogResult.OK;
            if ( value != null) Value = value;
            InitializeComponent();
            lista = new Lista();
            lista.Dock = DockStyle.Fill;
            Controls.Add(lista);
        }

        private void WidgetManager_Load(object sender, EventArgs e)
        {
            // The list owns the previews of the rows it drops.
            foreach (Lista.Item item in lista.Items) if (item.image != null) item.image.Dispose();
            lista.Items.Clear();
            // Rebuilds the rows from disk, one per subfolder in the order the directory listing
            // returns them.
            string[] files = Directory.GetDirectories(WidgetsPath);
            for(int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                string imagemPath = file + "\\preview.jpg";
                Image image = null;
                if ( File.Exists(imagemPath))
                {
                    // The bytes are read in full first, so the preview file itself is not kept
                    // open while the bitmap lives and the folder can later be deleted.
                    image = new Bitmap(new MemoryStream(File.ReadAllBytes(imagemPath)));
                }
                Lista.Item item = new Lista.Item(new FileInfo(file).Name, image);
                // Binds to the Lista_Delete handler taking a Lista.Item, which deletes the
                // widget.
                item.DeleteClicked += Lista_Delete;
                item.ConfigClicked += Lista_Configure;
                lista.Items.Add(item);
            }
            // Ticks are restored from Value, because the rows were just recreated unticked.
            UpdateSelected();
        }
        public void UpdateSelected()
        {
            foreach (Lista.Item node in lista.Items)
            {
                // Commas are added around both sides so only whole names match: with Value "a,bc",
                // the row "b" is not ticked.
                node.Selected = ("," + Value + ",").IndexOf("," + node.text + ",") >= 0;
            }
        }
        /// <summary>
        /// Joins ticked names in list order and removes the trailing comma; when nothing is ticked,
        /// Value ends up empty.
        /// </summary>
        public void UpdateValue()
        {
            Value = "";
            foreach (Lista.Item item in lista.Items)
            {
                if (item.Selected)
                {
                    this.Value += item.text + ",";
                }
            }
            if (Value.Length > 0) Value = Value.Substring(0, Value.Length - 1);
        }

        /// <summary>
        /// Value is rebuilt from the rows before the list and its previews are disposed.
        /// </summary>
        private void WidgetManager_Closed(object sender, EventArgs e)
        {
            UpdateValue();
            lista.Dispose();
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Turns an app chosen from all categories into a shortcut widget named "Widget" plus the
        /// app name: a panel holding the app's icon element, with a MouseDown script that sets
        /// MoveLock.
        /// </summary>
        private void menuItem3_Click(object sender, EventArgs e)
        {
            AppChooser appC = new AppChooser("all");
            appC.ShowDialog();
            if (appC.Result != null && appC.DialogResult == DialogResult.OK)
            {
                XmlDocument doc = new XmlDocument();
                XmlNode decl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                doc.AppendChild(decl);
                // Width and height 0 leave out size attributes, so the widget keeps its default
                // size.
                XmlElement ich = appC.Result.GetXML(doc, 0, 0);
                ich.SetAttribute("showtext", "true");
                // The app name sits inside an attribute value, so it is escaped here.
                ich.InnerXml = @"<event type=""MouseDown""><action execute="":Script"" parameters=""Widget" +  System.Security.SecurityElement.Escape(appC.Result.GetName()) + @":Set(MoveLock,true)""/></event>";
                XmlElement panel = doc.CreateElement("panel");
                panel.AppendChild(ich);
                doc.AppendChild(panel);
                panel.SetAttribute("name", "Widget" +appC.Result.GetName());
                // An existing folder of the same name is reused and its widget.xml overwritten.
                Directory.CreateDirectory(WidgetsPath + "\\" + appC.Result.GetName());
                doc.Save(WidgetsPath + "\\"  + appC.Result.GetName() + "\\widget.xml");
                WidgetManager_Load(null, null);
            }
        }

        /// <summary>
        /// After the user confirms, removes the widget folder and everything in it, then reloads
        /// the rows from disk.
        /// </summary>
        private void Lista_Delete(Lista.Item sender)
        {
            if (sender != null)
            {
                DialogResult result = MessageBox.Show("Do you want to permanently remove the widget " + sender.text + "?", "Delete widget", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (DialogResult.Yes == result)
                {
                    sender.Selected = false;
                    new DirectoryInfo(WidgetsPath + "\\" + sender.text).Delete(true);
                    WidgetManager_Load(null, null);
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Settings are not handled here; the folder name is handed to whoever subscribed to
        /// ConfigLauncher.
        /// </summary>
        private void Lista_Configure(ThrottleLibrary.Conf.WidgetManager.Lista.Item sender)
        {
            if ( sender != null)
            {
                if ( ConfigLauncher != null)
                {
                    ConfigLauncher(sender.text);
                }
            }
        }

        /// <summary>
        /// Crops the contact picture to the target aspect ratio and scales it to Width x Height.
        /// With a 100x120 target (ratio 0.833), a 300x300 picture uses the centred band
        /// (25,0,250,300). A 200x400 picture uses (0,53,200,240), with the crop placed one third of
        /// the way down. Returns null when the contact has no picture.
        /// </summary>
        private Image GetThumbNail(Microsoft.WindowsMobile.PocketOutlook.Contact c, int Width, int Height)
        {
            Image thumbnail = null;
            Image img = c.Picture;
            if (img != null)
            {
                thumbnail = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                Rectangle dest = new Rectangle(0, 0, Width, Height);
                float RES = (((float)Width) / ((float)Height));
                Rectangle origem;
                if (RES >= ((float)img.Width) / ((float)img.Height))
                {
                    origem = new Rectangle(0, (img.Height - (int)(img.Width / RES)) / 3, img.Width, (int)(img.Width / RES));
                }
                else
                {
                    origem = new Rectangle((img.Width - (int)(img.Height * RES)) / 2, 0, (int)(img.Height * RES), img.Height);
                }
                try
                {
                    Graphics g = Graphics.FromImage(thumbnail);
                    g.DrawImage(img, dest, origem, GraphicsUnit.Pixel);
                    g.Dispose();
                }
                
                catch (Exception e)
                {
                    Debug.WriteLine("" + e, "Exception");
                }
                // The picture taken from the contact is disposed here, whether or not drawing
                // succeeded.
                img.Dispose();
            }
            return thumbnail;
        }

        /// <summary>
        /// Creates a contact widget: the user picks a contact, then a phone number on it, and gets
        /// a folder with a 100x120 picture, a small preview and a widget.xml whose tap calls that
        /// number.
        /// </summary>
        private void menuItem4_Click(object sender, EventArgs e)
        {
            Microsoft.WindowsMobile.Forms.ChooseContactDialog dlg = new Microsoft.WindowsMobile.Forms.ChooseContactDialog();
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // The second dialog asks only for a phone property, so SelectedPropertyValue holds
                // the chosen number.
                dlg.ChoosePropertyOnly = true;
                dlg.RequiredProperties = new[] { Microsoft.WindowsMobile.PocketOutlook.ContactProperty.AllPhone };
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Microsoft.WindowsMobile.PocketOutlook.Contact contact = dlg.SelectedContact;
                    Image img = contact.Picture;
                    if (img  == null)
                    {
                        MessageBox.Show("Contact picture is mandatory to create a widget...");
                        return;
                    }
                    // The picture is loaded here only to confirm that it exists; GetThumbNail
                    // reads it again.
                    img.Dispose();
                    string key = dlg.SelectedPropertyValue;
                    string nome = contact.ToString() + "-" + key;
                    // Commas would break the comma-separated Value, which UpdateSelected matches
                    // by splitting on commas, so they are replaced in the folder name.
                    nome = nome.Replace(',','_');
                    Directory.CreateDirectory(WidgetsPath + "\\Contact-" + nome);
                    img = GetThumbNail(contact, 100, 120);
                    using (Stream s = File.Create(WidgetsPath + "\\Contact-" + nome + "\\img.png")) img.Save(s, System.Drawing.Imaging.ImageFormat.Png);
                    img.Dispose();
                    // The preview is about 20x30 so it fits in a list row; it is written in PNG
                    // format under the name preview.jpg that WidgetManager_Load looks for.
                    img = GetThumbNail(contact, 20, 30);
                    using (Stream s = File.Create(WidgetsPath + "\\Contact-" + nome + "\\preview.jpg")) img.Save(s, System.Drawing.Imaging.ImageFormat.Png);
                    img.Dispose();
                    XmlDocument doc = new XmlDocument();
                    XmlNode decl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                    doc.AppendChild(decl);
                    XmlElement panel = doc.CreateElement("panel");
                    panel.SetAttribute("name", "Contact-" + nome);
                    doc.AppendChild(panel);
                    String xml = "";
                    // Names and numbers go into attributes, so their markup characters are escaped.
                    string name = System.Security.SecurityElement.Escape(contact.ToString()), escaped = System.Security.SecurityElement.Escape(nome);
                    // The picture path is written relative to the #$THROTTLE# marker, not as an
                    // absolute path, and the visible label is the contact's display text.
                    xml += @"<icon name=""" + name + @""" path=""#$THROTTLE#\Widgets\" + @"Contact-" + escaped + @"\img.png"" showtext=""true"" height=""60"">";
                    xml += @"<event type=""MouseDown""><action execute="":Script"" parameters=""Contact-" + escaped + @":Set(MoveLock,true)"" /></event>";
                    // Tapping the widget runs :Call with the chosen phone number, escaped for the
                    // attribute.
                    xml += @"<event type=""Click""><action execute="":Call"" parameters=""" + System.Security.SecurityElement.Escape(key) + @""" /></event>";
                    xml += @"</icon>";
                    panel.InnerXml = xml;
                    doc.Save(WidgetsPath + "\\" + "Contact-" + nome + @"\widget.xml");
                    WidgetManager_Load(null, null);
                }
            }
        }
    }
}
