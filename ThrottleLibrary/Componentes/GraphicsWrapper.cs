/*
 * Holds a Graphics so it can be passed around as one reference.
 */
using System.Drawing;

namespace ThrottleLibrary.Componentes
{
    public class GraphicsWrapper
    {
        public Graphics g;

        public GraphicsWrapper(Graphics g)
        {
            this.g = g;
        }
    }
}
