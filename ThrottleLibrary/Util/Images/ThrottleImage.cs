using System;
using System.Drawing;
using System.IO;

namespace ThrottleLibrary.Util.Images
{
    /// <summary>
    /// An image file drawn on a device context.
    /// </summary>
    public class ThrottleImage
    {
        private Bitmap bitmap;

        public ThrottleImage(string path)
        {
            // Read through File so device paths with backslashes are mapped.
            bitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
        }

        public int Width
        {
            get { return bitmap.Width; }
        }

        public int Height
        {
            get { return bitmap.Height; }
        }

        public void Draw(IntPtr hdc, int x, int y, int width, int height)
        {
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                g.DrawImage(bitmap, x, y, width, height);
            }
        }
    }
}
