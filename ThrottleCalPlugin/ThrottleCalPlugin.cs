/*
 * Draws a six-week month calendar for a launcher row and marks the days that have appointments in
 * the Pocket Outlook store. A tap on a day starts an external program for that date, and long
 * swipes move the view by a month or a year. OnPaint renders into a bitmap through
 * CalendarForDate, which works out the grid's first date and asks GetDateInfo for a cached
 * DateInfo keyed by that date. DateInfo loads appointments on a worker thread and raises Loaded,
 * and di_Loaded sends a Refresh back to the UI thread. The mouse handlers share mousedown, drag
 * and dragged to tell taps apart from swipes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Forms;
using ThrottleLauncher.PluginFrameWork;
using Microsoft.WindowsMobile.PocketOutlook;
using System.Threading;

namespace ThrottleCalPlugin
{
    public class ThrottleCalPlugin : RowPlugin
    {

        /// <summary>
        /// Where the current press started; MouseMove and MouseUp measure distances from it, and a
        /// swipe resets it to Point.Empty.
        /// </summary>
        Point mousedown = Point.Empty;
        public Boolean drag = false;
        /// <summary>
        /// Set once a swipe has changed the month or year, so later moves in the same gesture are
        /// ignored until the next MouseDown.
        /// </summary>
        public Boolean dragged = false;
        /// <summary>
        /// Program started by a tap; the "app" Init argument replaces it.
        /// </summary>
        public String launch = "poutlook";
        Color lineColor = Color.White;
        Color daysColor = Color.White;
        Color todayColor = Color.Green;
        Color titleColor = Color.White;
        Color appointmentColor = Color.Red;
        /// <summary>
        /// Off-screen image of the whole control; HideEvent frees it and OnPaint rebuilds it when
        /// it is null or the width has changed.
        /// </summary>
        Bitmap backbuffer = null;
        /// <summary>
        /// Any date in the month on display; swipes move it by whole months or years.
        /// </summary>
        DateTime currentDate = DateTime.Now;
        /// <summary>
        /// First date in the last painted grid, as returned by CalendarForDate; MouseUp and
        /// di_Loaded both compare against it.
        /// </summary>
        DateTime startDate = DateTime.Now;

        /// <summary>
        /// Margins and the title band height are doubled in the constructor on screens wider than
        /// 320 pixels.
        /// </summary>
        int marginx = 10;
        int marginy = 10;

        /// <summary>
        /// Height of the month title band above the weekday header.
        /// </summary>
        int extratop = 12;

        private IContainer components = null;
        
        /// <summary>
        /// Appointment days for the 42-day window that starts at Date, loaded in the background.
        /// </summary>
        public class DateInfo
        {
            DateTime date;
            public delegate void LoadingEnded(DateInfo sender);
            public DateInfo(DateTime date)
            {
                this.date = date;
            }
            /// <summary>
            /// Keyed by the local midnight of a day as a UTC file time; a finished load replaces
            /// the whole dictionary rather than editing it.
            /// </summary>
            Dictionary<long, DateTime> appointments = new Dictionary<long, DateTime>();
            /// <summary>
            /// Non-null while a load is running, so Load starts no second thread until load clears
            /// it.
            /// </summary>
            Thread th = null;

            public Dictionary<long, DateTime> Appointments
            {
                get { return appointments; }
            }
            public DateTime Date
            {
                get { return date; }
            }
            public event LoadingEnded Loaded;
            public void Load()
            {
                if (th == null)
                {
                    th = new Thread(load);
                    th.Start();
                }
            }
            private void load()
            {
                // Filled apart from the published dictionary, so readers keep seeing the previous
                // result until the swap.
                Dictionary<long, DateTime> apps = new Dictionary<long, DateTime>();
                try
                {
                    lock (GetOL())
                    {
                        // The range is 42 days, which matches the six date rows of seven cells
                        // drawn from the grid start.
                        List<Appointment> appoints = GetDateRangeInfo(date, new DateTime(date.Ticks).AddDays(42));
                        foreach (Appointment app in appoints)
                        {
                            DateTime start = app.Start;
                            // Midnight of the start day, converted the same way CalendarForDate
                            // converts each cell date, so the keys match; only the first
                            // appointment found for a day is kept.
                            long idx = new DateTime(start.Year, start.Month, start.Day).ToFileTimeUtc();
                            if (!apps.ContainsKey(idx)) apps[idx] = start;
                        }
                    }

                    appointments = apps;
                    // Raised on the worker thread, so handlers must marshal any UI work.
                    if (Loaded != null) Loaded(this);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("Calendar Exception: " + e);
                }
                // Cleared even after an exception, so a later Update can start a new load.
                th = null;
            }

            /// <summary>
            /// GetDateInfo calls this for every cache hit, which means every paint after the first
            /// reloads the window.
            /// </summary>
            public void Update()
            {
                Load();
            }

            private List<Appointment> GetDateRangeInfo(DateTime dstart, DateTime dend)
            {
                List<Appointment> ret = new List<Appointment>();
                try
                {
                    string sstart = dstart.ToShortDateString();
                    string send = dend.ToShortDateString();
                    // Inclusive filter on the Start field, written with short date strings in the
                    // current culture.
                    string Restrict = "[Start] >= \"" + sstart + "\" AND [Start] <= \"" + send + "\"";
                    AppointmentCollection appts = GetOL().Restrict(Restrict);
                    foreach (Appointment a in appts)
                    {
                        ret.Add(a);
                    }
                }
                catch (Exception e)
                {
                    // On failure the appointments collected so far are still returned.
                    Debug.WriteLine("" + e);
                }
                return ret;
            }
        }
        /// <summary>
        /// Cache of loaders, one per grid start date; GetDateInfo only adds to it.
        /// </summary>
        public List<DateInfo> DateInfoStack = new List<DateInfo>();

        /// <summary>
        /// A single session shared by every instance, created on the first GetOL call.
        /// </summary>
        private static OutlookSession ol = null;
        private static AppointmentCollection GetOL()
        {
            if (ol == null)
            {
                ol = new OutlookSession();
            }
            return ol.Appointments.Items;
        }

        delegate void VoidDelegate();

        /// <summary>
        /// Looks up the cache by exact DateTime equality; grid start dates are midnights, so
        /// repeated paints of the same month find the same entry.
        /// </summary>
        public DateInfo GetDateInfo(DateTime date)
        {
            DateInfo dateInfo = null;
            
            foreach (DateInfo c in DateInfoStack)
            {
                if (c.Date == date)
                {
                    dateInfo = c;
                    break;
                }
            }

            if (dateInfo == null)
            {
                dateInfo = new DateInfo(date);
                // Subscribing before Load ensures a quick load cannot finish without notifying the
                // control.
                dateInfo.Loaded += new DateInfo.LoadingEnded(di_Loaded);
                dateInfo.Load();
                DateInfoStack.Add(dateInfo);
            }
            else
            {
                dateInfo.Update();
            }

            return dateInfo;
        }

        private int GetRelativeDayNumberForPoint(Point e)
        {
            // Integer division happens before the float assignment, so a 240-pixel width gives
            // (240 - 20) / 7 = 31, not 31.43. The cells are the ones CalendarForDate draws: below
            // the title, 7 rows counting the weekday header row.
            float w = (this.Width - marginx * 2 ) / 7;
            float h = (this.Height - marginy * 2 - extratop) / 7;

            int x = (int)(((e.X - marginx)) / w);
            int y = (int)(((e.Y - marginy - extratop)) / h);
            // The right margin holds no day.
            if (x > 6) return -1;

            // Row 0 is the weekday header, so its points give -7 to -1. Example at the default
            // 240x196 size: w = 31 and h = (196 - 20 - 12) / 7 = 23, so the point (50, 60) gives x
            // = 40 / 31 = 1 and y = 38 / 23 = 1, which is cell 1.
            return ((y-1) * 7 + x);
        }

        /// <summary>
        /// A tap counts only if it stays within 12 pixels of the press and both points land on the
        /// same cell in 0 to 41. It then starts launch with that cell's date, computed as startDate
        /// plus the cell offset.
        /// </summary>
        void ThrottleCalPlugin_MouseUp(object sender, MouseEventArgs e)
        {
            bool is_a_click = (Math.Abs(e.X - mousedown.X) <= 12 && Math.Abs(e.Y - mousedown.Y) <= 12);
            // A drag flag, whether set by MouseMove or here, ends the gesture without launching
            // and is cleared for the next one.
            if (!is_a_click) { drag = true; }
            if (drag)
            {
                drag = false;
                return;
            }

            
            int offset_day = GetRelativeDayNumberForPoint(new Point(e.X,e.Y));
            if (offset_day >= 0 && offset_day < 42 && offset_day == GetRelativeDayNumberForPoint(mousedown))
            {
                Debug.WriteLine("EXEC: " + launch + " calendar -d" + startDate.AddDays(offset_day).ToString("yyyyMMdd") + " -vd");
                Process.Start(launch, "calendar -d" + startDate.AddDays(offset_day).ToString("yyyyMMdd") + " -vd");
            }

        }

        /// <summary>
        /// Each press starts a new gesture with both flags cleared.
        /// </summary>
        void ThrottleCalPlugin_MouseDown(object sender, MouseEventArgs e)
        {
            drag = false;
            dragged = false;
            mousedown = new Point(e.X, e.Y);
        }

        /// <summary>
        /// Loads for grids no longer on screen are ignored; Invoke moves the repaint onto the UI
        /// thread.
        /// </summary>
        void di_Loaded(DateInfo sender)
        {
            if(startDate == sender.Date) 
            Invoke(new VoidDelegate(this.Refresh));
        }

        /// <summary>
        /// Frees the bitmap while hidden; the next OnPaint recreates it.
        /// </summary>
        void ThrottleCalPlugin_HideEvent()
        {
            if (backbuffer != null)
            {
                backbuffer.Dispose();
                backbuffer = null;
            }
        }

        void ThrottleCalPlugin_ShowEvent()
        {
        }

        public ThrottleCalPlugin()
        {
            // Screens wider than 320 pixels use doubled margins to match their higher resolution.
            int scale = Screen.PrimaryScreen.WorkingArea.Width > 320 ? 2 : 1;

            marginx *= scale;
            marginy *= scale;
            extratop *= scale;
            

            InitializeComponent();
            this.MouseMove += new MouseEventHandler(ThrottleCalPlugin_MouseMove);
            ShowEvent += new RowPlugin.VisibilityChangeEvent(ThrottleCalPlugin_ShowEvent);
            HideEvent += new RowPlugin.VisibilityChangeEvent(ThrottleCalPlugin_HideEvent);

            MouseDown += new MouseEventHandler(ThrottleCalPlugin_MouseDown);
            MouseUp += new MouseEventHandler(ThrottleCalPlugin_MouseUp);
        }

        /// <summary>
        /// Movement beyond 12 pixels marks a drag. A horizontal move past 60% of the width changes
        /// the month, and otherwise a vertical move past 60% of the height changes the year.
        /// Example: at width 240 the threshold is 144 pixels, and a move to the left makes dir +1,
        /// which shows the next month.
        /// </summary>
        void ThrottleCalPlugin_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragged) return;
            bool is_a_click = (Math.Abs(e.X - mousedown.X) <= 12 && Math.Abs(e.Y - mousedown.Y) <= 12);
            if (!is_a_click) { drag = true; }

            int dir = -Math.Sign(e.X - mousedown.X);
            if (Math.Abs(e.X - mousedown.X) > Width * 0.6)
            {
                dragged = true;
                mousedown = Point.Empty;
                currentDate = currentDate.AddMonths(dir);
                Refresh();
            }
            else if (Math.Abs(e.Y - mousedown.Y) > Height * 0.6)
            {
                dir = -Math.Sign(e.Y - mousedown.Y);
                dragged = true;
                mousedown = Point.Empty;
                currentDate = currentDate.AddYears(dir);
                Refresh();
            }
            
        }

        /// <summary>
        /// Reads "r,g,b" as decimal integers into an opaque color; it throws if there are fewer
        /// than three parts, a part is not a number, or a value falls outside 0 to 255.
        /// </summary>
        public static Color getColorFromString(string s)
        {
            string[] cl = s.Split(',');
            int r = int.Parse(cl[0]);
            int g = int.Parse(cl[1]);
            int b = int.Parse(cl[2]);
            return System.Drawing.Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Keys that are not present keep the default color or program.
        /// </summary>
        public override void Init(Dictionary<string, string> arguments)
        {
            base.Init(arguments);
            if (arguments.ContainsKey("app"))
            {
                launch = arguments["app"];
            }

            if (arguments.ContainsKey("LineColor"))
            {
                lineColor = getColorFromString(arguments["LineColor"]);

            }
            if (arguments.ContainsKey("DaysColor"))
            {
                daysColor = getColorFromString(arguments["DaysColor"]);

            }
            if (arguments.ContainsKey("TodayColor"))
            {
                todayColor = getColorFromString(arguments["TodayColor"]);

            }
            if (arguments.ContainsKey("TitleColor"))
            {
                titleColor = getColorFromString(arguments["TitleColor"]);

            }
            if (arguments.ContainsKey("AppointmentColor"))
            {
                appointmentColor = getColorFromString(arguments["AppointmentColor"]);

            }



        }

        /// <summary>
        /// Left empty so no separate erase happens; OnPaint paints the background into the bitmap
        /// instead.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            
        }

        /// <summary>
        /// Draws the title, the weekday header, the grid lines and 42 day cells, and returns the
        /// first date in the grid.
        /// </summary>
        private DateTime CalendarForDate(Graphics g, DateTime currentDate)
        {
            DateTime date = currentDate;

            int width = Width - marginx * 2 ;
            int height = Height - marginy * 2 - extratop;


            // Integer division, the same as in GetRelativeDayNumberForPoint, so the drawn cells
            // and the hit test agree.
            float cls = width / 7 ; // Column Size
            float rls = height / 7 ; // Row Size

            String[] daynames = DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames;
            StringFormat sf = new StringFormat(StringFormatFlags.NoClip);
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Near;
            // MONTH TITLE
            string currentMonth = DateTimeFormatInfo.CurrentInfo.MonthNames[currentDate.Month-1];
            // Upper-cases only the first letter of the culture's month name.
            currentMonth = currentMonth[0].ToString().ToUpper()[0] + currentMonth.Substring(1);
            var fontFamily = System.Drawing.FontFamily.GenericSansSerif;
            string ffamily = fontFamily.Name;
            // Only the family name is used after this, for each Font created below.
            fontFamily.Dispose();

            using (Font font = new Font(ffamily, 13, FontStyle.Bold))
            using (SolidBrush brush = new SolidBrush(titleColor))
                g.DrawString(currentMonth + " - " + currentDate.Year, font, brush, new RectangleF(0, 0, (float)Screen.PrimaryScreen.WorkingArea.Width, (float)extratop), sf);
            
            // Days
            sf.LineAlignment = StringAlignment.Center;
            
            // One header cell per column, showing the first letter of the day name.
            for (int i = 0; i < 7; i++)
            {
                // daynames starts at Sunday, so each column reads the name as many days on as the
                // culture's first day of week, wrapping back to Sunday.
                int j = (i + (int)DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek) % 7;

                using (Font font = new Font(ffamily, 12, FontStyle.Bold))
                using (SolidBrush brush = new SolidBrush(daysColor))
                    g.DrawString(""+daynames[j].ToUpper()[0], font, brush, new RectangleF(marginx + cls * i, marginy + extratop, cls, rls), sf);
            }

            // Six vertical lines separate the seven columns.
            for (int i = 1; i < 7; i++)
            {
                int x = (int)(marginx + (i) * cls);
                using (Pen pen = new Pen(this.lineColor))
                    g.DrawLine(pen, x, marginy + extratop, x, height + marginy);
            }

            // Line under the weekday header row.
            using (Pen pen = new Pen(this.lineColor))
                g.DrawLine(pen, marginx, (int)(marginy + rls+extratop), width + marginx, (int)(marginy + rls+extratop));

            // Set date to first visible date
            DateTime dt = new DateTime(currentDate.Year, currentDate.Month, 1, 0, 0, 0);
            int steps = 0;
            // Steps back from the first of the month to the culture's first day of the week, which
            // takes at most six steps. Example: a month that starts on a Wednesday, with Sunday as
            // the first day, steps back three days.
            while (steps++ < 10 && dt.DayOfWeek != DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek)
            {
                dt = dt.AddDays(-1);
            }

            date = dt;
            // The first call for a start date returns an empty dictionary, and the grid is
            // recolored once Loaded fires.
            Dictionary<long, DateTime> apps = GetDateInfo(dt).Appointments;
            if (apps == null)
            {
                apps = new Dictionary<long, DateTime>(); // Empty
            }

            for (int i = 1; i < 7; i++)
            {
                for (int j = 0; j < 7; j++)
                {

                    // Days of the shown month are bold at size 10 and other days regular at size
                    // 9; days with appointments use appointmentColor.
                    using (Font font = new Font(ffamily, dt.Month == currentDate.Month ? 10 : 9, dt.Month == currentDate.Month ? FontStyle.Bold : FontStyle.Regular))
                    using (SolidBrush brush = new SolidBrush(apps.ContainsKey(dt.ToFileTimeUtc()) ? appointmentColor : daysColor))
                        g.DrawString("" + dt.Day, font, brush, new RectangleF(marginx + cls * j, marginy + rls * i + extratop, cls, rls), sf);

                    // Today is framed, matched by comparing short date strings.
                    if (dt.ToShortDateString() == DateTime.Now.ToShortDateString())
                    {
                        using (Pen pen = new Pen(todayColor))
                            g.DrawRectangle(pen, new Rectangle((int)(marginx + cls * j), (int)(marginy + rls * i + extratop), (int)cls, (int)rls));
                    }
                    dt = dt.AddDays(1);

                }


            }
            sf.Dispose();
            return date;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Resizes to the screen width and returns without drawing, leaving the next paint to
            // draw at the new size.
            if(Width != Screen.PrimaryScreen.Bounds.Width )
            {
                Width = Screen.PrimaryScreen.Bounds.Width;
                return;
            }
            if(backbuffer != null)
            {
                // Shows the previous image while the new one is drawn.
                e.Graphics.DrawImage(backbuffer, 0, 0);
            }
            if (backbuffer == null || backbuffer.Width != Width)
            {
                if (backbuffer != null) backbuffer.Dispose();
                backbuffer = new Bitmap(Width, Height);
            }

            using (Graphics g = Graphics.FromImage(backbuffer))
            {
                PaintBackground(g);
                // Keeps startDate in step with what is shown, for hit testing and load filtering.
                startDate = CalendarForDate(g, currentDate);
            }
            e.Graphics.DrawImage(backbuffer,0,0);

        }

        /// <summary>
        /// Frees the designer container, then lets the base control clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a 240x196 default size with DPI-based scaling.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "ThrottleCalPlugin";
            this.Size = new System.Drawing.Size(240, 196);
            this.ResumeLayout(false);
        }

    }
}
