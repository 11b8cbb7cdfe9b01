/*
 * Drives the launcher's main window end to end on the Default sample setup. Each test gets a fresh
 * Installation with a temporary Start Menu, an app catalogue, PATH scripts and saved registry
 * keys, then points MainAppSetup at the setup before building a MainForm. Helpers reach the
 * window's private panels, pressable targets and drawing by reflection, and stand in for taps,
 * drags and keys by calling the protected handlers directly. Launched programs are seen through
 * the ran.txt log the scripts append to; console output from native code is captured separately.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using ThrottleLibrary;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Componentes.AppDB;
using Xunit;
using static Tests.Dialogs;

namespace Tests
{
    /// <summary>The launcher's window as its Program makes it, on the sample setup.</summary>
    public class LauncherTests : IDisposable
    {
        const string Launcher = @"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher";
        /// <summary>
        /// Field initializers run before the constructor body, so the Installation has already
        /// saved and deleted the launcher's registry key when MainAppSetup is written below; the
        /// other order would lose the value.
        /// </summary>
        readonly Installation installation = new Installation();
        readonly string setup = Path.Combine(Harness.Bin, "setups", "Default");

        public LauncherTests()
        {
            Registry.SetValue(Launcher, "MainAppSetup", setup);
            // Called after the registry value is set, so that state left by an earlier test does
            // not carry over into this one.
            Config.ResetConfig();
        }

        public void Dispose()
        {
            // Installation.Dispose closes every open form and restores the registry, environment
            // and shipped setup and widget files, so later tests start from the same state.
            installation.Dispose();
        }

        MainForm Start(string theme = "config")
        {
            // The setup path is read back through the launcher's own RegHelper rather than taken
            // from the field, so the value goes through the same registry lookup the program uses.
            MainForm form = new MainForm(ThrottleLibrary.Util.RegHelper.readKey(Launcher + @"\MainAppSetup").ToString(), theme);
            form.Show();
            // The pump lets the load and first paint messages run before a test reads targets or
            // pixels.
            Pump(300);
            return form;
        }

        static ThrottleWindow Window(MainForm form)
        {
            // tw is the form's private ThrottleWindow, which holds the panels, targets and texts
            // read by the helpers below.
            return Get<ThrottleWindow>(form, "tw");
        }

        static XmlElement Panel(MainForm form, string name)
        {
            // First throws if no panel has that name, which fails the test at the lookup rather
            // than at a later assertion.
            return Get<List<XmlElement>>(Window(form), "panels").First(p => p.GetAttribute("name") == name);
        }

        /// <summary>The pressable things on screen: icons by name, app cells by title.</summary>
        static Dictionary<string, Rectangle> Targets(MainForm form)
        {
            // Keys are the icon's name attribute, or the App's ToString for app-list cells. Tests
            // take Keys in order, relying on a Dictionary with no removals yielding keys in the
            // order they were added. A later target with the same key replaces the earlier one's
            // bounds.
            Dictionary<string, Rectangle> found = new Dictionary<string, Rectangle>();
            foreach (object target in Get<IList>(Window(form), "targets"))
            {
                XmlElement icon = Get<XmlElement>(target, "Icon");
                App app = Get<App>(target, "App");
                // A target with no Icon element is taken to be an app cell.
                found[icon != null ? icon.GetAttribute("name") : app.ToString()] = Get<Rectangle>(target, "Bounds");
            }
            return found;
        }

        static void Tap(MainForm form, string target)
        {
            // A missing name throws KeyNotFoundException here.
            Rectangle r = Targets(form)[target];
            // Touches the centre of the bounds: for example, bounds at (10, 40) with size 48 by 48
            // are touched at (34, 64).
            Touch(form, r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        static Color PixelAt(MainForm form, int x, int y)
        {
            Point size = form.GetSize();
            using (Bitmap shot = new Bitmap(size.X, size.Y))
            {
                // Draws through the launcher's own Paint into an off-screen bitmap the size of the
                // form, so the colour read does not depend on what the display shows.
                Window(form).Paint(new GraphicsWrapper(Graphics.FromImage(shot)));
                return shot.GetPixel(x, y);
            }
        }

        /// <summary>Program's Main as a user starts it; the error box's text, if one showed.</summary>
        static string RunProgram(params string[] args)
        {
            string message = null;
            // Registered before Main runs because the error box is modal; the timer in its message
            // loop clicks OK. If no box shows, message stays null and Installation.Dispose cancels
            // the leftover wait.
            Answer("OK", text => message = text);
            try
            {
                // Exceptions thrown by Main arrive wrapped in TargetInvocationException and are
                // swallowed, so only the error text is checked.
                Assembly.LoadFrom(Path.Combine(Harness.Bin, "ThrottleLauncher.exe")).EntryPoint.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException)
            {
            }
            return message;
        }

        [Fact]
        public void StartShowsTheSetupInItsColoursWithItsTextsAndIcons()
        {
            MainForm form = Start();
            // The background pixel and the icon pixel at (10, 40) must match the setup's
            // configured colours exactly.
            Assert.Equal(Color.FromArgb(0, 0, 64), PixelAt(form, 200, 300));
            XmlElement title = (XmlElement)Panel(form, "Main").SelectSingleNode("text");
            Assert.Equal("My home", title.GetAttribute("value"));
            // Take(4) checks the first four targets in the order the window builds them; app cells
            // follow these.
            Assert.Equal(new[] { "Calendar", "Home", "Games", "Exit" }, Targets(form).Keys.Take(4));
            Assert.Equal(Color.FromArgb(200, 40, 40), PixelAt(form, 10, 40));
        }

        [Fact]
        public void AnotherThemeAMissingThemeOrSetupAndTheChosenBackground()
        {
            Assert.Equal("Other", Get<List<XmlElement>>(Window(Start("other")), "panels")[0].GetAttribute("name"));
            // A theme that does not exist and an empty setup path both end in the same error box.
            Assert.StartsWith("Error while loading ThrottleLauncher.", RunProgram("nothere"));
            Registry.SetValue(Launcher, "MainAppSetup", "");
            Assert.StartsWith("Error while loading ThrottleLauncher.", RunProgram());

            // Restored because the previous step emptied it.
            Registry.SetValue(Launcher, "MainAppSetup", setup);
            string background = Path.Combine(installation.Temp, "back.png");
            using (Bitmap image = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(image)) g.Clear(Color.Green);
                image.Save(background);
            }
            Registry.SetValue(Launcher, "MainAppBackground", background);
            MainForm form = Start();
            // A width of 8 shows that the file named in MainAppBackground was loaded rather than
            // the setup's own background.
            Assert.Equal(8, form.GetSkin().backgroundImage.Width);
            // Color.Green has RGB (0, 128, 0), so the pixel comes from the new image.
            Assert.Equal(Color.FromArgb(0, 128, 0), PixelAt(form, 200, 300));
        }

        [Fact]
        public void IconsStartCallDragAndClose()
        {
            MainForm form = Start();
            Tap(form, "Calendar");
            Assert.Equal("poutlook calendar\n", installation.Ran());
            Assert.Equal("Calling 5551234\n", NativeOutput.Capture(() => Tap(form, "Home")));

            XmlElement widget = Panel(form, "WidgetHello");
            Rectangle hello = Targets(form)["Hello"];
            // A drag of (+20, +10) from the press point; afterwards the widget's x attribute reads
            // "20" and its target sits 10 pixels lower.
            Mouse(form, "OnMouseDown", hello.X + 5, hello.Y + 5);
            Mouse(form, "OnMouseMove", hello.X + 25, hello.Y + 15);
            Mouse(form, "OnMouseUp", hello.X + 25, hello.Y + 15);
            Assert.Equal("20", widget.GetAttribute("x"));
            Assert.Equal(hello.Y + 10, Targets(form)["Hello"].Y);
            // The log is unchanged, so a drag does not count as a tap on Hello.
            Assert.Equal("poutlook calendar\n", installation.Ran());

            Tap(form, "Hello");
            Assert.Equal("20", widget.GetAttribute("x"));
            Assert.Equal("poutlook calendar\npoutlook hello\n", installation.Ran());

            Tap(form, "Exit");
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void RegistryTextFollowsItsValue()
        {
            // Written before Start so the first read already sees 21.
            Registry.SetValue(Launcher + @"\GoogleWeather", "curTemp", "21");
            MainForm form = Start();
            IDictionary texts = Get<IDictionary>(Window(form), "texts");
            Assert.Equal("21", texts.Values.Cast<string>().Single());
            Registry.SetValue(Launcher + @"\GoogleWeather", "curTemp", "23");
            // Long enough for the window to pick up the new registry value without any other
            // event.
            Pump(1200);
            Assert.Equal("23", texts.Values.Cast<string>().Single());
        }

        [Fact]
        public void AppListShowsTheUsedAppsOfItsCategoryAndFollowsTheirChanges()
        {
            MainForm form = Start();
            // Skip(4) passes the four icons; the fifth target is the first app cell.
            Assert.Equal(new[] { "Mines" }, Targets(form).Keys.Skip(4).Take(1));
            Assert.DoesNotContain("Notes", Targets(form).Keys);
            Tap(form, "Mines");
            // The log holds the script's name followed by its empty argument list.
            Assert.Equal("Mines \n", installation.Ran());

            // The list's category, Games, in Apps2Cat: Notes ticked joins it, Mines unticked leaves.
            When(f => f is AplicacionesAppACategoria, f =>
            {
                TreeView apps = Get<TreeView>(f, "Apps");
                foreach (TreeNode node in apps.Nodes)
                {
                    // Setting Checked raises AfterCheck itself; it is raised again here as
                    // ByMouse, so a handler that looks at the action sees a user's tick.
                    node.Checked = node.Text == "Notes";
                    apps.GetType().GetMethod("OnAfterCheck", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(apps, new object[] { new TreeViewEventArgs(node, TreeViewAction.ByMouse) });
                }
                f.Close();
            });
            // The wait above is registered first, because tapping Games shows the category dialog
            // modally.
            Tap(form, "Games");
            Pump(200);
            Assert.Contains("Notes", Targets(form).Keys);
            Assert.DoesNotContain("Mines", Targets(form).Keys);

            // An app unticked in ThrottleConfig's Apps tab and saved leaves the list.
            var config = new global::ThrottleConfig.ThrottleConfig();
            config.Show();
            Pump(200);
            // Index 2 selects the Apps tab.
            Get<TabControl>(config, "tabControl1").SelectedIndex = 2;
            TreeNode all = Get<TreeView>(config, "Categories").Nodes.Cast<TreeNode>().First(n => n.Text == "all");
            all.Nodes.Cast<TreeNode>().First(n => n.Text == "Notes").Checked = false;
            // Registered before the save, which shows a message box that must be answered with OK.
            Answer("OK");
            Get<MenuItem>(config, "menuItem1").PerformClick();
            config.Close();
            // Gives the launcher time to notice the saved change while it is still running.
            Pump(1200);
            Assert.DoesNotContain("Notes", Targets(form).Keys);
        }

        [Fact]
        public void WidgetsOfTheVariableShowAndAChangedListShowsOnTheNextStart()
        {
            MainForm form = Start();
            Assert.Equal("Hello!", ((XmlElement)Panel(form, "WidgetHello").SelectSingleNode("text")).GetAttribute("value"));
            // Closed before the widget list changes, because the new list only applies on the next
            // start.
            form.Close();

            // Installation.Dispose deletes this folder afterwards, since it was not among the
            // shipped files it saved.
            Directory.CreateDirectory(Path.Combine(Harness.Bin, "Widgets", "Clock"));
            File.WriteAllText(Path.Combine(Harness.Bin, "Widgets", "Clock", "widget.xml"),
                "<panel name='WidgetClock' height='40'><text x='0' y='0' value='12:00'/></panel>");
            SetupConfig setupConfig = new SetupConfig(setup);
            Get<List<Controls.TLTextBox>>(setupConfig, "fields").First(f => f.Name == "widgets").Text = "Clock,Hello";
            // menuItem1 saves the setup's fields.
            Get<MenuItem>(setupConfig, "menuItem1").PerformClick();

            Config.ResetConfig();
            form = Start();
            XmlElement clock = Panel(form, "WidgetClock"), hello = Panel(form, "WidgetHello");
            // Widgets stack in list order: Clock comes first at 240, and Hello follows 40 lower,
            // at 280, because Clock's panel has height 40.
            Assert.Equal("240", clock.GetAttribute("y"));
            Assert.Equal("280", hello.GetAttribute("y"));
        }

        [Fact]
        public void ArrowsMoveTheFrameAndEnterStartsTheFramedOne()
        {
            MainForm form = Start();
            Key(form, Keys.Down);
            Key(form, Keys.Right);
            Key(form, Keys.Left);
            // Down, Right and Left end back on the first target.
            Assert.Equal(0, Get<int>(Window(form), "selected"));
            // A white pixel 10 pixels below the top of Calendar's left edge is the selection frame
            // drawn around it.
            Assert.Equal(Color.FromArgb(255, 255, 255), PixelAt(form, Targets(form)["Calendar"].X, Targets(form)["Calendar"].Y + 10));
            Key(form, Keys.Enter);
            Assert.Equal("poutlook calendar\n", installation.Ran());
            Key(form, Keys.Up);
            Key(form, Keys.Up);
            // Two Ups from the first target reach the Mines cell; Contains is used because the log
            // also holds the earlier run.
            Key(form, Keys.Enter);
            Assert.Contains("Mines \n", installation.Ran());
        }

        [Fact]
        public void AFailingActionOrPlugInIsLeftOutAndTheRestRuns()
        {
            // Written into the shipped setup folder, so Installation removes it afterwards.
            // Start("broken") loads it as the theme.
            File.WriteAllText(Path.Combine(setup, "broken.xml"), @"<throttle><configuration/>
                <panel name='Main' x='0' y='0' width='240' height='320'>
                  <icon x='0' y='0' name='Both'><event type='Click'>
                    <action execute='/no/such/program'/><action execute=':Script' parameters='Label:Set(value,Done)'/>
                  </event></icon>
                  <text x='0' y='40' name='Label' value='Waiting'/>
                  <plugin name='Missing' assembly='NoSuchPlugin.dll' class='No.Such'/>
                  <plugin name='M2RW' assembly='M2RWDll.dll' class='M2RWDll.M2RWListener'/>
                </panel></throttle>");
            MainForm form = Start("broken");
            // A plug-in whose assembly cannot be loaded is absent from the pool, so a message sent
            // to it returns false.
            Assert.False(Get<PluginsPool>(form, "pluginspool").SendMessage("Missing", new Dictionary<string, string>()));
            Tap(form, "Both");
            // The label changes although the first action's program does not exist, so a failing
            // action does not stop the ones after it.
            Assert.Equal("Done", ((XmlElement)Panel(form, "Main").SelectSingleNode("text")).GetAttribute("value"));
        }

        [Fact]
        public void PreviewShowsTheUnsavedValuesAndClosesAlone()
        {
            SetupConfig setupConfig = new SetupConfig(setup);
            setupConfig.Show();
            Get<List<Controls.TLTextBox>>(setupConfig, "fields").First(f => f.Name == "title").Text = "Unsaved";
            // menuItem3 opens a preview window built from the unsaved field values.
            Get<MenuItem>(setupConfig, "menuItem3").PerformClick();
            // The preview is the MainForm opened last.
            MainForm preview = Application.OpenForms.OfType<MainForm>().Last();
            Assert.Equal("Unsaved", ((XmlElement)Panel(preview, "Main").SelectSingleNode("text")).GetAttribute("value"));
            preview.Close();
            Pump(200);
            // Closing the preview must leave the setup editor open and visible.
            Assert.False(setupConfig.IsDisposed);
            Assert.True(setupConfig.Visible);
        }
    }
}
