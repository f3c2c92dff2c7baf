// Stand-in for the XNA Framework 3.1 graphics API: a plain renderer that draws nothing. Buffers keep
// the data they are given, and DrawUserIndexedPrimitives checks its arguments as a device does and
// throws on bad ones. A disposed effect, buffer or declaration throws when it is used.
using System;
using System.Xml.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum BufferUsage { None }

    public enum PrimitiveType { LineList, TriangleList }

    public enum VertexElementUsage { Position, Normal, Color, TextureCoordinate }

    public struct VertexElement
    {
        public short Offset;
        public VertexElementUsage VertexElementUsage;

        public VertexElement(short offset, VertexElementUsage usage)
        {
            Offset = offset;
            VertexElementUsage = usage;
        }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly int SizeInBytes = 16;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, VertexElementUsage.Position),
            new VertexElement(12, VertexElementUsage.Color)
        };
    }

    public struct VertexPositionNormalTexture
    {
        public static readonly int SizeInBytes = 32;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, VertexElementUsage.Position),
            new VertexElement(12, VertexElementUsage.Normal),
            new VertexElement(24, VertexElementUsage.TextureCoordinate)
        };
    }

    public struct Viewport
    {
        public int Width, Height;
    }

    /// <summary>
    /// A resource made on the device, which may no longer be used once disposed.
    /// </summary>
    public abstract class GraphicsResource : IDisposable
    {
        private bool _isDisposed;

        public void Dispose() { _isDisposed = true; }

        internal void ThrowIfDisposed()
        {
            if (_isDisposed) throw new ObjectDisposedException(GetType().Name);
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        { }
    }

    public class VertexBuffer : GraphicsResource
    {
        private Array _data;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        { }

        public void SetData<T>(T[] data) where T : struct { ThrowIfDisposed(); _data = (T[])data.Clone(); }

        /// <summary>
        /// Copies the kept data into the given array, as far as both reach.
        /// </summary>
        public void GetData<T>(T[] data) where T : struct
        {
            ThrowIfDisposed();
            if (_data != null) Array.Copy(_data, data, Math.Min(_data.Length, data.Length));
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        private Array _data;

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
        { }

        public void SetData<T>(T[] data) where T : struct { ThrowIfDisposed(); _data = (T[])data.Clone(); }
    }

    public class VertexStream
    {
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride) { }
    }

    public class GraphicsDevice
    {
        public Viewport Viewport { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexStream[] Vertices { get; } = { new VertexStream() };

        internal GraphicsDevice()
        { }

        /// <summary>
        /// Draws nothing, but throws where a device would: no vertex declaration set or a disposed
        /// one, too few indices from indexOffset for primitiveCount primitives, a vertex range
        /// outside vertexData, or an index outside 0..numVertices - 1.
        /// </summary>
        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
            short[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
            if (VertexDeclaration == null)
                throw new InvalidOperationException("A vertex declaration must be set on the device before drawing.");
            VertexDeclaration.ThrowIfDisposed();
            int indexCount = primitiveCount * (primitiveType == PrimitiveType.LineList ? 2 : 3);
            if (primitiveCount <= 0 || indexOffset < 0 || indexOffset + indexCount > indexData.Length)
                throw new ArgumentOutOfRangeException(nameof(primitiveCount), "The index data holds fewer indices than the primitive count needs.");
            if (vertexOffset < 0 || numVertices <= 0 || vertexOffset + numVertices > vertexData.Length)
                throw new ArgumentOutOfRangeException(nameof(numVertices), "The vertex range lies outside the vertex data.");
            for (int i = indexOffset; i < indexOffset + indexCount; i++)
            {
                if (indexData[i] < 0 || indexData[i] >= numVertices)
                    throw new ArgumentOutOfRangeException(nameof(indexData), "Index " + indexData[i] + " lies outside the vertex range.");
            }
        }
    }

    public class EffectPool
    { }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        public EffectPass[] Passes { get; } = { new EffectPass() };
    }

    public class BasicDirectionalLight
    {
        public bool Enabled { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 SpecularColor { get; set; }
    }

    public class BasicEffect : GraphicsResource
    {
        public float Alpha { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public float SpecularPower { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public BasicDirectionalLight DirectionalLight0 { get; } = new BasicDirectionalLight();
        public BasicDirectionalLight DirectionalLight1 { get; } = new BasicDirectionalLight();
        public bool LightingEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public EffectTechnique CurrentTechnique { get; } = new EffectTechnique();

        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
        { }

        public void Begin() { ThrowIfDisposed(); }
        public void End() { }
    }

    /// <summary>
    /// A font loaded from a sprite-font description; the stand-in renderer draws no text with it.
    /// </summary>
    public class SpriteFont
    {
        internal string FontName { get; }

        internal SpriteFont(string fileName)
        {
            FontName = XDocument.Load(fileName).Root.Element("Asset").Element("FontName").Value;
        }
    }
}
