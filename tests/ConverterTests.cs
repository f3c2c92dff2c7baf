/*
 * Converts skeleton points into Goblin vertices. Six points become a closed shape of eight
 * triangles in which each point is a corner of four. Positions are turned from (x, y, z) to (x, z,
 * -y), every normal is unit length and faces outward, and the full 108-point figure gives 18 such
 * shapes, 432 vertices and 432 indices.
 */
using ARKineMan.GoblinXNADataConverter;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using GoblinXNA.Graphics.Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

public class ConverterTests
{
    [Fact]
    public void ConvertToVertexPositionNormal_TurnsSixPointsIntoEightTriangles()
    {
        HumanInverseKinematicsSystem human = new HumanInverseKinematicsSystem();
        human.MakeHumanSkelet();
        VertexPositionColor[] skeleton = human.GetVerticesPositionColor();
        // The first six points; the figure's 108 points split into 18 groups of this size.
        VertexPositionColor[] link = skeleton[..6];
        // The point each vertex takes, triangle by triangle.
        int[] order = { 0, 2, 4, 0, 1, 4, 0, 3, 1, 0, 3, 2, 5, 1, 3, 5, 1, 4, 5, 4, 2, 5, 3, 2 };

        VertexPositionNormal[] vertices = XNA2GoblinDataConverter.ConvertToVertexPositionNormal(link);

        Assert.Equal(24, vertices.Length);
        for (int i = 0; i < 24; i++)
        {
            Vector3 p = link[order[i]].Position;
            Assert.Equal(new Vector3(p.X, p.Z, -p.Y), vertices[i].Position);
            Assert.Equal(1f, vertices[i].Normal.Length(), 1e-4f);
        }
        // Every triangle's normal, turned into the Goblin axes with it, points out of its shape.
        VertexPositionNormal[] all = XNA2GoblinDataConverter.ConvertToVertexPositionNormal(skeleton);
        Assert.Equal(432, all.Length);
        for (int shape = 0; shape < 18; shape++)
        {
            Vector3 centre = Vector3.Zero;
            // The mean of the 24 vertex positions, each point counted once per triangle it is in,
            // stands in for the shape's centre.
            for (int i = 0; i < 24; i++)
                centre += all[shape * 24 + i].Position / 24;
            for (int i = shape * 24; i < shape * 24 + 24; i += 3)
            {
                Vector3 triangleCentre = (all[i].Position + all[i + 1].Position + all[i + 2].Position) / 3;
                Assert.True(Vector3.Dot(all[i].Normal, triangleCentre - centre) > 0, "shape " + shape + ", vertex " + i);
            }
        }
        short[] indices = XNA2GoblinDataConverter.GetIndices();
        Assert.Equal(432, indices.Length);
        // With 432 vertices the valid indices run from 0 to 431.
        Assert.All(indices, index => Assert.InRange(index, (short)0, (short)431));
    }
}
