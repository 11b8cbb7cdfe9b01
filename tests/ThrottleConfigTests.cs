/*
 * Starts ThrottleConfig as its Program would and works each of its four tabs through their private
 * controls, found by name. The results are checked in the registry under the launcher and Today
 * item keys, in AppDB and in the form's own controls. Start shows the window and pumps messages so
 * it is ready. The save test disposes the window and starts a new one to read the saved choices
 * back. Replies to dialogs and handlers for new forms are registered before the click that opens
 * them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Controls;
using Microsoft.Win32;
using ThrottleLibrary;
using ThrottleLibrary.Componentes.AppDB;
using Xunit;
using static Tests.Dialogs;

namespace Tests
{
    /// <summary>ThrottleConfig as its Program starts it, used through its own controls.</summary>
    public class ThrottleConfigTests : IDisposable
    {
        /// <summary>
        /// Registry key where the saved setup, height, background and hide options are checked.
        /// </summary>
        const string Launcher = @"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher";
        readonly Installation installation = new Installation();
        /// <summary>
        /// Expected Tag of the Default node and expected registry value once a setup has been
        /// saved.
        /// </summary>
        readonly string defaultSetup = Path.Combine(Harness.Bin, "setups", "Default");

        public void Dispose()
        {
            installation.Dispose();
        }

        static global::ThrottleConfig.ThrottleConfig Start()
        {
            var config = new global::ThrottleConfig.ThrottleConfig();
            config.Show();
            Pump(200);
            return config;
        }

        static void Choose(TLCatComboBox setups, string name)
        {
            Tap(setups);
            // Nodes[0] is the root "ThrottleLauncher" node. First throws if the named setup is
            // missing.
            setups.Tree.SelectedNode = setups.Tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == name);
        }

        [Fact]
        public void StartShowsTheSplashThenTheFourTabsWithTheSetups()
        {
            var config = new global::ThrottleConfig.ThrottleConfig();
            // The splash popup is already visible after the constructor, before Show is called.
            Assert.True(Get<Form>(config, "popup").Visible);
            config.Show();
            Pump(200);
            // Once the window is shown, the popup field is cleared to null.
            Assert.Null(Get<Form>(config, "popup"));
            Assert.Equal(new[] { "Today", "Standalone", "Apps", "About" },
                Get<TabControl>(config, "tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text));
            foreach (string list in new[] { "TodaySetup", "MainSetup" })
            {
                TreeNode root = Get<TLCatComboBox>(config, list).Tree.Nodes[0];
                Assert.Equal("ThrottleLauncher", root.Text);
                // Each setup node's Tag holds the setup folder's full path.
                Assert.Equal(defaultSetup, root.Nodes.Cast<TreeNode>().First(n => n.Text == "Default").Tag);
            }
        }

        [Fact]
        public void TodayTabTakesTheSetupsPreviewAndHeightAndKeepsTheAdvancedControlsInStep()
        {
            var config = Start();
            Choose(Get<TLCatComboBox>(config, "TodaySetup"), "Default");
            TrackBar height = Get<TrackBar>(config, "ValHeight");
            TextBox text = Get<TextBox>(config, "TxtHeight_Val");
            CheckBox hide = Get<CheckBox>(config, "dciHide"), tray = Get<CheckBox>(config, "Tray");
            // Choosing Default loads its preview into todaypreview and its height of 120 into the
            // slider.
            Assert.Equal(60, Get<PictureBox>(config, "todaypreview").Image.Width);
            Assert.Equal(120, height.Value);
            Assert.False(hide.Checked);

            Get<Button>(config, "Advanced").PerformClick();
            Assert.True(Get<Panel>(config, "AdvancedPanel").Visible);
            Button full = Get<Button>(config, "button4");
            // The height slider must end above button4 once the advanced panel is shown.
            Assert.True(height.Bottom <= full.Top);
            Point trayMiddle = tray.PointToScreen(new Point(tray.Width / 2, tray.Height / 2));
            // Tray's middle point, taken to screen coordinates, must lie inside the window's
            // client area.
            Assert.True(config.RectangleToScreen(config.ClientRectangle).Contains(trayMiddle));
            height.Value = 150;
            Assert.Equal("150", text.Text);
            // An out-of-range number clamps the slider to its Maximum.
            text.Text = "99999";
            Assert.Equal(height.Maximum, height.Value);
            text.Text = "abc";
            // Non-numeric text is rewritten to "0" while the slider keeps its previous value.
            Assert.Equal("0", text.Text);
            Assert.Equal(height.Maximum, height.Value);

            // The height of the screen outside the working area. For example, 800 minus 770 gives
            // an expected height of 130 below.
            int bar = Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;
            height.Value = 100;
            Tap(hide);
            Tap(hide);
            // After three taps, an odd count, hide ends up checked. The height grows by the bar
            // once, and tray is forced on and locked.
            Tap(hide);
            Assert.Equal(100 + bar, height.Value);
            Assert.True(tray.Checked);
            Assert.False(tray.Enabled);

            // A fourth tap unchecks hide, which enables tray again.
            Tap(hide);
            Assert.True(tray.Enabled);
            // button4 sets OutsideScroll and hide, locks tray, and sets the height to 322.
            full.PerformClick();
            Assert.True(Get<CheckBox>(config, "OutsideScroll").Checked);
            Assert.True(hide.Checked);
            Assert.False(tray.Enabled);
            Assert.Equal(322, height.Value);
        }

        [Fact]
        public void TodayConfigOpensSetupConfigAndReloadSavesAndBroadcasts()
        {
            var config = Start();
            Choose(Get<TLCatComboBox>(config, "TodaySetup"), "Default");
            Form opened = null;
            // The handler is registered before button1 so it catches the SetupConfig that opens
            // and closes it.
            When(f => f is SetupConfig, f => { opened = f; f.Close(); });
            Get<Button>(config, "button1").PerformClick();
            Assert.NotNull(opened);

            // A value other than 1 is written first so the test can see the reset write 1.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday", "enabled", 7);
            // The "Yes" answers the confirmation that ResetToday raises.
            Answer("Yes");
            Get<Button>(config, "ResetToday").PerformClick();
            // A longer pump gives the reset time to finish before the registry is read.
            Pump(1000);
            Assert.Equal(defaultSetup, Registry.GetValue(Launcher, "TodayPluginSetup", null));
            Assert.Equal(1, Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday", "enabled", null));
        }

        [Fact]
        public void StandaloneTabChoosesASetupABackgroundAndOpensSetupConfig()
        {
            var config = Start();
            Get<TabControl>(config, "tabControl1").SelectedIndex = 1;
            Choose(Get<TLCatComboBox>(config, "MainSetup"), "Default");
            Assert.Equal(60, Get<PictureBox>(config, "mainpreview").Image.Width);

            string background = Path.Combine(installation.Temp, "back.png");
            // A 4x4 image in the scratch temp folder gives the file dialog a real file to return.
            new Bitmap(4, 4).Save(background);
            void Browse(string button)
            {
                // The file dialog is recognised as a form with a ComboBox and an "Open" button.
                When(f => f.Controls.OfType<Control>().Any(c => c is ComboBox) && Find(f, "Open") != null, f =>
                {
                    // Only the last control of exactly the ComboBox type, not a subclass, receives
                    // the path.
                    f.Controls.OfType<ComboBox>().Last(c => c.GetType() == typeof(ComboBox)).Text = background;
                    // Mono's dialog makes thumbnails of the folder's pictures on a thread that waits on
                    // this one while it holds its lock, and Open stops that thread under the same lock.
                    // Holding the lock (pumping until it is free) lets Open pass it.
                    object creator = Get<object>(f.Controls.Cast<Control>().First(c => c.GetType().Name == "MWFFileView"), "thumbCreator");
                    // When there is no thumbnail creator, a fresh object stands in so TryEnter
                    // succeeds at once.
                    object gate = creator == null ? new object() : Get<object>(creator, "lockobject");
                    while (!Monitor.TryEnter(gate)) Pump(10);
                    try { Find(f, button).PerformClick(); }
                    finally { Monitor.Exit(gate); }
                });
                // button2 opens the dialog, after the handler has been registered inside Browse.
                Get<Button>(config, "button2").PerformClick();
            }
            Browse("Open");
            Assert.Equal(background, Get<TextBox>(config, "bckgrOverride").Text);
            Get<TextBox>(config, "bckgrOverride").Text = "/tmp/kept.png";
            // Cancel must leave the text that was typed in just before.
            Browse("Cancel");
            Assert.Equal("/tmp/kept.png", Get<TextBox>(config, "bckgrOverride").Text);

            Get<Button>(config, "ConfigMain").PerformClick();
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is SetupConfig);
        }

        [Fact]
        public void SaveWritesTheChoicesAndTheNextStartShowsThem()
        {
            var config = Start();
            Choose(Get<TLCatComboBox>(config, "TodaySetup"), "Default");
            Get<TabControl>(config, "tabControl1").SelectedIndex = 1;
            Choose(Get<TLCatComboBox>(config, "MainSetup"), "Default");
            Get<TextBox>(config, "bckgrOverride").Text = "/tmp/back.png";
            Get<CheckBox>(config, "OutsideScroll").Checked = true;
            Tap(Get<CheckBox>(config, "dciHide"));
            Get<TrackBar>(config, "ValHeight").Value = 140;
            // The apps file is deleted so the test can check that saving writes it again.
            string appsFile = AppDB.GetInstance().GetAppDir();
            File.Delete(appsFile);
            // The "OK" answers the message that menuItem1 shows on save.
            Answer("OK");
            Get<MenuItem>(config, "menuItem1").PerformClick();

            Assert.True(File.Exists(appsFile));
            Assert.Equal(defaultSetup, Registry.GetValue(Launcher, "MainAppSetup", null));
            Assert.Equal(defaultSetup, Registry.GetValue(Launcher, "TodayPluginSetup", null));
            // The height is stored as the string "140", while the Today item's type is the integer
            // 5.
            Assert.Equal("140", Registry.GetValue(Launcher, "TodayHeight", null));
            Assert.Equal("/tmp/back.png", Registry.GetValue(Launcher, "MainAppBackground", null));
            Assert.Equal("True", Registry.GetValue(Launcher, "HideBottom", null));
            // HideTray is True because ticking dciHide forces tray on, as the Today tab test
            // shows.
            Assert.Equal("True", Registry.GetValue(Launcher, "HideTray", null));
            Assert.Equal(5, Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday", "type", null));
            // The window is disposed and a new one is started to see whether the saved choices are
            // loaded.
            config.Dispose();

            config = Start();
            Assert.Equal("Default", Get<TLCatComboBox>(config, "MainSetup").Tree.SelectedNode.Text);
            Assert.Equal("Default", Get<TLCatComboBox>(config, "TodaySetup").Tree.SelectedNode.Text);
            Assert.Equal("/tmp/back.png", Get<TextBox>(config, "bckgrOverride").Text);
            Assert.True(Get<CheckBox>(config, "OutsideScroll").Checked);
            Assert.True(Get<CheckBox>(config, "dciHide").Checked);
        }

        static TreeNode Node(TreeNodeCollection nodes, string text)
        {
            // First throws if no node has that text, so a missing node fails the test here.
            return nodes.Cast<TreeNode>().First(n => n.Text == text);
        }

        [Fact]
        public void AppsTabTicksEditsAddsAndDeletesApps()
        {
            var config = Start();
            Get<TabControl>(config, "tabControl1").SelectedIndex = 2;
            TreeView tree = Get<TreeView>(config, "Categories");
            // The top-level category nodes are "all" and "Games".
            Assert.Equal(new[] { "all", "Games" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            TreeNode mines = Node(Node(tree.Nodes, "Games").Nodes, "Mines");
            Assert.True(mines.Checked);

            Node(tree.Nodes, "Games").Checked = true;
            // Ticking and then unticking Games unticks Mines under it and under "all", and clears
            // the app's Used flag.
            Node(tree.Nodes, "Games").Checked = false;
            App app = (App)mines.Tag;
            Assert.False(app.Used);
            Assert.False(Node(Node(tree.Nodes, "all").Nodes, "Mines").Checked);

            tree.SelectedNode = mines;
            // The handler fills the edit dialog that EditMI opens and presses its menuItem1 to
            // accept.
            When(f => f is Editar_Nueva, f =>
            {
                Get<TextBox>(f, "titulo").Text = "Minesweeper";
                // Adding Puzzles to the categories creates a new Puzzles node holding Mines.
                Get<TextBox>(f, "categorias").Text = "Games,Puzzles";
                Get<MenuItem>(f, "menuItem1").PerformClick();
            });
            Get<MenuItem>(config, "EditMI").PerformClick();
            // AppDB keys its apps by the exec path.
            Assert.Equal("Minesweeper", AppDB.GetInstance().apps[app.GetExec()].Title);
            Assert.Equal("Mines", Node(Node(tree.Nodes, "Puzzles").Nodes, "Mines").Text);

            // A sub category whose root has no entry of its own: both tick, whole names apart.
            App word = new App();
            word.Name = "Word";
            word.Exec = "/usr/bin/word";
            word.Categories = "Office/Docs";
            // Word is added only under "Office/Docs", so Office exists only as the root of a sub
            // category.
            AppDB.GetInstance().addApp(word);
            tree.SelectedNode = Node(tree.Nodes, "Games");
            When(f => f is Editar_Nueva, f =>
            {
                TreeNode office = Node(Get<TreeView>(f, "Categories").Nodes, "Office");
                Node(office.Nodes, "Docs").Checked = true;
                office.Checked = true;
                Get<TextBox>(f, "nombre").Text = "Chess";
                Get<TextBox>(f, "exec").Text = "/usr/games/chess";
                Get<MenuItem>(f, "menuItem1").PerformClick();
            });
            // New uses the selected Games node, which is why Games leads the categories list.
            Get<MenuItem>(config, "New").PerformClick();
            Assert.Equal("Chess", Node(Node(tree.Nodes, "Games").Nodes, "Chess").Text);
            Assert.Equal("Games,Office/Docs,Office", AppDB.GetInstance().apps["/usr/games/chess"].Categories);

            tree.SelectedNode = Node(Node(tree.Nodes, "Puzzles").Nodes, "Mines");
            // The "Yes" answers the delete confirmation.
            Answer("Yes");
            Get<MenuItem>(config, "DeleteApp").PerformClick();
            Assert.DoesNotContain(tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()), n => n.Text == "Mines");
            Assert.False(AppDB.GetInstance().apps.ContainsKey(app.GetExec()));

            tree.SelectedNode = null;
            // OnPopup is protected, so reflection runs it as if the menu opened with no node
            // selected.
            typeof(ContextMenu).GetMethod("OnPopup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(tree.ContextMenu, new object[] { EventArgs.Empty });
            // With nothing selected, New, EditMI and DeleteApp must all be disabled.
            Assert.DoesNotContain(new[] { "New", "EditMI", "DeleteApp" }, item => Get<MenuItem>(config, item).Enabled);
        }

        [Fact]
        public void AboutTabSaysTheLicenceIsNotValidAndCopiesTheDeviceID()
        {
            var config = Start();
            Get<TabControl>(config, "tabControl1").SelectedIndex = 3;
            TLNoBackTB licence = Get<TLNoBackTB>(config, "linfo");
            TLNoBackTB id = Get<TLNoBackTB>(config, "IDDispositivo");
            Assert.Equal(Color.Red, licence.ForeColor);
            Assert.StartsWith("Licensed not valid or expired.", licence.Texto);
            byte[] host = System.Text.Encoding.ASCII.GetBytes(System.Net.Dns.GetHostName());
            // The expected ID is the hex of the host name's first 20 ASCII bytes at most, without
            // dashes. For example, "ab" gives "6162".
            Assert.Equal(BitConverter.ToString(host, 0, Math.Min(host.Length, 20)).Replace("-", ""), id.Text);
            Tap(id);
            // Tapping the ID copies its text to the clipboard.
            Assert.Equal(id.Text, Clipboard.GetText());

            // The background panel shows its image from the image's origin wherever it sits.
            using (Bitmap image = new Bitmap(100, 10))
            using (Bitmap shot = new Bitmap(100, 10))
            using (Graphics g = Graphics.FromImage(shot))
            {
                // Only the left 50 pixels of the image are painted red.
                using (Graphics paint = Graphics.FromImage(image)) paint.FillRectangle(Brushes.Red, 0, 0, 50, 10);
                // The panel sits at Left 50, so any offset by its position would shift the red
                // half.
                TLPanelTransHost panel = new TLPanelTransHost { Left = 50, Width = 100, Height = 10, BackgroundImage = image };
                typeof(Control).GetMethod("OnPaintBackground", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(panel, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, 100, 10)) });
                // Pixel 25 falls in the image's red half only if the image is drawn from the
                // panel's own origin.
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(25, 5).ToArgb());
            }
        }
    }
}
