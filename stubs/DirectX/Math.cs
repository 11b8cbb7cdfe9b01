// Stand-in for Direct3D Mobile's math types (Microsoft.WindowsMobile.DirectX): Vector3 and a 4x4
// Matrix (row vectors, left-handed) with the builders ThrottleContact3D uses.
using System;

namespace Microsoft.WindowsMobile.DirectX
{
    public struct Vector3
    {
        /// <summary>
        /// These are internal here, while Direct3D Mobile's Vector3 has public X, Y and Z fields
        /// and public Normalize, Cross and Dot methods.
        /// </summary>
        internal float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        internal static Vector3 Normalize(Vector3 v)
        {
            float l = (float)Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);
            return new Vector3(v.X / l, v.Y / l, v.Z / l);
        }

        internal static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        internal static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
    }

    public struct Matrix
    {
        /// <summary>
        /// These are private here, unlike Direct3D Mobile's Matrix, whose M11 to M44 fields are
        /// public.
        /// </summary>
        private float m11, m12, m13, m14;
        private float m21, m22, m23, m24;
        private float m31, m32, m33, m34;
        private float m41, m42, m43, m44;

        /// <summary>
        /// This is private in this stub, where Direct3D Mobile offers a public static
        /// Matrix.Identity.
        /// </summary>
        private static Matrix Identity()
        {
            Matrix m = new Matrix();
            m.m11 = 1;
            m.m22 = 1;
            m.m33 = 1;
            m.m44 = 1;
            return m;
        }

        // this = this * b
        public void Multiply(Matrix b)
        {
            Matrix a = this;
            m11 = a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31 + a.m14 * b.m41;
            m12 = a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32 + a.m14 * b.m42;
            m13 = a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33 + a.m14 * b.m43;
            m14 = a.m11 * b.m14 + a.m12 * b.m24 + a.m13 * b.m34 + a.m14 * b.m44;
            m21 = a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31 + a.m24 * b.m41;
            m22 = a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32 + a.m24 * b.m42;
            m23 = a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33 + a.m24 * b.m43;
            m24 = a.m21 * b.m14 + a.m22 * b.m24 + a.m23 * b.m34 + a.m24 * b.m44;
            m31 = a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31 + a.m34 * b.m41;
            m32 = a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32 + a.m34 * b.m42;
            m33 = a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33 + a.m34 * b.m43;
            m34 = a.m31 * b.m14 + a.m32 * b.m24 + a.m33 * b.m34 + a.m34 * b.m44;
            m41 = a.m41 * b.m11 + a.m42 * b.m21 + a.m43 * b.m31 + a.m44 * b.m41;
            m42 = a.m41 * b.m12 + a.m42 * b.m22 + a.m43 * b.m32 + a.m44 * b.m42;
            m43 = a.m41 * b.m13 + a.m42 * b.m23 + a.m43 * b.m33 + a.m44 * b.m43;
            m44 = a.m41 * b.m14 + a.m42 * b.m24 + a.m43 * b.m34 + a.m44 * b.m44;
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity();
            m.m41 = x;
            m.m42 = y;
            m.m43 = z;
            return m;
        }

        public static Matrix RotationX(float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            Matrix m = Identity();
            m.m22 = c;
            m.m23 = s;
            m.m32 = -s;
            m.m33 = c;
            return m;
        }

        public static Matrix RotationY(float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            Matrix m = Identity();
            m.m11 = c;
            m.m13 = -s;
            m.m31 = s;
            m.m33 = c;
            return m;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(new Vector3(at.X - eye.X, at.Y - eye.Y, at.Z - eye.Z));
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            Matrix m = Identity();
            m.m11 = x.X; m.m12 = y.X; m.m13 = z.X;
            m.m21 = x.Y; m.m22 = y.Y; m.m23 = z.Y;
            m.m31 = x.Z; m.m32 = y.Z; m.m33 = z.Z;
            m.m41 = -Vector3.Dot(x, eye);
            m.m42 = -Vector3.Dot(y, eye);
            m.m43 = -Vector3.Dot(z, eye);
            return m;
        }

        public static Matrix PerspectiveLH(float width, float height, float zNear, float zFar)
        {
            Matrix m = new Matrix();
            m.m11 = 2 * zNear / width;
            m.m22 = 2 * zNear / height;
            m.m33 = zFar / (zFar - zNear);
            m.m34 = 1;
            m.m43 = zNear * zFar / (zNear - zFar);
            return m;
        }

        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float zNear, float zFar)
        {
            float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2);
            Matrix m = new Matrix();
            m.m11 = yScale / aspectRatio;
            m.m22 = yScale;
            m.m33 = zFar / (zFar - zNear);
            m.m34 = 1;
            m.m43 = zNear * zFar / (zNear - zFar);
            return m;
        }
    }
}
