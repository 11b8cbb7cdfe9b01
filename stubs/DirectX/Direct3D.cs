// Stand-in for Direct3D Mobile (Microsoft.WindowsMobile.DirectX.Direct3D): the device keeps the
// state ThrottleContact3D sets and draws nothing; textures are loaded from their files.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.WindowsMobile.DirectX.Direct3D
{
    public enum DeviceType { Default }

    public enum CreateFlags { None }

    public enum SwapEffect { Discard }

    public enum Usage { None }

    public enum Pool { SystemMemory }

    public enum LockFlags { None }

    public enum ClearFlags { Target }

    public enum PrimitiveType { TriangleList }

    public enum LightType { Directional }

    [Flags]
    public enum VertexFormats { Position = 0x2, Normal = 0x10, Texture1 = 0x100 }

    public static class CustomVertex
    {
        public struct PositionNormalTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;

            private float x, y, z, nx, ny, nz, tu, tv;

            public PositionNormalTextured(float x, float y, float z, float nx, float ny, float nz, float tu, float tv)
            {
                this.x = x;
                this.y = y;
                this.z = z;
                this.nx = nx;
                this.ny = ny;
                this.nz = nz;
                this.tu = tu;
                this.tv = tv;
            }
        }
    }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
    }

    public struct Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class Transforms
    {
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
    }

    public class Light
    {
        public Color Diffuse { get; set; }
        public LightType Type { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 Position { get; set; }
        public bool Enabled { get; set; }

        public void Update()
        {
        }
    }

    public class Lights
    {
        private Dictionary<int, Light> lights = new Dictionary<int, Light>();

        public Light this[int index]
        {
            get
            {
                if (!lights.ContainsKey(index))
                {
                    lights[index] = new Light();
                }
                return lights[index];
            }
        }
    }

    public class RenderStates
    {
        public Color Ambient { get; set; }
    }

    public class Device : IDisposable
    {
        private Transforms transform = new Transforms();
        private Lights lights = new Lights();
        private RenderStates renderState = new RenderStates();

        /// <summary>
        /// Every argument is ignored and nothing can fail here, unlike Direct3D Mobile, which
        /// creates the device on the window and throws when it cannot.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle, CreateFlags behaviorFlags, PresentParameters presentationParameters)
        {
        }

        public Viewport Viewport { get; set; }

        public Transforms Transform
        {
            get { return transform; }
        }

        public Lights Lights
        {
            get { return lights; }
        }

        public RenderStates RenderState
        {
            get { return renderState; }
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void Present()
        {
        }

        public void SetTexture(int stage, Texture texture)
        {
        }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void Dispose()
        {
        }
    }

    public class VertexBuffer : IDisposable
    {
        private Array data;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            data = Array.CreateInstance(typeVertexType, numVerts);
        }

        /// <summary>
        /// The offset and flags are ignored, and the same array is returned each time, so writes
        /// stay in it without Unlock; in Direct3D Mobile the lock starts at offsetToLock.
        /// </summary>
        public Array Lock(int offsetToLock, LockFlags flags)
        {
            return data;
        }

        public void Unlock()
        {
        }

        public void Dispose()
        {
        }
    }

    public class Texture : IDisposable
    {
        private Bitmap image;

        internal Texture(Bitmap image)
        {
            this.image = image;
        }

        public void Dispose()
        {
            image.Dispose();
        }
    }

    public static class TextureLoader
    {
        // The picture is copied, so the file can be deleted at once.
        public static Texture FromFile(Device device, string srcFile)
        {
            // The device is not used, unlike Direct3D Mobile, which creates the texture on that
            // device.
            using (Bitmap b = new Bitmap(srcFile))
            {
                return new Texture(new Bitmap(b));
            }
        }
    }
}
