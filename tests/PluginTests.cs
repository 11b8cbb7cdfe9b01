/*
 * Runs the row plug-ins and the messaging plug-in inside the launcher on the Default setup's
 * plugins and contact3d themes. The constructor builds per-test data in the Installation's temp
 * folder and points PIM_STORE and MAPI_STORE at it through SetEnv, so Dispose restores both
 * variables. The data is an appointment file dated relative to today, two contact photos and a
 * copy of the message store. Tests fetch rows from the form's PluginsPool and paint them into
 * bitmaps by calling OnPaint. They count pixels of chosen colours and drive the rows with
 * synthetic pointer events. Launched programs and native console output are checked through the
 * ran.txt log and captured standard output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using ThrottleLauncher.PluginFrameWork;
using ThrottleLibrary;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Util;
using Xunit;
using static Tests.Dialogs;

namespace Tests
{
    /// <summary>The plug-ins inside the launcher, on the sample setup's plugins and contact3d themes.</summary>
    public class PluginTests : IDisposable
    {
        const string Launcher = @"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher";
        readonly Installation installation = new Installation();
        readonly string setup = Path.Combine(Harness.Bin, "setups", "Default");
        /// <summary>
        /// Kept so the messaging test can reload the copied store and check what was written to it.
        /// </summary>
        readonly string mapi;

        public PluginTests()
        {
            Registry.SetValue(Launcher, "MainAppSetup", setup);
            Config.ResetConfig();
            // This month's appointments: today and the 1st.
            XmlDocument pim = new XmlDocument();
            pim.Load(Path.Combine(Harness.Bin, "pim.xml"));
            // Every shipped appointment is removed, so only the two added below remain and the
            // calendar checks hold in whatever month the tests run.
            foreach (XmlNode old in pim.SelectNodes("//appointment")) old.ParentNode.RemoveChild(old);
            // One appointment today at noon and one at 9:00 on the 1st of this month; on the 1st
            // both fall on the same day.
            foreach (DateTime day in new[] { DateTime.Today.AddHours(12), new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 9, 0, 0) })
            {
                XmlElement appointment = pim.CreateElement("appointment");
                // The format gives a four-digit year, two-digit month, day, hour and minute, so 9
                // o'clock is written as 09:00.
                appointment.SetAttribute("start", day.ToString("yyyy-MM-ddTHH:mm"));
                pim.DocumentElement.AppendChild(appointment);
            }
            string pimFile = Path.Combine(installation.Temp, "pim.xml");
            pim.Save(pimFile);
            File.Copy(Path.Combine(Harness.Bin, "ana.png"), Path.Combine(installation.Temp, "ana.png"));
            File.Copy(Path.Combine(Harness.Bin, "bruno.png"), Path.Combine(installation.Temp, "bruno.png"));
            installation.SetEnv("PIM_STORE", pimFile);
            mapi = Path.Combine(installation.Temp, "mapi.xml");
            // The store is copied so that marking a message as read changes the copy and not the
            // shipped file.
            File.Copy(Path.Combine(Harness.Bin, "mapi.xml"), mapi);
            installation.SetEnv("MAPI_STORE", mapi);
        }

        public void Dispose()
        {
            installation.Dispose();
        }

        /// <summary>Starts the launcher on a theme; the plugins theme's movie shows a message box,
        /// answered here, whose text goes to read.</summary>
        MainForm Start(string theme, Action<string> read = null)
        {
            // Only the plugins theme shows a box while loading; registering the wait for other
            // themes would leave a timer that could click a later dialog.
            if (theme == "plugins") Answer("OK", read);
            MainForm form = new MainForm(setup, theme);
            form.Show();
            // Longer than the launcher tests' pump, so the plug-in rows have time to finish
            // loading.
            Pump(500);
            return form;
        }

        static PluginsPool Pool(MainForm form)
        {
            return Get<PluginsPool>(form, "pluginspool");
        }

        static void TapIcon(MainForm form, string name)
        {
            // Touches 2 pixels inside the top-left corner of the icon's bounds. A name with no
            // icon throws ArgumentException, so a wrong name fails at once instead of tapping
            // nothing.
            foreach (object target in Get<IList>(Get<ThrottleWindow>(form, "tw"), "targets"))
            {
                XmlElement icon = Get<XmlElement>(target, "Icon");
                if (icon == null || icon.GetAttribute("name") != name) continue;
                Rectangle r = Get<Rectangle>(target, "Bounds");
                Touch(form, r.X + 2, r.Y + 2);
                return;
            }
            throw new ArgumentException(name);
        }

        static Bitmap Shot(Control row)
        {
            // Paints by calling the row's OnPaint on a bitmap-backed Graphics; the caller owns the
            // returned bitmap. Several tests dispose it at once and use the call only to make the
            // row paint before it is touched.
            Bitmap shot = new Bitmap(row.Width, row.Height);
            using (Graphics g = Graphics.FromImage(shot))
                row.GetType().GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(row, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, row.Width, row.Height)) });
            return shot;
        }

        static int Count(Bitmap shot, Func<Color, bool> match)
        {
            int n = 0;
            // Reads every pixel with GetPixel and counts those that match.
            for (int x = 0; x < shot.Width; x++)
                for (int y = 0; y < shot.Height; y++)
                    if (match(shot.GetPixel(x, y))) n++;
            return n;
        }

        [Fact]
        public void CalendarShowsTheMonthSwipesAndStartsTheCalendarOnADay()
        {
            // The pointer rests outside the rows, so no hover reaches the calendar as a swipe.
            Pointer.MoveTo(0, 0);
            MainForm form = Start("plugins");
            RowPlugin calendar = Pool(form).GetRow("Calendar");
            // The calendar row must sit at a Top of 150.
            Assert.Equal(150, calendar.Top);
            Shot(calendar).Dispose();
            Pump(500);
            // This is the second paint; the first, followed by the pump, comes before the shot
            // whose pixels are counted.
            using (Bitmap shot = Shot(calendar))
            {
                // The three colour classes stand for today's frame (pure green), days with
                // appointments (reddish) and the title (yellowish), as the assertion messages say.
                Assert.True(Count(shot, c => c.R == 0 && c.G == 255 && c.B == 0) > 0, "today framed");
                Assert.True(Count(shot, c => c.R > 200 && c.G < 80 && c.B < 80) > 0, "appointments");
                Assert.True(Count(shot, c => c.R > 200 && c.G > 200 && c.B < 80) > 0, "title");
            }
            DateTime month = Get<DateTime>(calendar, "currentDate");
            // A leftward swipe from near the right edge to a fifth of the width advances the month
            // by one.
            Mouse(calendar, "OnMouseDown", calendar.Width - 5, 60);
            Mouse(calendar, "OnMouseMove", calendar.Width / 5, 60);
            Mouse(calendar, "OnMouseUp", calendar.Width / 5, 60);
            Assert.Equal(month.AddMonths(1).Month, Get<DateTime>(calendar, "currentDate").Month);
            // An upward swipe from the bottom edge to the top advances the year by one; the
            // expectation builds on the month already added.
            Mouse(calendar, "OnMouseDown", 50, calendar.Height - 2);
            Mouse(calendar, "OnMouseMove", 50, 2);
            Mouse(calendar, "OnMouseUp", 50, 2);
            Assert.Equal(month.AddMonths(1).AddYears(1).Year, Get<DateTime>(calendar, "currentDate").Year);

            // Painted again after the date changes and before the touch, as is done again for the
            // fixed month below.
            Shot(calendar).Dispose();
            Touch(calendar, calendar.Width / 2, calendar.Height - 30);
            // The log must hold exactly one run: the calendar program with -d followed by eight
            // digits, then -vd.
            Assert.Matches(new Regex(@"^poutlook calendar -d\d{8} -vd\n$"), installation.Ran());

            // August 2026 starts on a Saturday: its 31st lies in a sixth week row. A tap on the
            // right margin opens nothing; one near the lower edge of the 31st's cell opens it.
            string ran = installation.Ran();
            // currentDate is private, so it is set by reflection.
            calendar.GetType().GetField("currentDate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(calendar, new DateTime(2026, 8, 15));
            Shot(calendar).Dispose();
            // last is the 31st's index among the grid cells counted from startDate. last % 7 gives
            // its column and last / 7 its week row.
            int last = (new DateTime(2026, 8, 31) - Get<DateTime>(calendar, "startDate")).Days;
            int left = Get<int>(calendar, "marginx"), top = Get<int>(calendar, "marginy") + Get<int>(calendar, "extratop");
            // Seven columns share the width between the margins. Seven rows share the height below
            // top, one of them above the week rows, which is why the tap's row index adds 2. For
            // example, last = 36 gives column 1, week row 5 and y = top + rowHeight * 7 - 2, two
            // pixels above the bottom of that cell.
            int cellWidth = (calendar.Width - 2 * left) / 7, rowHeight = (calendar.Height - top - Get<int>(calendar, "marginy")) / 7;
            // x = Width - 2 lies in the right margin, outside every cell's column.
            Touch(calendar, calendar.Width - 2, top + rowHeight * 2 + rowHeight / 2);
            Touch(calendar, left + cellWidth * (last % 7) + cellWidth / 2, top + rowHeight * (last / 7 + 2) - 2);
            // Exact equality proves the margin tap added nothing and the second tap opened only
            // the 31st.
            Assert.Equal(ran + "poutlook calendar -d20260831 -vd\n", installation.Ran());
        }

        static object Action(Control row, string type)
        {
            // Matches the type against the ToString of each action's at field; returns null when
            // the row has no such action.
            foreach (object action in Get<IList>(row, "Actions"))
                if (Get<object>(action, "at").ToString() == type) return action;
            return null;
        }

        static void TapAction(Control row, string type)
        {
            Rectangle r = Get<Rectangle>(Action(row, type), "rect");
            Touch(row, r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        [Fact]
        public void ContactRowShowsTheSentContactAndRunsItsActions()
        {
            MainForm form = Start("plugins");
            RowPlugin row = Pool(form).GetRow("Contact");
            // A tap on a row that has not painted yet runs nothing.
            using (Control fresh = (Control)Activator.CreateInstance(row.GetType()))
                Touch(fresh, 200, 60);
            TapIcon(form, "Ana");
            // Painted so the actions get their rects before they are tapped.
            Shot(row).Dispose();
            Assert.Equal("Ana", Get<Microsoft.WindowsMobile.PocketOutlook.Contact>(row, "contacto").FirstName);
            foreach (string type in new[] { "Work", "Mobile", "Home", "Mail", "SMS" })
                Assert.NotNull(Action(row, type));
            Assert.Equal("Calling 555-0101\n", NativeOutput.Capture(() => TapAction(row, "Work")));
            TapAction(row, "SMS");
            Assert.Equal("tmail -to 555-0102 -service SMS\n", installation.Ran());
            // x = 20 lies on the photo, and tapping there opens a window showing the contact.
            Touch(row, 20, row.Height / 2);
            Pump(500);
            Form card = Application.OpenForms.Cast<Form>().Last();
            Assert.Contains("Ana", card.Text);
            // Closed through Invoke on the window's own thread.
            card.Invoke(new MethodInvoker(card.Close));

            TapIcon(form, "Nobody");
            // A tap on an icon for an unknown contact leaves the row's contact unchanged.
            Assert.Equal("Ana", Get<Microsoft.WindowsMobile.PocketOutlook.Contact>(row, "contacto").FirstName);
            TapIcon(form, "Carla");
            using (Bitmap shot = Shot(row))
                Assert.True(Count(shot, c => c.R == 128 && c.G == 128 && c.B == 128) > 100, "no_photo.jpg");
            // No Mail action is laid out for this contact.
            Assert.Null(Action(row, "Mail"));
        }

        [Fact]
        public void Contact3DLoadsASentContact()
        {
            MainForm form = Start("contact3d");
            RowPlugin row = Pool(form).GetRow("Contact3D");
            // Taps before a contact is loaded, on the photo and beside it, run nothing.
            Touch(row, 20, row.Height / 2);
            Touch(row, row.Width - 20, row.Height / 2);
            TapIcon(form, "Bruno");
            Shot(row).Dispose();
            // The pump gives the row time to build its view of the contact before the field t is
            // checked.
            Pump(500);
            Assert.Equal("Bruno", Get<Microsoft.WindowsMobile.PocketOutlook.Contact>(row, "contacto").FirstName);
            Assert.NotNull(Get<object>(row, "t"));
        }

        [Fact]
        public void FlashMoviePlaysItsCommandsAndSavesItsBackgroundSlice()
        {
            string flash = Path.Combine(setup, "flash");
            string message = null;
            MainForm form = null;
            // Everything from construction through the pump runs inside Capture, so native output
            // the movie causes while loading is recorded.
            string output = NativeOutput.Capture(() =>
            {
                // The row is painted before its movie is ready.
                Answer("OK", text => message = text);
                form = new MainForm(setup, "plugins");
                // Painting the row before Show covers painting before the movie is ready.
                Shot(Pool(form).GetRow("Flash")).Dispose();
                form.Show();
                Pump(1500);
            });
            Assert.Contains("Calling 5550100", output);
            Assert.Equal("Hello from the movie", message);
            Assert.Equal("Hello from the movie", Registry.GetValue(Launcher + @"\Flash", "Message", null));
            RowPlugin row = Pool(form).GetRow("Flash");
            object ax = Get<object>(row, "ax");
            Assert.Equal("Hello from the movie", Get<Dictionary<string, string>>(ax, "variables")["message"]);
            // The movie may write files in its own folder; the next check expects nothing written
            // to the setup folder above it.
            Assert.Equal("Written by the movie", File.ReadAllText(Path.Combine(flash, "note.txt")));
            Assert.False(File.Exists(Path.Combine(setup, "escape.txt")));
            Assert.Equal("hello from the movie\n", File.ReadAllText(Path.Combine(flash, "launched.txt")));
            // background.jpg must already exist after start, before any background change.
            Assert.True(File.Exists(Path.Combine(flash, "background.jpg")), "slice saved at start");
            // A command the plug-in does not know is passed over.
            object command = Activator.CreateInstance(ax.GetType().Assembly.GetType("AxShockwaveFlashObjects._IShockwaveFlashEvents_FSCommandEvent"), "showmenu", "false");
            // The private handler is called directly with an event object built from the control's
            // own assembly; the call must finish without throwing.
            row.GetType().GetMethod("ax_FSCommand", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(row, new[] { ax, command });

            string background = Path.Combine(installation.Temp, "new.png");
            // A new 240 by 600 image is set as the launcher background.
            new Bitmap(240, 600).Save(background);
            Registry.SetValue(Launcher, "MainAppBackground", background);
            object wrapper = Get<object>(form, "wpw");
            Message settingChange = Message.Create(form.Handle, PlatformAPIs.WM_SETTINGCHANGE, IntPtr.Zero, IntPtr.Zero);
            // WM_SETTINGCHANGE is delivered straight to the form wrapper's WndProc, as if the
            // system had sent it.
            wrapper.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wrapper, new object[] { settingChange });
            using (Image slice = Image.FromFile(Path.Combine(flash, "background.jpg")))
                Assert.Equal(60, slice.Height);
        }

        static void Run(MainForm form, string parameters)
        {
            // A bare action element run through ThrottleWindow's private RunAction, reaching the
            // M2RW plug-in without an icon.
            XmlElement action = new XmlDocument().CreateElement("action");
            action.SetAttribute("execute", "M2RW");
            action.SetAttribute("parameters", parameters);
            Get<ThrottleWindow>(form, "tw").GetType().GetMethod("RunAction", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Get<ThrottleWindow>(form, "tw"), new object[] { action });
        }

        static object Value(string name)
        {
            // Returns null when the value is absent.
            return Registry.GetValue(Launcher + @"\Messaging\SMS", name, null);
        }

        [Fact]
        public void M2RWWalksTheStoreAndMarksAndShowsMessages()
        {
            MainForm form = Start("plugins");
            TapIcon(form, "Refresh");
            // Refresh walks the store: the first of four messages is selected and its fields are
            // written to the registry.
            Assert.Equal("1", Value("Selected").ToString());
            Assert.Equal("4", Value("Total").ToString());
            Assert.Equal("Carlos Ruiz", Value("Sender"));
            Assert.Equal("Keys", Value("Subject"));
            Assert.Equal("I left the keys at the front desk.", Value("Body"));
            Assert.Equal("False", Value("Read").ToString());
            TapIcon(form, "Previous");
            // Previous on the first message keeps the selection at 1.
            Assert.Equal("1", Value("Selected").ToString());
            for (int i = 0; i < 5; i++) TapIcon(form, "Next");
            // Five Next taps from 1 stop at 4, the total.
            Assert.Equal("4", Value("Selected").ToString());
            TapIcon(form, "Previous");
            TapIcon(form, "Previous");
            // Two Previous taps from 4 select message 2.
            Assert.Equal("Running late", Value("Subject"));

            TapIcon(form, "Read");
            Assert.Equal("True", Value("Read").ToString());
            XmlDocument store = new XmlDocument();
            store.Load(mapi);
            // Marking a message read also writes read="true" to the store file on disk.
            Assert.Equal("true", ((XmlElement)store.SelectSingleNode("//message[@subject='Running late']")).GetAttribute("read"));

            string details = null;
            // Registered before Details, which shows the message in a box.
            Answer("OK", text => details = text);
            TapIcon(form, "Details");
            Assert.Contains("Running late", details);

            Run(form, "SMS Jump");
            Run(form, "Nobody Next");
            Assert.Equal("2", Value("Selected").ToString());
            // The test expects both commands to leave the selection and subject as they were.
            Assert.Equal("Running late", Value("Subject"));
        }

        [Fact]
        public void RowsAreHiddenWhileTheLauncherHasNoFocus()
        {
            // The pointer rests outside the rows, so no hover reaches the calendar as a swipe.
            Pointer.MoveTo(0, 0);
            MainForm form = Start("plugins");
            RowPlugin calendar = Pool(form).GetRow("Calendar");
            List<string> events = new List<string>();
            calendar.HideEvent += () => events.Add("hide");
            calendar.ShowEvent += () => events.Add("show");
            // The form's protected OnLostFocus is called directly, standing in for losing focus.
            typeof(Control).GetMethod("OnLostFocus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
            Assert.False(calendar.Visible);
            form.Refresh();
            Pump(200);
            // A refresh of the form shows the row again.
            Assert.True(calendar.Visible);
            // Each change raises its event once, in order: hide, then show.
            Assert.Equal(new[] { "hide", "show" }, events);
        }
    }
}
