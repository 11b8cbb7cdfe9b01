using System.Drawing;
using ThrottleLauncher.PluginFrameWork;

namespace ThrottleLibrary.Componentes
{
    /// <summary>
    /// The place of one row plug-in in the window: its y and the skin's background behind it.
    /// </summary>
    public class PluginRow : PluginParent
    {
        private Skin skin;
        private int top;

        public PluginRow(Skin skin, int top)
        {
            this.skin = skin;
            this.top = top;
        }

        public event RowPlugin.BackChangedEvent BackgroundChanged
        {
            add { skin.BackgroundChanged += value; }
            remove { skin.BackgroundChanged -= value; }
        }

        public int Top
        {
            get { return top; }
        }

        public Image GetBackground()
        {
            return skin.backgroundImage;
        }
    }
}
