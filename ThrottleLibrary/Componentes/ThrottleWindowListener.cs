using System;
using System.Drawing;

namespace ThrottleLibrary.Componentes
{
    /// <summary>
    /// The window that a ThrottleWindow draws on and is driven by.
    /// </summary>
    public interface ThrottleWindowListener
    {
        bool isFocused();
        IntPtr GetHandle();
        void throwResize();
        Point GetSize();
        Skin GetSkin();
        GraphicsWrapper GetGraphics();
        void FillBackground(GraphicsWrapper g, Rectangle rect);
        void minimize();
        void Close();
        void Hide();
        object Invoke(Delegate a);
    }
}
