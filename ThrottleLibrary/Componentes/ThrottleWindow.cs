/*
 * Turns a setup's XML into a scaled, interactive launcher screen. The constructor clones the root,
 * substitutes its variables, and collects the panels: widget lists become extra panels and plug-in
 * rows become child controls of the window. Paint redraws every panel into an off-screen bitmap
 * and rebuilds the list of pressable targets as it goes. Mouse and key handlers hit-test against
 * that list, run icon events or start processes, and repaint. The panel elements are shared state
 * that Script and dragging edit in place, alongside the cached registry texts, the last targets
 * and the keyboard selection. After Close, no further repaint or update happens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ThrottleLauncher.PluginFrameWork;
using ThrottleLibrary.Componentes.AppDB;
using ThrottleLibrary.Conf;
using ThrottleLibrary.Util;
using ThrottleLibrary.Util.Images;

namespace ThrottleLibrary.Componentes
{
    /// <summary>
    /// Draws a setup's panels and their items (icons, texts, app lists, widgets, plug-in rows) and
    /// runs the actions that taps and keys set off. Coordinates are the setup's, times scale.
    /// </summary>
    public class ThrottleWindow
    {
        /// <summary>
        /// Side of one app-list cell in setup units: each column and each row of a list advances by
        /// this much before scaling.
        /// </summary>
        private const int CELL = 48;

        /// <summary>
        /// Something that can be pressed: an icon or a cell of an app list.
        /// </summary>
        private class Target
        {
            /// <summary>
            /// In window pixels, already multiplied by scale, so it compares directly with mouse
            /// points.
            /// </summary>
            public Rectangle Bounds;
            /// <summary>
            /// Set only for icon items; RunEvent reads its event children and Click falls back to
            /// its exec and params.
            /// </summary>
            public XmlElement Icon;
            /// <summary>
            /// Set only for app-list cells; Click starts the app directly and RunEvent ignores such
            /// targets.
            /// </summary>
            public App App;
        }

        private ThrottleWindowListener listener;
        private Config config;
        private int scale;
        private PluginsPool pool;
        /// <summary>
        /// Drawing order. A widget's panels are added while its host panel is being scanned, so
        /// they follow that host and precede later top-level panels.
        /// </summary>
        private List<XmlElement> panels = new List<XmlElement>();
        /// <summary>
        /// Registry-backed text items and their last read value; PaintText draws this cache and
        /// UpdateItems refreshes it.
        /// </summary>
        private Dictionary<XmlElement, string> texts = new Dictionary<XmlElement, string>();
        /// <summary>
        /// Filled in paint order by the last Paint, so hit tests match what is on screen.
        /// </summary>
        private List<Target> targets = new List<Target>();
        /// <summary>
        /// The target under the current press, from MouseDown or Enter; MouseUp clears it.
        /// </summary>
        private Target pressed = null;
        /// <summary>
        /// Keyboard selection as an index into targets; -1 means none.
        /// </summary>
        private int selected = -1;
        /// <summary>
        /// down is where the press began, for the click distance test; last is the previous pointer
        /// point, for drag deltas.
        /// </summary>
        private Point down, last;
        /// <summary>
        /// Set by Close; Repaint and UpdateItems do nothing once it is true.
        /// </summary>
        private bool closed = false;

        public ThrottleWindow(ThrottleWindowListener listener, XmlElement root, Config config, int scale, PluginsPool pool)
        {
            this.listener = listener;
            this.config = config;
            this.scale = scale;
            this.pool = pool;
            // Variables are replaced once, in a copy, before any widget joins its own variables.
            root = (XmlElement)root.CloneNode(true);
            Replace(root);
            // GetElementsByTagName searches all depths, so nested panel elements are collected
            // too, in document order.
            foreach (XmlElement panel in root.GetElementsByTagName("panel"))
                AddPanel(panel);
            // Each catalogue change reloads the catalogue and repaints through AppsChanged.
            AppDB.AppDB.GetInstance().Changed += new AppDB.AppDB.AppDBChangedEventHandler(AppsChanged);
        }

        /// <summary>
        /// The catalogue was written: the app lists are built anew from it.
        /// </summary>
        private void AppsChanged()
        {
            // Reloading before the repaint lets PaintAppList's GetCategory see the newly written
            // data.
            AppDB.AppDB.GetInstance().load();
            Repaint();
        }

        /// <summary>
        /// Substitutes variables in place, in every attribute of the element and of all its
        /// descendant elements; text nodes are left as they are.
        /// </summary>
        private static void Replace(XmlElement element)
        {
            foreach (XmlAttribute attribute in element.Attributes)
                attribute.Value = Config.Replace(attribute.Value);
            foreach (XmlNode child in element.ChildNodes)
                if (child is XmlElement) Replace((XmlElement)child);
        }

        /// <summary>
        /// A missing or empty attribute gives def. A non-numeric value throws FormatException,
        /// which Paint and AddWidgets catch per item.
        /// </summary>
        private static int Int(XmlElement element, string name, int def)
        {
            string value = element.GetAttribute(name);
            return value.Length > 0 ? Int32.Parse(value) : def;
        }

        /// <summary>
        /// Registry texts, widgets and plug-in rows are set up once here, at load. Icons, plain
        /// texts and app lists are only read later, by Paint.
        /// </summary>
        private void AddPanel(XmlElement panel)
        {
            panels.Add(panel);
            foreach (XmlNode node in panel.ChildNodes)
            {
                XmlElement item = node as XmlElement;
                if (item == null) continue;
                if (item.Name == "text" && item.HasAttribute("registry"))
                    texts[item] = RegHelper.readKey(item.GetAttribute("registry")).ToString();
                else if (item.Name == "widgets")
                    AddWidgets(panel, item);
                else if (item.Name == "plugin")
                    AddRow(panel, item);
            }
        }

        /// <summary>
        /// The panel of each widget named in the variable, one below the other.
        /// </summary>
        private void AddWidgets(XmlElement panel, XmlElement item)
        {
            // The widgets' origin in setup units: the panel's position plus the item's offset.
            int x = Int(panel, "x", 0) + Int(item, "x", 0);
            int y = Int(panel, "y", 0) + Int(item, "y", 0);
            // Wrapping the var name as #$name# and replacing it yields the variable's value, a
            // comma list of widget folders. If the variable is unknown, the literal text stays and
            // is used as a folder name; loading it fails and the catch skips it.
            foreach (string name in Config.Replace("#$" + item.GetAttribute("var") + "#").Split(','))
            {
                string folder = WidgetManager.WidgetsPath + name;
                try
                {
                    // config.xml is optional, but when present its variables must join the shared
                    // table before widget.xml is substituted.
                    if (File.Exists(folder + "\\config.xml"))
                    {
                        XmlDocument conf = new XmlDocument();
                        conf.Load(folder + "\\config.xml");
                        XmlDocument vars = new XmlDocument();
                        if (File.Exists(folder + "\\vars.xml")) vars.Load(folder + "\\vars.xml");
                        // The Config object is dropped. Building it is what writes THROTTLE, SETUP
                        // (now this widget's folder) and the widget's vars into the shared table.
                        new Config(conf.GetElementsByTagName("configuration")[0], vars, folder);
                    }
                    XmlDocument doc = new XmlDocument();
                    // widget.xml is required. If it is missing, Load throws, this widget is
                    // skipped and y does not advance.
                    doc.Load(folder + "\\widget.xml");
                    XmlElement widget = doc.DocumentElement;
                    // This substitution already sees the widget's own variables, added just above.
                    Replace(widget);
                    // The computed position replaces any x and y in widget.xml.
                    widget.SetAttribute("x", "" + x);
                    widget.SetAttribute("y", "" + y);
                    // The widget root is treated as a panel, so its own widgets and plugin
                    // children are set up recursively.
                    AddPanel(widget);
                    // Widgets stack downwards. With y at 100 and heights 40 then 60, they sit at
                    // 100 and 140. A widget with no height leaves the next one at the same y.
                    y += Int(widget, "height", 0);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("" + e, "Exception");
                }
            }
        }

        /// <summary>
        /// Places the row plug-in the pool made for this element, then starts it.
        /// </summary>
        private void AddRow(XmlElement panel, XmlElement item)
        {
            // No row means the pool did not load it or it is not a RowPlugin; nothing is placed.
            RowPlugin row = pool.GetRow(item.GetAttribute("name"));
            if (row == null) return;
            int y = Int(panel, "y", 0) + Int(item, "y", 0);
            // The row gets the skin and its scaled top, so it can draw the matching slice of
            // background behind itself.
            row.SetParent(new PluginRow(config.skin, y * scale));
            // x and y come from panel plus item, width from the panel and height from the item. At
            // scale 2, panel (10,20,width 100) and item (y 5, height 30) give Bounds
            // (20,50,200,60).
            row.Bounds = new Rectangle((Int(panel, "x", 0) + Int(item, "x", 0)) * scale, y * scale,
                Int(panel, "width", 0) * scale, Int(item, "height", 0) * scale);
            Control.FromHandle(pool.Handle).Controls.Add(row);
            // Init runs last, after parent, bounds and control parent are set. It receives the
            // variable-replaced attributes the pool collected.
            row.Init(pool.GetArguments(item.GetAttribute("name")));
        }

        /// <summary>
        /// Draws with a fresh Graphics from the listener, because Paint disposes the one it
        /// receives. Row plug-ins are then invalidated so they redraw over the new background.
        /// </summary>
        private void Repaint()
        {
            if (closed) return;
            Paint(listener.GetGraphics());
            foreach (RowPlugin row in pool.Rows) row.Invalidate();
        }

        public void Paint(GraphicsWrapper gw)
        {
            Point size = listener.GetSize();
            List<Target> found = new List<Target>();
            // Math.Max keeps the bitmap at least 1×1, since Bitmap rejects a zero width or height.
            using (Bitmap buffer = new Bitmap(Math.Max(size.X, 1), Math.Max(size.Y, 1)))
            {
                using (Graphics g = Graphics.FromImage(buffer))
                {
                    // Background first, then panels in list order, so later panels draw over
                    // earlier ones.
                    listener.FillBackground(new GraphicsWrapper(g), new Rectangle(0, 0, size.X, size.Y));
                    foreach (XmlElement panel in panels)
                    {
                        int px = Int(panel, "x", 0), py = Int(panel, "y", 0);
                        foreach (XmlNode node in panel.ChildNodes)
                        {
                            XmlElement item = node as XmlElement;
                            if (item == null) continue;
                            // A bad item, such as an unparsable number or a missing image, is
                            // logged and skipped alone; the rest still paint.
                            try
                            {
                                if (item.Name == "icon") PaintIcon(g, item, px, py, found);
                                else if (item.Name == "text") PaintText(g, item, px, py);
                                else if (item.Name == "applist") PaintAppList(g, item, px, py, found);
                            }
                            catch (Exception e)
                            {
                                Debug.WriteLine("" + e, "Exception");
                            }
                        }
                    }
                    // Targets are swapped in only after a full paint, so hit tests never see a
                    // half-built list.
                    targets = found;
                    // Clamps the selection when fewer targets were drawn; with none it becomes -1.
                    if (selected >= targets.Count) selected = targets.Count - 1;
                    if (selected >= 0)
                        using (Pen pen = new Pen(config.skin.foreColor, 2))
                            g.DrawRectangle(pen, targets[selected].Bounds);
                }
                // The frame is built off-screen and copied in one draw, so a partly painted screen
                // is never shown.
                gw.g.DrawImage(buffer, 0, 0);
            }
            // Paint disposes the wrapped Graphics, so every call needs a fresh wrapper.
            gw.g.Dispose();
        }

        private Font GetFont(XmlElement item)
        {
            // size is in setup units (default 10) and is scaled to pixels. The caller owns and
            // disposes the Font.
            return new Font(FontFamily.GenericSansSerif, Int(item, "size", 10) * scale, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// A non-empty path is drawn as a ThrottleImage on the device context; otherwise the shell
        /// icon is drawn. The finally releases the HDC even if Draw throws, so the Graphics can be
        /// used again.
        /// </summary>
        private void DrawImage(Graphics g, string path, Icon icon, Rectangle r)
        {
            if (path != null && path.Length > 0)
            {
                IntPtr hdc = g.GetHdc();
                try
                {
                    ImageFactory.GetInstance(path).Draw(hdc, r.X, r.Y, r.Width, r.Height);
                }
                finally
                {
                    g.ReleaseHdc(hdc);
                }
            }
            else
            {
                g.DrawIcon(icon, r);
            }
        }

        private void PaintIcon(Graphics g, XmlElement item, int px, int py, List<Target> found)
        {
            string path = item.GetAttribute("path");
            string exec = item.GetAttribute("exec");
            // With no path, the catalogue's icon for the exec is used. A failed lookup is treated
            // as no icon.
            if (path.Length == 0)
            {
                try
                {
                    path = AppDB.AppDB.GetInstance().GetIconForExecutable(exec);
                }
                catch (Exception)
                {
                    path = null;
                }
            }
            // A 32×32 default, used for the shell icon when there is no image file.
            int width = 32, height = 32;
            if (path != null && path.Length > 0)
            {
                // The image's own size applies unless the item's width or height overrides it.
                ThrottleImage image = ImageFactory.GetInstance(path);
                width = image.Width;
                height = image.Height;
            }
            Rectangle r = new Rectangle((px + Int(item, "x", 0)) * scale, (py + Int(item, "y", 0)) * scale,
                Int(item, "width", width) * scale, Int(item, "height", height) * scale);
            DrawImage(g, path, path == null || path.Length == 0 ? ShellIcon.GetLargeIcon(exec) : null, r);
            if (item.GetAttribute("showtext") == "true")
                DrawCaption(g, item.GetAttribute("name"), GetFont(item), r);
            // Every drawn icon becomes a target, even one with no exec and no events.
            Target target = new Target();
            target.Bounds = r;
            target.Icon = item;
            found.Add(target);
        }

        private void DrawCaption(Graphics g, string text, Font font, Rectangle r)
        {
            // Takes ownership of the font and disposes it, so callers pass a new Font. The text is
            // centred on r and hangs below it: with r 64 wide and text 40 wide, it starts 12 px
            // right of r.X.
            using (font)
            using (Brush brush = new SolidBrush(config.skin.foreColor))
            {
                SizeF s = g.MeasureString(text, font);
                g.DrawString(text, font, brush, r.X + (r.Width - s.Width) / 2, r.Bottom);
            }
        }

        private void PaintText(Graphics g, XmlElement item, int px, int py)
        {
            // Registry texts use the cached value from AddPanel or UpdateItems. Text items never
            // become targets.
            string text = item.HasAttribute("registry") ? texts[item] : item.GetAttribute("value");
            Color color = item.HasAttribute("color") ? Config.ParseColor(item.GetAttribute("color")) : config.skin.foreColor;
            using (Font font = GetFont(item))
            using (Brush brush = new SolidBrush(color))
                g.DrawString(text, font, brush, (px + Int(item, "x", 0)) * scale, (py + Int(item, "y", 0)) * scale);
        }

        /// <summary>
        /// The used apps of the category, in a grid of cells across the list's width.
        /// </summary>
        private void PaintAppList(Graphics g, XmlElement item, int px, int py, List<Target> found)
        {
            // An unknown category draws nothing and adds no targets.
            Category category = AppDB.AppDB.GetInstance().GetCategory(item.GetAttribute("category"));
            if (category == null) return;
            ArrayList apps = new ArrayList();
            foreach (object o in category.apps.Values)
                if (o is App && ((App)o).Used) apps.Add(o);
            // ArrayList.Sort uses App's own comparison; this order decides which cell each app
            // takes.
            apps.Sort();
            // One column per whole CELL of width, at least one: a width of 150 gives 3 columns,
            // and 30 gives 1.
            int columns = Math.Max(Int(item, "width", CELL) / CELL, 1);
            int x = px + Int(item, "x", 0), y = py + Int(item, "y", 0);
            for (int i = 0; i < apps.Count; i++)
            {
                App app = (App)apps[i];
                // App i goes to column i % columns and row i / columns. With 3 columns, i = 4
                // lands at offset (48,48) before scaling.
                Rectangle cell = new Rectangle((x + i % columns * CELL) * scale, (y + i / columns * CELL) * scale, CELL * scale, CELL * scale);
                // A 32-wide icon set 8 units in from the left of the 48-wide cell, at its top; the
                // caption goes below it.
                Rectangle r = new Rectangle(cell.X + 8 * scale, cell.Y, 32 * scale, 32 * scale);
                DrawImage(g, app.GetIcon(), app.GetIcon() == null || app.GetIcon().Length == 0 ? ShellIcon.GetLargeIcon(app.GetExec()) : null, r);
                DrawCaption(g, app.ToString(), new Font(FontFamily.GenericSansSerif, 9 * scale, GraphicsUnit.Pixel), r);
                Target target = new Target();
                // The whole cell is the hit area, not only the icon.
                target.Bounds = cell;
                target.App = app;
                found.Add(target);
            }
        }

        /// <summary>
        /// Searches from the end so that the target drawn last, and therefore on top, wins where
        /// targets overlap.
        /// </summary>
        private Target TargetAt(Point p)
        {
            for (int i = targets.Count - 1; i >= 0; i--)
                if (targets[i].Bounds.Contains(p)) return targets[i];
            return null;
        }

        /// <summary>
        /// Runs the actions of the icon's events of this type; false when it has none.
        /// </summary>
        private bool RunEvent(Target target, string type)
        {
            if (target.Icon == null) return false;
            bool any = false;
            foreach (XmlNode node in target.Icon.ChildNodes)
            {
                XmlElement ev = node as XmlElement;
                // Only direct event children of the matching type count. Several matching events
                // all run, in document order.
                if (ev == null || ev.Name != "event" || ev.GetAttribute("type") != type) continue;
                // Set even if the event holds no actions, which still stops Click from starting
                // the icon's exec.
                any = true;
                foreach (XmlNode action in ev.ChildNodes)
                    if (action is XmlElement && action.Name == "action") RunAction((XmlElement)action);
            }
            return any;
        }

        /// <summary>
        /// An app cell starts its exec; an icon runs its Click events, or else starts its exec
        /// attribute. Start failures are logged.
        /// </summary>
        private void Click(Target target)
        {
            try
            {
                if (target.App != null)
                    Process.Start(target.App.GetExec(), target.App.GetParams());
                else if (!RunEvent(target, "Click"))
                    Process.Start(target.Icon.GetAttribute("exec"), target.Icon.GetAttribute("params"));
            }
            catch (Exception e)
            {
                Debug.WriteLine("" + e, "Exception");
            }
        }

        private void RunAction(XmlElement action)
        {
            string execute = action.GetAttribute("execute");
            string parameters = action.GetAttribute("parameters");
            try
            {
                // Names starting with ':' are built-ins. For :Call, parameters are passed as the
                // number to dial.
                if (execute == ":Call")
                    PlatformAPIs.tapiRequestMakeCall(parameters, null, null, null);
                else if (execute == ":Close")
                    listener.Close();
                else if (execute == ":Minimize")
                    listener.minimize();
                else if (execute == ":Script")
                    Script(parameters);
                else if (execute == ":Apps2Cat")
                    new AplicacionesAppACategoria(parameters).ShowDialog();
                else
                {
                    // Any other execute value first names a plug-in, which receives every
                    // attribute of the action, execute and parameters included. If no plug-in has
                    // that name, it is started as a program.
                    Dictionary<string, string> arguments = new Dictionary<string, string>();
                    foreach (XmlAttribute attribute in action.Attributes)
                        arguments[attribute.Name] = attribute.Value;
                    if (!pool.SendMessage(execute, arguments))
                        Process.Start(execute, parameters);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("" + e, "Exception");
            }
        }

        /// <summary>
        /// "Name:Set(Attr,Value)" sets an attribute of the panel or item of that name.
        /// </summary>
        private void Script(string script)
        {
            // "Panel1:Set(x,20)" gives name "Panel1"; skipping the 5 characters of ":Set(" leaves
            // "x,20)", which becomes ["x","20"]. Without ":Set(", IndexOf returns -1, Substring
            // throws, and RunAction's catch logs it.
            string name = script.Substring(0, script.IndexOf(":Set("));
            string[] set = script.Substring(name.Length + 5).TrimEnd(')').Split(',');
            // Every panel, and every direct child of a panel, with that name is changed, not just
            // the first.
            foreach (XmlElement panel in panels)
            {
                if (panel.GetAttribute("name") == name) panel.SetAttribute(set[0], set[1]);
                foreach (XmlNode node in panel.ChildNodes)
                    if (node is XmlElement && ((XmlElement)node).GetAttribute("name") == name)
                        ((XmlElement)node).SetAttribute(set[0], set[1]);
            }
            Repaint();
        }

        /// <summary>
        /// Hit-tests against the targets of the last paint and runs the icon's MouseDown events.
        /// </summary>
        public void MouseDown(Point p)
        {
            down = last = p;
            pressed = TargetAt(p);
            if (pressed != null) RunEvent(pressed, "MouseDown");
        }

        /// <summary>
        /// Only panels whose MoveLock is "true" follow the pointer; a Script action such as
        /// Name:Set(MoveLock,true) can set it. The pixel delta is divided by scale, so at scale 2 a
        /// 5 px move shifts 2 units and the extra pixel is dropped, since last moves on anyway.
        /// </summary>
        public void MouseMove(Point p)
        {
            bool moved = false;
            foreach (XmlElement panel in panels)
            {
                if (panel.GetAttribute("MoveLock") != "true") continue;
                panel.SetAttribute("x", "" + (Int(panel, "x", 0) + (p.X - last.X) / scale));
                panel.SetAttribute("y", "" + (Int(panel, "y", 0) + (p.Y - last.Y) / scale));
                moved = true;
            }
            last = p;
            if (moved) Repaint();
        }

        /// <summary>
        /// MouseUp events run wherever the release happens. A click needs the release inside the
        /// bounds and under 10 px of travel: down (100,100) and up (104,103) gives 7, so it clicks.
        /// </summary>
        public void MouseUp(Point p)
        {
            Target target = pressed;
            pressed = null;
            if (target != null)
            {
                RunEvent(target, "MouseUp");
                if (target.Bounds.Contains(p) && Math.Abs(p.X - down.X) + Math.Abs(p.Y - down.Y) < 10)
                    Click(target);
            }
            // Ends any drag: each panel that has MoveLock is set back to "false".
            foreach (XmlElement panel in panels)
                if (panel.HasAttribute("MoveLock")) panel.SetAttribute("MoveLock", "false");
            Repaint();
        }

        /// <summary>
        /// Arrows cycle through the targets in paint order and wrap around. From -1, Down or Right
        /// gives 0 and Up or Left gives the last target.
        /// </summary>
        public void KeyDown(Keys k)
        {
            if (targets.Count == 0) return;
            if (k == Keys.Up || k == Keys.Left)
                selected = selected <= 0 ? targets.Count - 1 : selected - 1;
            else if (k == Keys.Down || k == Keys.Right)
                selected = (selected + 1) % targets.Count;
            else if (k == Keys.Enter && selected >= 0)
            {
                // Enter acts as a press at the target's top-left corner. Rectangle.Contains
                // includes that corner, so KeyUp's MouseUp there counts as a click when the target
                // has a positive size.
                pressed = targets[selected];
                down = last = pressed.Bounds.Location;
                RunEvent(pressed, "MouseDown");
                // Returns without a repaint; the selection did not move.
                return;
            }
            Repaint();
        }

        public void KeyUp()
        {
            // Completes a press started by Enter or by the mouse. Nothing happens if no press is
            // pending.
            if (pressed != null) MouseUp(pressed.Bounds.Location);
        }

        public void GotFocus()
        {
            // Row plug-ins are child controls, so they are shown only while the window has focus.
            foreach (RowPlugin row in pool.Rows) row.Visible = true;
        }

        public void LostFocus()
        {
            foreach (RowPlugin row in pool.Rows) row.Visible = false;
        }

        public void Closing()
        {
            // Hides the rows while closing; Close then disposes them.
            foreach (RowPlugin row in pool.Rows) row.Visible = false;
        }

        public void Close()
        {
            // The flag is set before the rows are disposed, so later catalogue events and timers
            // no longer repaint.
            closed = true;
            foreach (RowPlugin row in pool.Rows) row.Dispose();
        }

        /// <summary>
        /// Rereads the catalogue and the registry texts; repaints when something changed.
        /// </summary>
        public void UpdateItems()
        {
            if (closed) return;
            AppDB.AppDB.GetInstance().UpdateChanges();
            bool changed = false;
            // Iterates over a copy of the keys, because writing texts[item] while enumerating
            // texts.Keys directly would invalidate the enumerator.
            foreach (XmlElement item in new List<XmlElement>(texts.Keys))
            {
                string value = RegHelper.readKey(item.GetAttribute("registry")).ToString();
                if (value != texts[item])
                {
                    texts[item] = value;
                    changed = true;
                }
            }
            // Repaints only when at least one registry value differs from the cache.
            if (changed) Repaint();
        }
    }
}
