// Stand-in for GoblinXNA's models, meshes, materials and lights. Nothing is drawn; each model knows
// the box it covers in its own space, so the scene can report it.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GoblinXNA.Graphics.Geometry;

namespace GoblinXNA.Graphics
{
    public class LightSource
    {
        public Vector3 Direction { get; set; }
        public Vector4 Diffuse { get; set; }
        public Vector4 Specular { get; set; }
    }

    public class Material
    {
        public Vector4 Diffuse { get; set; }
        public Vector4 Specular { get; set; }
        public float SpecularPower { get; set; }
    }

    public class CustomMesh
    {
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexBuffer VertexBuffer { get; set; }
        public IndexBuffer IndexBuffer { get; set; }
        public int NumberOfVertices { get; set; }
        public int NumberOfPrimitives { get; set; }
        public int SizeInBytes { get; set; }
    }

    public class PrimitiveModel
    {
        private readonly CustomMesh _mesh;

        public bool CastShadows { get; set; }
        public bool ReceiveShadows { get; set; }

        /// <summary>
        /// The mesh's vertex buffer is expected to hold VertexPositionNormal data.
        /// </summary>
        public PrimitiveModel(CustomMesh mesh)
        {
            _mesh = mesh;
        }

        protected PrimitiveModel()
        { }

        /// <summary>
        /// Releases the mesh's declaration and buffers.
        /// </summary>
        public void Dispose()
        {
            if (_mesh == null) return;
            _mesh.VertexDeclaration.Dispose();
            _mesh.VertexBuffer.Dispose();
            _mesh.IndexBuffer.Dispose();
        }

        /// <summary>
        /// The smallest box around the mesh's first NumberOfVertices vertices.
        /// </summary>
        internal virtual void GetBounds(out Vector3 min, out Vector3 max)
        {
            VertexPositionNormal[] vertices = new VertexPositionNormal[_mesh.NumberOfVertices];
            _mesh.VertexBuffer.GetData(vertices);
            BoxAround(vertices.Select(vertex => vertex.Position), out min, out max);
        }

        /// <summary>
        /// The smallest axis-aligned box around the points.
        /// </summary>
        internal static void BoxAround(IEnumerable<Vector3> points, out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            foreach (Vector3 p in points)
            {
                min = new Vector3(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
                max = new Vector3(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
            }
        }
    }
}

namespace GoblinXNA.Graphics.Geometry
{
    public struct VertexPositionNormal
    {
        public Vector3 Position;
        public Vector3 Normal;

        public static readonly int SizeInBytes = 24;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, VertexElementUsage.Position),
            new VertexElement(12, VertexElementUsage.Normal)
        };
    }

    /// <summary>
    /// A box of the given sizes, centred on its node.
    /// </summary>
    public class Box : PrimitiveModel
    {
        private readonly Vector3 _halfSize;

        public Box(float xdim, float ydim, float zdim)
        {
            _halfSize = new Vector3(xdim, ydim, zdim) / 2;
        }

        internal override void GetBounds(out Vector3 min, out Vector3 max)
        {
            min = -_halfSize;
            max = _halfSize;
        }
    }

    /// <summary>
    /// A sphere centred on its node; slices and stacks only set how finely it would be drawn.
    /// </summary>
    public class Sphere : PrimitiveModel
    {
        private readonly float _radius;

        public Sphere(float radius, int slices, int stacks)
        {
            _radius = radius;
        }

        internal override void GetBounds(out Vector3 min, out Vector3 max)
        {
            max = new Vector3(_radius, _radius, _radius);
            min = -max;
        }
    }
}
