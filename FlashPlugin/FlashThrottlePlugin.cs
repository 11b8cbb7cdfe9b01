/*
 * Hosts a Shockwave Flash ActiveX control inside a launcher row plugin, keeps it sized and
 * centered in the row, forwards its mouse input to the plugin, and lets the movie drive the device
 * through FSCommand events. The control is created lazily by the first Paint or by Init. If Init
 * runs before creation succeeds, its argument dictionary is kept and replayed once the control
 * exists. Init applies flashvars, width and movie settings, and renders the parent's background to
 * a JPEG whenever that background changes. Each FSCommand is split into a name and comma-separated
 * arguments, then dispatched to process launch, message box, phone call, registry access or file
 * writing under the movie's folder.
 */
using System;
using System.Collections.Generic;
using ThrottleLauncher.PluginFrameWork;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace FlashPlugin
{
    public class FlashThrottlePlugin : RowPlugin
    {
        /// <summary>
        /// Row height mirrored into the Flash control; ChangeSize refreshes it from Height, and the
        /// background snapshot is skipped while it is zero.
        /// </summary>
        int PrivateHeight;

        /// <summary>
        /// Used by the Call command, which passes the whole argument string as the address.
        /// </summary>
        [DllImport("cellcore.dll")]
        static extern int tapiRequestMakeCall(string sAddr,
                                            string lpszAppName,
                                            string lpszCalledParty,
                                            string lpszComment);

        [DllImport("coredll.dll")]
        public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        /// <summary>
        /// Forces an immediate repaint of this plugin's window after it is shown or resized.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int UpdateWindow(IntPtr hwnd);

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "FlashThrottlePlugin";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Stays null until creation succeeds; a failed attempt resets it to null so the next Paint
        /// retries.
        /// </summary>
        AxShockwaveFlashObjects.AxShockwaveFlash ax = null;

        /// <summary>
        /// Starts at the working-area width; a width argument in Init replaces it, and it also
        /// drives centering and the background snapshot size.
        /// </summary>
        private int maxwidth = 0;
        /// <summary>
        /// Reading Handle in the constructor creates the native window, so UpdateWindow has a valid
        /// hwnd from the start.
        /// </summary>
        IntPtr handle = IntPtr.Zero;

        /// <summary>
        /// Folder of the loaded movie and the base for relative Launch and WriteFile paths; empty
        /// until Init loads a movie.
        /// </summary>
        string flashPath = "";
        /// <summary>
        /// Set once the ready state reaches 4, after which Init no longer reloads the movie.
        /// </summary>
        bool movieLoaded = false;
        /// <summary>
        /// Last dictionary given to Init; initActiveX replays it when it creates the control late.
        /// </summary>
        Dictionary<string, string> arguments = null;
        /// <summary>
        /// Ensures the parent BackgroundChanged handler is attached only once, however often Init
        /// runs.
        /// </summary>
        bool eventInited = false;

        public FlashThrottlePlugin()
        {
            InitializeComponent();

            maxwidth = Screen.PrimaryScreen.WorkingArea.Width;
            this.Width = Screen.PrimaryScreen.WorkingArea.Width;

            this.ShowEvent += new VisibilityChangeEvent(FlashThrottlePlugin_ShowEvent);
            this.HideEvent += new VisibilityChangeEvent(FlashThrottlePlugin_HideEvent);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FlashThrottlePlugin_Paint);
            this.Resize += new EventHandler(FlashThrottlePlugin_Resize);



            handle = this.Handle;

        }

        void FlashThrottlePlugin_Paint(object sender, PaintEventArgs e)
        {
            initActiveX();
        }

        public void initActiveX()
        {
            // Records whether this call builds the control, so stored arguments are replayed only
            // after a fresh creation and not on every paint.
            bool created = (ax == null);
            if (created)
            {
                try
                {
                    ax = new global::AxShockwaveFlashObjects.AxShockwaveFlash();
                    ax.BackColor = Color.Transparent;
                    ax.Width = maxwidth;
                    ax.Height = PrivateHeight;
                    this.ax.FSCommand += new global::AxShockwaveFlashObjects._IShockwaveFlashEvents_FSCommandEventHandler(this.ax_FSCommand);
                    this.ax.OnReadyStateChange += new global::AxShockwaveFlashObjects._IShockwaveFlashEvents_OnReadyStateChangeEventHandler(this.ax_OnReadyStateChange);

                    this.Controls.Add(this.ax);

                    // The Flash control's inner child receives the input, so its MouseUp and
                    // MouseMove are relayed to this plugin.
                    if (ax.Controls.Count > 0)
                    {
                        ax.Controls[0].MouseUp += new MouseEventHandler(ax_MouseUp);
                        ax.Controls[0].MouseMove += new MouseEventHandler(ax_MouseMove);
                    }
                }
                catch (Exception err)
                {
                    Debug.WriteLine("initAx " + err);
                    // Clearing ax lets the next Paint try again; the thread then pumps pending
                    // messages and blocks for six seconds.
                    ax = null;
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(6000);
                }
            }
            // Runs even when creation failed; PrivateHeight is still updated, and the null
            // control's exception is caught inside ChangeSize.
            ChangeSize();
            // Init calls back into initActiveX, but ax is then non-null and created is false, so
            // the replay does not repeat.
            if (created && ax != null)
                if (!movieLoaded)
                    if (arguments != null) Init(arguments);
        }

        void ax_MouseMove(object sender, MouseEventArgs e)
        {
            this.OnMouseMove(e);
        }

        void ax_MouseUp(object sender, MouseEventArgs e)
        {
            this.OnMouseUp(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // No background is painted until the Flash control exists.
            if (ax != null)
            {
                PaintBackground(e.Graphics);
            }
        }

        void FlashThrottlePlugin_Resize(object sender, EventArgs e)
        {
            if (ax != null)
            {
                if (ax.Controls.Count > 0)
                {
                    // Removing before adding leaves one handler of each kind on the inner child,
                    // however many resizes occur.
                    ax.Controls[0].MouseUp -= new MouseEventHandler(ax_MouseUp);
                    ax.Controls[0].MouseMove -= new MouseEventHandler(ax_MouseMove);
                    ax.Controls[0].MouseUp += new MouseEventHandler(ax_MouseUp);
                    ax.Controls[0].MouseMove += new MouseEventHandler(ax_MouseMove);
                }
                ChangeSize();
                // Restarts the movie at its first frame after each resize.
                ax.Rewind();
                UpdateWindow(handle);
            }
        }

        private void ChangeSize()
        {
            try
            {
                PrivateHeight = this.Height;
                ax.Width = maxwidth;
                // Centers the control on the full screen width; for example 480 wide with maxwidth
                // 240 gives Left = 120.
                ax.Left = ((Screen.PrimaryScreen.Bounds.Width - maxwidth) / 2);
                ax.Height = PrivateHeight;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Exception resizing flash " + e);
            }
        }

        void FlashThrottlePlugin_HideEvent()
        {
        }

        void FlashThrottlePlugin_ShowEvent()
        {
            UpdateWindow(handle);
        }

        /// <summary>
        /// Renders the parent background behind the control into a JPEG at the backgroundpath
        /// argument; Init calls it directly and the parent's BackgroundChanged event calls it
        /// again.
        /// </summary>
        void FlashThrottlePlugin_BackgroundChanged()
        {
            if ((arguments != null) && (arguments.ContainsKey("backgroundpath")) && (PrivateHeight > 0))
            {
                Bitmap b = new Bitmap(maxwidth, PrivateHeight);
                Graphics g = Graphics.FromImage(b);
                // The negative offset aligns the bitmap's origin with the control's left edge; 480
                // screen and 240 width gives -120.
                this.PaintBackground(g, new Point(-((Screen.PrimaryScreen.Bounds.Width - maxwidth) / 2), 0));
                g.Dispose();
                Debug.WriteLine("Saving background to: " + arguments["backgroundpath"]);
                b.Save(arguments["backgroundpath"], ImageFormat.Jpeg);
                b.Dispose();
            }
        }

        /// <summary>
        /// Matched case-insensitively against the command name; names that don't parse end the
        /// handler.
        /// </summary>
        private enum FSCommands
        {
            Launch, MessageBox, Reload, ReadRegistry, WriteRegistry, Call, ContactDetails, WriteFile
        }


        private void ax_FSCommand(object sender, AxShockwaveFlashObjects._IShockwaveFlashEvents_FSCommandEvent e)
        {
            // Splits only at the first comma, so "app.exe,-a,b" gives "app.exe" and "-a,b".
            int commaIndex = e.args.IndexOf(",");
            string firstParam = e.args;
            string secondParam = "";
            if (commaIndex >= 0)
            {
                firstParam = e.args.Substring(0, commaIndex);
                secondParam = e.args.Substring(commaIndex + 1);
            }

            Debug.WriteLine("Flash Command!!" + e.command + " - " + e.args);

            FSCommands comando;
            if (!Enum.TryParse(e.command, true, out comando)) return;
            Debug.WriteLine("Wrapped Command!!" + comando);
            switch (comando)
            {
                case FSCommands.Launch:

                    // A path with no leading backslash and no colon is taken as relative:
                    // "game.exe" becomes flashPath + "\game.exe".
                    if ((firstParam[0] != '\\') && (firstParam.IndexOf(':') < 0))
                    {
                        firstParam = flashPath + "\\" + firstParam;
                    }
                    Debug.WriteLine("Flash Launch!!" + firstParam + " - " + secondParam);
                    Process.Start(firstParam, secondParam);
                    break;
                case FSCommands.MessageBox:
                    // Shows the whole argument string, not just the first parameter.
                    MessageBox.Show(e.args);
                    break;
                case FSCommands.Call:
                    tapiRequestMakeCall(e.args, null, null, null);
                    break;
                case FSCommands.ReadRegistry:
                    // Arguments are "flashVariable,full registry path"; the value, or an empty
                    // string if absent, is pushed into the movie as text.
                    string[] parameters = e.args.Split(',');

                    Debug.WriteLine("Flash ReadingRegistry!!" + parameters[0] + " - " + parameters[1]);
                    Debug.WriteLine("Flash ReadingRegistry Value:!!" + readKey(parameters[1]));

                    ax.SetVariable(parameters[0], readKey(parameters[1]).ToString());
                    break;
                case FSCommands.WriteRegistry:
                    // Arguments are "full registry path,value"; only the text before a second
                    // comma is written, as a string.
                    string[] parameters2 = e.args.Split(',');

                    setKey(parameters2[0], parameters2[1]);
                    break;
                case FSCommands.WriteFile:
                    Debug.WriteLine("-->Init");
                    try
                    {
                        // Splits at the first comma so the contents may contain commas; with no
                        // comma Substring throws, which the catch below logs.
                        int index = e.args.IndexOf(',');
                        Debug.WriteLine("-->Init" + index);
                        string fichero = e.args.Substring(0, index);
                        string contenido = e.args.Substring(index + 1);
                        Debug.WriteLine("-->" + this.flashPath);
                        if (!StaysInMovieFolder(fichero))
                        {
                            throw new ArgumentException("File name must be relative to the movie folder: " + fichero);
                        }

                        // Overwrites any existing file, since append is false.
                        System.IO.StreamWriter sw = new System.IO.StreamWriter(this.flashPath + "\\" + fichero, false);
                        sw.Write(contenido);
                        sw.Close();
                    }
                    catch (System.Exception err)
                    {
                        Debug.WriteLine("-->" + err);
                    }
                    break;

            }


        }

        /// <summary>
        /// Returns false if any segment split on either slash trims to exactly "..";
        /// "saves/../x.txt" fails, "a..b.txt" passes.
        /// </summary>
        private static bool StaysInMovieFolder(string name)
        {
            foreach (string part in name.Split('\\', '/'))
            {
                if (part.Trim() == "..")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Splits at the last backslash: "HKEY_CURRENT_USER\Software\App\Score" gives key
        /// "HKEY_CURRENT_USER\Software\App" and value name "Score".
        /// </summary>
        private static void setKey(string key, object value)
        {
            string raiz = key.Substring(0, key.LastIndexOf(@"\"));
            string nombre = key.Substring(key.LastIndexOf(@"\") + 1);


            Microsoft.Win32.Registry.SetValue(raiz, nombre, value);
        }

        private static object readKey(string key)
        {
            string raiz = key.Substring(0, key.LastIndexOf(@"\"));
            string nombre = key.Substring(key.LastIndexOf(@"\") + 1);


            // Null here means the key or value is missing; both become an empty string for the
            // caller.
            object rdo = Microsoft.Win32.Registry.GetValue(raiz, nombre, null);
            Debug.WriteLine("" + raiz + "," + nombre + "->" + rdo);
            if (rdo != null)
            {
                return rdo;
            }
            else
                return "";
        }

        private void ax_OnReadyStateChange(object sender, global::AxShockwaveFlashObjects._IShockwaveFlashEvents_OnReadyStateChangeEvent e)
        {

            if (e.newState == 4)
            {
                movieLoaded = true;
                ax.Play();
            }
        }

        /// <summary>
        /// Creates the control first, subscribes to background changes once, stores the arguments,
        /// then loads settings only if the control exists and no movie has finished loading yet.
        /// </summary>
        public override void Init(Dictionary<string, string> arguments)
        {
            Debug.WriteLine("Init " + arguments);

            initActiveX();
            if (!eventInited)
            {
                eventInited = true;
                this.Parent.BackgroundChanged += new BackChangedEvent(FlashThrottlePlugin_BackgroundChanged);
            }
            base.Init(arguments);
            this.arguments = arguments;
            FlashThrottlePlugin_BackgroundChanged();
            if ((ax != null) && (!movieLoaded))
            {
                movieLoaded = false;

                if (arguments.ContainsKey("flashvars"))
                {
                    ax.FlashVars = arguments["flashvars"];
                }

                if (arguments.ContainsKey("width"))
                {
                    maxwidth = int.Parse(arguments["width"]);
                    if (Screen.PrimaryScreen.Bounds.Width > 320)
                    {
                        // On screens wider than 320 pixels the width argument is doubled; "240"
                        // becomes 480 and on a 480-wide screen Left is 0.
                        maxwidth *= 2;
                    }
                    try
                    {
                        ax.Width = maxwidth;
                        ax.Left = ((Screen.PrimaryScreen.Bounds.Width - maxwidth) / 2);
                    }
                    catch (Exception) { }
                }

                if (arguments.ContainsKey("movie"))
                {
                    string url = arguments["movie"].Replace("\\", "/");

                    ax.LoadMovie(0, "file://" + url);

                    // Uses the original path so flashPath keeps Windows separators for later path
                    // joins.
                    flashPath = new System.IO.FileInfo(arguments["movie"]).DirectoryName;
                    Debug.WriteLine("Cargando Flash " + url);
                }

            }

        }
    }
}
