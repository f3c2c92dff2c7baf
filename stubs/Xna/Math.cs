// Stand-in for the XNA Framework 3.1 math types (Vector3, Vector4, Quaternion, Matrix, Plane,
// MathHelper): only the members the project calls, with the real work handed on to System.Numerics.
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }

        internal Vector3(N.Vector3 value) : this(value.X, value.Y, value.Z)
        { }

        internal N.Vector3 ToNumerics() { return new N.Vector3(X, Y, Z); }

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }
        public static Vector3 UnitX { get { return new Vector3(1, 0, 0); } }
        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }
        public static Vector3 UnitZ { get { return new Vector3(0, 0, 1); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 Down { get { return new Vector3(0, -1, 0); } }
        public static Vector3 Left { get { return new Vector3(-1, 0, 0); } }
        public static Vector3 Right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 Forward { get { return new Vector3(0, 0, -1); } }
        public static Vector3 Backward { get { return new Vector3(0, 0, 1); } }

        public float Length() { return ToNumerics().Length(); }

        /// <summary>
        /// In place; a zero vector becomes NaN in every component, as in XNA.
        /// </summary>
        public void Normalize() { this = new Vector3(N.Vector3.Normalize(ToNumerics())); }

        public static Vector3 Normalize(Vector3 value) { value.Normalize(); return value; }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(N.Vector3.Cross(a.ToNumerics(), b.ToNumerics())); }
        public static float Dot(Vector3 a, Vector3 b) { return N.Vector3.Dot(a.ToNumerics(), b.ToNumerics()); }
        public static Vector3 Transform(Vector3 value, Quaternion rotation) { return new Vector3(N.Vector3.Transform(value.ToNumerics(), rotation.ToNumerics())); }
        public static Vector3 Transform(Vector3 position, Matrix matrix) { return new Vector3(N.Vector3.Transform(position.ToNumerics(), matrix.ToNumerics())); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 value) { return new Vector3(-value.X, -value.Y, -value.Z); }
        public static Vector3 operator *(Vector3 value, float factor) { return new Vector3(value.X * factor, value.Y * factor, value.Z * factor); }
        /// <summary>
        /// Each component is divided by the divider here, whereas XNA multiplies each by the
        /// reciprocal 1/divider, so a quotient can differ from XNA's in the last bit.
        /// </summary>
        public static Vector3 operator /(Vector3 value, float divider) { return new Vector3(value.X / divider, value.Y / divider, value.Z / divider); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public bool Equals(Vector3 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector3 other && this == other; }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Z); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + "}"; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x; Y = y; Z = z; W = w;
        }
    }

    /// <summary>
    /// XNA's Quaternion also has public constructors from four floats and from a vector and a
    /// scalar; here outside code gets one only from Identity, CreateFromAxisAngle or the default
    /// value.
    /// </summary>
    public struct Quaternion
    {
        public float X, Y, Z, W;

        internal Quaternion(N.Quaternion value)
        {
            X = value.X; Y = value.Y; Z = value.Z; W = value.W;
        }

        internal N.Quaternion ToNumerics() { return new N.Quaternion(X, Y, Z, W); }

        public static Quaternion Identity { get { return new Quaternion(N.Quaternion.Identity); } }

        /// <summary>
        /// The angle is in radians; the axis is used as given, so it should be unit length.
        /// </summary>
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return new Quaternion(N.Quaternion.CreateFromAxisAngle(axis.ToNumerics(), angle));
        }
    }

    /// <summary>
    /// Row-vector convention as in XNA: the translation sits in M41..M43, and a * b applies a first.
    /// </summary>
    public struct Matrix
    {
        /// <summary>
        /// XNA's Matrix has a public constructor taking all sixteen values; here a matrix comes
        /// only from the static members, the operator or the default value.
        /// </summary>
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        internal Matrix(N.Matrix4x4 m)
        {
            M11 = m.M11; M12 = m.M12; M13 = m.M13; M14 = m.M14;
            M21 = m.M21; M22 = m.M22; M23 = m.M23; M24 = m.M24;
            M31 = m.M31; M32 = m.M32; M33 = m.M33; M34 = m.M34;
            M41 = m.M41; M42 = m.M42; M43 = m.M43; M44 = m.M44;
        }

        internal N.Matrix4x4 ToNumerics()
        {
            return new N.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        public static Matrix Identity { get { return new Matrix(N.Matrix4x4.Identity); } }

        public static Matrix CreateTranslation(float x, float y, float z) { return new Matrix(N.Matrix4x4.CreateTranslation(x, y, z)); }
        public static Matrix CreateTranslation(Vector3 position) { return new Matrix(N.Matrix4x4.CreateTranslation(position.ToNumerics())); }
        public static Matrix CreateScale(Vector3 scales) { return new Matrix(N.Matrix4x4.CreateScale(scales.ToNumerics())); }
        public static Matrix CreateFromQuaternion(Quaternion rotation) { return new Matrix(N.Matrix4x4.CreateFromQuaternion(rotation.ToNumerics())); }
        public static Matrix CreateRotationZ(float radians) { return new Matrix(N.Matrix4x4.CreateRotationZ(radians)); }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return new Matrix(N.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            return new Matrix(N.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane));
        }

        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.ToNumerics() * b.ToNumerics()); }
    }

    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        /// <summary>
        /// The plane through three points; its normal is (b - a) x (c - a), made unit length.
        /// </summary>
        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            N.Plane plane = N.Plane.CreateFromVertices(a.ToNumerics(), b.ToNumerics(), c.ToNumerics());
            Normal = new Vector3(plane.Normal);
            D = plane.D;
        }

        /// <summary>
        /// Signed distance of the point from the plane, positive on the side the normal points to.
        /// </summary>
        public float DotCoordinate(Vector3 value) { return Vector3.Dot(Normal, value) + D; }
    }

    public static class MathHelper
    {
        public const float Pi = MathF.PI;
        public static float ToDegrees(float radians) { return radians * (180f / MathF.PI); }
        public static float ToRadians(float degrees) { return degrees * (MathF.PI / 180f); }
    }
}
