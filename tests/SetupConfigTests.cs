/*
 * Drives SetupConfig and its WidgetManager through the real ThrottleConfig window, checking field
 * types, saving and widget handling against the files those forms write. OpenDefault reaches
 * Default's SetupConfig through the Standalone tab. Fields reads the form's private "fields" list,
 * keyed by control name. InManager opens the manager from the widgets field, runs a callback in
 * it, closes it and returns the field's new text. When and Answer are set up before the click that
 * opens the next form or message, so each test arranges its replies first and then acts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Controls;
using ThrottleLibrary;
using ThrottleLibrary.Conf;
using Xunit;
using static Tests.Dialogs;

namespace Tests
{
    /// <summary>SetupConfig and WidgetManager, opened as ThrottleConfig opens them.</summary>
    public class SetupConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own
        /// Installation, and Dispose releases it.
        /// </summary>
        readonly Installation installation = new Installation();
        /// <summary>
        /// Folder where the widget tests create widget directories and then check which ones exist.
        /// </summary>
        readonly string widgets = Path.Combine(Harness.Bin, "Widgets");

        public void Dispose()
        {
            installation.Dispose();
        }

        /// <summary>ThrottleConfig's Standalone tab, Default chosen, Config pressed.</summary>
        static SetupConfig OpenDefault()
        {
            var config = new global::ThrottleConfig.ThrottleConfig();
            config.Show();
            // Lets the window finish showing before its private controls are reached by name.
            Pump(200);
            // Index 1 is the Standalone tab, the second of Today, Standalone, Apps and About.
            Get<TabControl>(config, "tabControl1").SelectedIndex = 1;
            TLCatComboBox setups = Get<TLCatComboBox>(config, "MainSetup");
            Tap(setups);
            // Nodes[0] is the root node, and its children are the setups. First throws if there is
            // no "Default".
            setups.Tree.SelectedNode = setups.Tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Default");
            Get<Button>(config, "ConfigMain").PerformClick();
            Pump(200);
            // Last takes the most recently opened SetupConfig, the one that ConfigMain has just
            // opened.
            return Application.OpenForms.OfType<SetupConfig>().Last();
        }

        static Dictionary<string, TLTextBox> Fields(SetupConfig form)
        {
            // ToDictionary keys on each control's Name and would throw if two fields shared a
            // name.
            return Get<List<TLTextBox>>(form, "fields").ToDictionary(f => f.Name);
        }

        [Fact]
        public void FieldsHoldTheValuesAndSaveWritesThemForTheNextOpening()
        {
            SetupConfig form = OpenDefault();
            var fields = Fields(form);
            // Assert.Equal compares the keys as a sequence, so the order of the fields is checked
            // too.
            Assert.Equal(new[] { "title", "showclock", "size", "columns", "category", "wallpaper", "widgets", "phone" }, fields.Keys);
            Assert.IsType<TLCheckBox>(fields["showclock"]);
            Assert.IsType<TLNumber>(fields["size"]);
            Assert.IsType<TLListBox>(fields["columns"]);
            Assert.IsType<TLComboBox>(fields["category"]);
            Assert.IsType<TLPath>(fields["widgets"]);
            Assert.Equal("My home", fields["title"].Text);
            Assert.Equal("Games", fields["category"].Text);
            Assert.Equal("Hello", fields["widgets"].Text);
            // Every caption is drawn: Mono's Label draws nothing in a row lower than its font's line.
            foreach (TLTextBox field in fields.Values)
                using (Bitmap shot = new Bitmap(field.label1.Width, field.label1.Height))
                {
                    field.label1.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                    // Any pixel with brightness below 0.3 counts as drawn caption text. The
                    // field's name is the failure message.
                    Assert.True(Enumerable.Range(0, shot.Width * shot.Height).Any(i => shot.GetPixel(i % shot.Width, i / shot.Width).GetBrightness() < 0.3), field.Name);
                }

            // A list given its value before its items keeps it; a number saved with "." reads the
            // same in a culture with a decimal comma.
            TLListBox list = new TLListBox();
            // The value is set while the list is still empty. The items come afterwards.
            list.Text = "3,4";
            foreach (string value in new[] { "2", "3", "4" }) list.AddValue(value);
            Assert.Equal("3,4", list.Text);
            TLNumber number = new TLNumber { Precission = 10 };
            number.trackBar1.Maximum = 100;
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE reads "," as the decimal separator, so a culture-based parse of "2.5" would
            // misread it.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { number.Text = "2.5"; }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal(25, number.trackBar1.Value);

            fields["title"].Text = "Start";
            // menuItem1 saves the form. The test then reads the title back from Default's
            // vars.xml.
            Get<MenuItem>(form, "menuItem1").PerformClick();
            XmlDocument vars = new XmlDocument();
            vars.Load(Path.Combine(Harness.Bin, "setups", "Default", "vars.xml"));
            Assert.Equal("Start", ((XmlElement)vars.SelectSingleNode("/vars/var[@name='title']")).GetAttribute("value"));

            // A new SetupConfig built from the setup folder shows whether the saved value is read
            // on the next opening.
            form = new SetupConfig(Path.Combine(Harness.Bin, "setups", "Default"));
            Assert.Equal("Start", Fields(form)["title"].Text);
        }

        [Fact]
        public void MalformedConfigIsReportedWithItsLineNumber()
        {
            string broken = Path.Combine(Harness.Bin, "setups", "Broken");
            Directory.CreateDirectory(broken);
            File.WriteAllText(Path.Combine(broken, "config.xml"), "<throttle>\n<configuration>\n<var name='a'\n</throttle>");
            var config = new global::ThrottleConfig.ThrottleConfig();
            config.Show();
            Pump(200);
            TLCatComboBox setups = Get<TLCatComboBox>(config, "TodaySetup");
            Tap(setups);
            setups.Tree.SelectedNode = setups.Tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Broken");
            string message = null;
            // The reply is registered before the click so it can capture the error message text.
            Answer("OK", text => message = text);
            Get<Button>(config, "button1").PerformClick();
            Assert.Contains("Line number: 4", message);
        }

        static IList Rows(WidgetManager manager)
        {
            // Reads the Items list of the manager's private "lista" control.
            return Get<IList>(Get<Control>(manager, "lista"), "Items");
        }

        static object Row(WidgetManager manager, string name)
        {
            // Matches a row by its private "text". First throws when no row matches, so a missing
            // widget fails here.
            return Rows(manager).Cast<object>().First(r => Get<string>(r, "text") == name);
        }

        /// <summary>A tap on a row of the list at x (negative: from the right edge).</summary>
        static void TapRow(WidgetManager manager, string name, int x)
        {
            Control list = Get<Control>(manager, "lista");
            object row = Row(manager, name);
            // Subtracting _ListStart gives the row's top relative to the list's visible area, and
            // the tap lands at the row's vertical middle.
            int top = Get<int>(row, "Top") - Get<int>(list, "_ListStart");
            int height = (int)row.GetType().GetProperty("Height").GetValue(row);
            // A negative x counts from the right edge. On a 200-wide list, x = -10 taps at 190.
            Touch(list, x < 0 ? list.Width + x : x, top + height / 2);
        }

        /// <summary>Opens the widgets field's manager from SetupConfig, runs act in it and closes it.</summary>
        static string InManager(SetupConfig form, Action<WidgetManager> act)
        {
            TLPath field = (TLPath)Fields(form)["widgets"];
            // The handler is registered before the touch because the touch is what opens the
            // manager.
            When(f => f is WidgetManager, f =>
            {
                Pump(200);
                act((WidgetManager)f);
                f.Close();
            });
            // The touch lands 2 pixels inside the field's right edge, 5 pixels down.
            Touch(field, field.Width - 2, 5);
            // The field's text is read after the manager has closed, so it holds the ticked
            // widgets.
            return field.Text;
        }

        [Fact]
        public void WidgetManagerTicksConfiguresAndDeletesWidgets()
        {
            // Clock is created unticked and Old is created to be deleted. Hello already ticked in
            // Default.
            Directory.CreateDirectory(Path.Combine(widgets, "Clock"));
            Directory.CreateDirectory(Path.Combine(widgets, "Old"));
            SetupConfig form = OpenDefault();
            Form settings = null;
            string value = InManager(form, manager =>
            {
                Assert.True(Get<bool>(Row(manager, "Hello"), "Selected"));
                Assert.False(Get<bool>(Row(manager, "Clock"), "Selected"));
                // The "Yes" answers the confirmation raised by the tap on Old's delete icon.
                Answer("Yes");
                // Half the delete icon's width from the right edge taps the middle of that icon.
                TapRow(manager, "Old", -WidgetManager.delete.Width / 2);
                When(f => f is SetupConfig && f != form, f => { settings = f; f.Close(); });
                // The settings icon sits just left of the delete icon, so its middle is one delete
                // width plus half a settings width from the right.
                TapRow(manager, "Hello", -WidgetManager.delete.Width - WidgetManager.settings.Width / 2);
                // A tap 4 pixels from the left toggles Clock's tick, which is why Clock appears in
                // the returned value.
                TapRow(manager, "Clock", 4);
            });
            Assert.NotNull(settings);
            Assert.Equal("Greeting", Get<List<TLTextBox>>(settings, "fields")[0].Label);
            Assert.False(Directory.Exists(Path.Combine(widgets, "Old")));
            // The order of the names in the saved value is not fixed, so they are sorted before
            // comparing.
            Assert.Equal(new[] { "Clock", "Hello" }, value.Split(',').OrderBy(n => n));
        }

        [Fact]
        public void NewDirectAccessWritesAWidgetForTheChosenApp()
        {
            // A shortcut whose name contains "&" checks that the name survives in the folder name
            // and in the XML.
            File.WriteAllText(Path.Combine(installation.StartMenu, "R&D.lnk"), "");
            SetupConfig form = OpenDefault();
            InManager(form, manager =>
            {
                foreach (string name in new[] { "Notes", "R&D" })
                {
                    When(f => f is AppChooser, f =>
                    {
                        TreeView apps = Get<TreeView>(f, "Apps");
                        apps.SelectedNode = apps.Nodes.Cast<TreeNode>().First(n => n.Text == name);
                        f.Close();
                    });
                    // menuItem3 opens the AppChooser that the handler above answers. A row for the
                    // app should appear afterwards.
                    Get<MenuItem>(manager, "menuItem3").PerformClick();
                    Assert.NotNull(Row(manager, name));
                }
            });
            XmlDocument widget = new XmlDocument();
            widget.Load(Path.Combine(widgets, "Notes", "widget.xml"));
            XmlElement icon = (XmlElement)widget.SelectSingleNode("/panel[@name='WidgetNotes']/icon");
            Assert.Equal(Path.Combine(installation.StartMenu, "Notes.lnk"), icon.GetAttribute("exec"));
            Assert.Equal("WidgetNotes:Set(MoveLock,true)", ((XmlElement)icon.SelectSingleNode("event[@type='MouseDown']/action")).GetAttribute("parameters"));
            widget.Load(Path.Combine(widgets, "R&D", "widget.xml"));
            // "&" comes back unescaped from the attribute, so it must have been written as a valid
            // XML entity.
            Assert.Equal("WidgetR&D:Set(MoveLock,true)", ((XmlElement)widget.SelectSingleNode("//action")).GetAttribute("parameters"));
        }

        /// <summary>Picks a contact, then one of its numbers, in the contact chooser.</summary>
        static void ChooseContact(string contact, string number)
        {
            // The handler matches the dialog by its type name or by any form holding a ListBox.
            When(f => f.GetType().Name == "ChooseContactDialog" || f.Controls.OfType<ListBox>().Any(), f =>
            {
                ListBox list = f.Controls.OfType<ListBox>().First();
                // Picks the first item whose text contains the given string, so "555" takes the
                // first number containing it.
                list.SelectedItem = list.Items.Cast<object>().First(i => i.ToString().Contains(contact));
                Find(f, "OK").PerformClick();
                // Registers a second round for the number dialog, passing null so the recursion
                // stops there.
                if (number != null) ChooseContact(number, null);
            });
        }

        [Fact]
        public void NewContactWidgetWritesItsPictureAndRefusesAContactWithout()
        {
            string pim = Path.Combine(installation.Temp, "pim.xml");
            // "&amp;" makes the firstname Tom & Jerry. The picture points at an existing image.
            File.WriteAllText(pim, "<pim><contact id='9' firstname='Tom &amp; Jerry' mobile='555-0909' picture='" + Path.Combine(Harness.Bin, "ana.png") + "'/></pim>");
            SetupConfig form = OpenDefault();
            string refusal = null;
            InManager(form, manager =>
            {
                ChooseContact("Ana", "555-0102");
                Get<MenuItem>(manager, "menuItem4").PerformClick();
                ChooseContact("Carla", "555");
                Answer("OK", text => refusal = text);
                Get<MenuItem>(manager, "menuItem4").PerformClick();
                // PIM_STORE switches the contact source to the file above before Tom is chosen.
                installation.SetEnv("PIM_STORE", pim);
                ChooseContact("Tom", "555-0909");
                Get<MenuItem>(manager, "menuItem4").PerformClick();
            });
            // The widget folder name is built as "Contact-", then the contact's name, "-" and the
            // number.
            string folder = Path.Combine(widgets, "Contact-Ana Garcia-555-0102");
            Assert.True(File.Exists(Path.Combine(folder, "img.png")));
            Assert.True(File.Exists(Path.Combine(folder, "preview.jpg")));
            XmlDocument widget = new XmlDocument();
            widget.Load(Path.Combine(folder, "widget.xml"));
            Assert.Equal("555-0102", ((XmlElement)widget.SelectSingleNode("//event[@type='Click']/action")).GetAttribute("parameters"));
            Assert.Equal("Contact picture is mandatory to create a widget...", refusal);
            // Checks that the refused contact left no folder behind.
            Assert.Empty(Directory.GetDirectories(widgets, "Contact-Carla*"));
            widget.Load(Path.Combine(widgets, "Contact-Tom & Jerry-555-0909", "widget.xml"));
            Assert.Equal("Tom & Jerry", ((XmlElement)widget.SelectSingleNode("//icon")).GetAttribute("name"));
        }
    }
}
