/*
 * Contracts between plugins and their host: the host supplies a background image, a top offset and
 * a change event, and action plugins take string dictionaries.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ThrottleLauncher.PluginFrameWork
{
    public interface PluginParent
    {
        event RowPlugin.BackChangedEvent BackgroundChanged;
        int Top { get; }

        Image GetBackground();
    }

    public interface ActionPlugin
    {
        void Init(Dictionary<string, string> arguments);
        void SendMessage(Dictionary<string, string> arguments);
    }

}
