using System;
using System.Drawing;
using ThrottleLauncher.PluginFrameWork;

namespace ThrottleLibrary
{
    /// <summary>
    /// The colours and background image of a setup.
    /// </summary>
    public class Skin
    {
        public event RowPlugin.BackChangedEvent BackgroundChanged;

        private Image image = null;
        public Color backColor = Color.White;
        public Color foreColor = Color.Black;

        public Image backgroundImage
        {
            get { return image; }
            set
            {
                image = value;
                if (BackgroundChanged != null) BackgroundChanged();
            }
        }

        /// <summary>
        /// A new brush that the caller disposes: the image tiled, or the back colour.
        /// </summary>
        public Brush background
        {
            get
            {
                if (image != null) return new TextureBrush(image);
                return new SolidBrush(backColor);
            }
        }
    }
}
