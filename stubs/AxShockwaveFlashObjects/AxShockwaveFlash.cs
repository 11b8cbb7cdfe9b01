// Stand-in for the Flash player ActiveX control (AxShockwaveFlashObjects.AxShockwaveFlash).
// A plain Control that draws nothing: LoadMovie reads the movie file as text and then raises
// OnReadyStateChange(4); Play raises FSCommand for every fscommand("command","args") in that text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public delegate void _IShockwaveFlashEvents_FSCommandEventHandler(object sender, _IShockwaveFlashEvents_FSCommandEvent e);

    public delegate void _IShockwaveFlashEvents_OnReadyStateChangeEventHandler(object sender, _IShockwaveFlashEvents_OnReadyStateChangeEvent e);

    public class _IShockwaveFlashEvents_FSCommandEvent
    {
        public string command;
        public string args;

        public _IShockwaveFlashEvents_FSCommandEvent(string command, string args)
        {
            this.command = command;
            this.args = args;
        }
    }

    public class _IShockwaveFlashEvents_OnReadyStateChangeEvent
    {
        public int newState;

        public _IShockwaveFlashEvents_OnReadyStateChangeEvent(int newState)
        {
            this.newState = newState;
        }
    }

    public class AxShockwaveFlash : Control
    {
        private string movie = "";
        private Dictionary<string, string> variables = new Dictionary<string, string>();

        public event _IShockwaveFlashEvents_FSCommandEventHandler FSCommand;
        public event _IShockwaveFlashEvents_OnReadyStateChangeEventHandler OnReadyStateChange;

        public AxShockwaveFlash()
        {
            // The caller sets BackColor to Color.Transparent.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public string FlashVars { get; set; }

        public void LoadMovie(int layer, string url)
        {
            string path = url;
            if (path.StartsWith("file://"))
            {
                path = path.Substring("file://".Length);
            }
            movie = File.ReadAllText(path);

            // As with the player, the movie is ready only after LoadMovie has returned.
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
            BeginInvoke(new MethodInvoker(MovieLoaded));
        }

        private void MovieLoaded()
        {
            if (OnReadyStateChange != null)
            {
                OnReadyStateChange(this, new _IShockwaveFlashEvents_OnReadyStateChangeEvent(4));
            }
        }

        public void Play()
        {
            foreach (Match m in Regex.Matches(movie, "fscommand\\(\\s*\"([^\"]*)\"\\s*,\\s*\"([^\"]*)\"\\s*\\)"))
            {
                if (FSCommand != null)
                {
                    FSCommand(this, new _IShockwaveFlashEvents_FSCommandEvent(m.Groups[1].Value, m.Groups[2].Value));
                }
            }
        }

        /// <summary>
        /// Rewind does nothing in this stub, unlike the Flash control, which returns the movie to
        /// its first frame.
        /// </summary>
        public void Rewind()
        {
        }

        /// <summary>
        /// Values are only stored in this stub, where no movie reads them, unlike the Flash
        /// control, which sets the variable in the running movie.
        /// </summary>
        public void SetVariable(string name, string value)
        {
            variables[name] = value;
        }
    }
}
