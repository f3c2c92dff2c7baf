using System.Collections.Generic;
using GoblinXNA.Graphics.Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ARKineMan.GoblinXNADataConverter {
    /// <summary>
    /// Class to convert XNA-specific data inputs to Goblin-specific data
    /// </summary>
    public static class XNA2GoblinDataConverter {
        #region Public Methods
        /// <summary>
        /// Method to convert the specified vertices of type VertexPositionColor to the Goblin-specific
        /// vertices of type VertexPositionNormal
        /// </summary>
        /// <param name="vertices"> the vertices of type VertexPositionColor</param>
        public static VertexPositionNormal[] ConvertToVertexPositionNormal(VertexPositionColor[] vertices) {
            List<VertexPositionNormal> returnList = new List<VertexPositionNormal>();
            VertexPositionColor[] temporaryArray = new VertexPositionColor[6];
            for (int i = 0; i < vertices.Length; ++i) {
                // Every completed group of six is flushed before the next point overwrites slot 0.
                // The last group is flushed after the loop.
                if (i % 6 == 0 && i != 0)
                    returnList.AddRange(ConvertModelToVertexPositionNormal(temporaryArray));
                temporaryArray[i % 6] = vertices[i];
            }
            
            // The final flush always runs. Empty input still yields 24 vertices built from default
            // points. If the length is not a multiple of six, the unfilled slots keep points from
            // the previous group. For example, 12 points give 48 vertices.
            returnList.AddRange(ConvertModelToVertexPositionNormal(temporaryArray));

            return returnList.ToArray();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Method to convert a specific model with XNA-specific variables into VertexPositionNormal-data
        /// The order:
        /// front: 0, 2, 4, 0, 1, 4
        /// back: 0, 3, 1, 0, 3, 2
        /// left: 5, 1, 3, 5, 1, 4
        /// right: 5, 4, 2, 5, 3, 2
        /// </summary>
        private static VertexPositionNormal[] ConvertModelToVertexPositionNormal(VertexPositionColor[] vertices) {
            // Eight triangles of three vertices each. The positions are copied from six points, so
            // the same point shows up in several triangles, each with its own normal.
            VertexPositionNormal[] returnArray = new VertexPositionNormal[24];
            #region Calculating the necessary data
            returnArray[00].Position = vertices[0].Position;
            returnArray[01].Position = vertices[2].Position;
            returnArray[02].Position = vertices[4].Position;
            returnArray[03].Position = vertices[0].Position;
            returnArray[04].Position = vertices[1].Position;
            returnArray[05].Position = vertices[4].Position;

            returnArray[06].Position = vertices[0].Position;
            returnArray[07].Position = vertices[3].Position;
            returnArray[08].Position = vertices[1].Position;
            returnArray[09].Position = vertices[0].Position;
            returnArray[10].Position = vertices[3].Position;
            returnArray[11].Position = vertices[2].Position;

            returnArray[12].Position = vertices[5].Position;
            returnArray[13].Position = vertices[1].Position;
            returnArray[14].Position = vertices[3].Position;
            returnArray[15].Position = vertices[5].Position;
            returnArray[16].Position = vertices[1].Position;
            returnArray[17].Position = vertices[4].Position;

            returnArray[18].Position = vertices[5].Position;
            returnArray[19].Position = vertices[4].Position;
            returnArray[20].Position = vertices[2].Position;
            returnArray[21].Position = vertices[5].Position;
            returnArray[22].Position = vertices[3].Position;
            returnArray[23].Position = vertices[2].Position;

            // Each normal is (b - a) x (c - a) for that triangle's first vertex a. Its direction
            // follows the vertex order, so changing a position triple also flips or changes its
            // normal.
            Vector3 frontside = Vector3.Cross(returnArray[01].Position - returnArray[00].Position, returnArray[02].Position - returnArray[00].Position);
            Vector3 backside = Vector3.Cross(returnArray[04].Position - returnArray[03].Position, returnArray[05].Position - returnArray[03].Position);
            Vector3 leftside = Vector3.Cross(returnArray[07].Position - returnArray[06].Position, returnArray[08].Position - returnArray[06].Position);
            Vector3 rightside = Vector3.Cross(returnArray[10].Position - returnArray[09].Position, returnArray[11].Position - returnArray[09].Position);
            Vector3 bottomside = Vector3.Cross(returnArray[13].Position - returnArray[12].Position, returnArray[14].Position - returnArray[12].Position);
            Vector3 topside = Vector3.Cross(returnArray[16].Position - returnArray[15].Position, returnArray[17].Position - returnArray[15].Position);
            Vector3 side7 = Vector3.Cross(returnArray[19].Position - returnArray[18].Position, returnArray[20].Position - returnArray[18].Position);
            Vector3 side8 = Vector3.Cross(returnArray[22].Position - returnArray[21].Position, returnArray[23].Position - returnArray[21].Position);

            // The normals become unit length for lighting. A triangle whose points coincide gives
            // a zero cross product, which cannot be scaled to unit length.
            frontside.Normalize(); backside.Normalize(); rightside.Normalize(); leftside.Normalize();
            bottomside.Normalize(); topside.Normalize(); side7.Normalize(); side8.Normalize();

            // The draw points run round the link one way or the other, depending on where the link
            // pointed when it was built. When the front normal points toward the far joint, into
            // the shape, every normal is flipped.
            if (Vector3.Dot(frontside, returnArray[12].Position - returnArray[00].Position) > 0)
            {
                frontside = -frontside; backside = -backside; rightside = -rightside; leftside = -leftside;
                bottomside = -bottomside; topside = -topside; side7 = -side7; side8 = -side8;
            }

            #endregion
            #region Switching the normal-data
            for (int i = 00; i < 03; ++i)
                returnArray[i].Normal = frontside;

            // The back, left, bottom and last triangles run the other way round the shape, so their
            // normals are negated to point outward like the others.
            for (int i = 03; i < 06; ++i)
                returnArray[i].Normal = -backside;

            for (int i = 06; i < 09; ++i)
                returnArray[i].Normal = -leftside;

            for (int i = 09; i < 12; ++i)
                returnArray[i].Normal = rightside;

            for (int i = 12; i < 15; ++i)
                returnArray[i].Normal = -bottomside;

            for (int i = 15; i < 18; ++i)
                returnArray[i].Normal = topside;

            for (int i = 18; i < 21; ++i)
                returnArray[i].Normal = side7;

            for (int i = 21; i < 24; ++i)
                returnArray[i].Normal = -side8;
            #endregion

            // The normals are computed before the axis change, from the original positions, and
            // turned with them.
            return ConvertToGoblinCoordinateSystem(returnArray);
        }

        /// <summary>
        /// Method to convert the VertexPositionNormal-data into positional data specific for Goblin
        /// </summary>
        /// <param name="vertices"> the vertices in the normal space</param>
        private static VertexPositionNormal[] ConvertToGoblinCoordinateSystem(VertexPositionNormal[] vertices)
        {
            // The array is changed in place and the same instance is returned.
            for (int i = 0; i < vertices.Length; ++i)
                vertices[i] = SwitchYAndZ(vertices[i]);

            return vertices;
        }

        /// <summary>
        /// Method to switch the Y and Z coordinates
        /// </summary>
        /// <param name="vertex"> contains the x,y and z coordinate in standard XNA-coordinate space</param>
        private static VertexPositionNormal SwitchYAndZ(VertexPositionNormal vertex)
        {
            VertexPositionNormal returnValue = new VertexPositionNormal();
            // (x, y, z) becomes (x, z, -y). For example, (1, 2, 3) becomes (1, 3, -2). The normal
            // turns the same way, so it stays on its triangle.
            returnValue.Position = new Vector3(vertex.Position.X, vertex.Position.Z, -vertex.Position.Y);
            returnValue.Normal = new Vector3(vertex.Normal.X, vertex.Normal.Z, -vertex.Normal.Y);
            return returnValue;
        }

        /// <summary>
        /// Method to retrieve the indices used for a 3D model
        /// </summary>
        public static short[] GetIndices()
        {
            // 18 shapes of 24 vertices give 432 indices. The largest index is 431, well inside the
            // short range. More than 18 shapes in the vertex buffer get no indices.
            short[] result = new short[432];
            for (int i = 0; i < 18; ++i)
            {
                // Each block adds i * 24, so shape i can only use its own 24 vertices. This works
                // only while ConvertModelToVertexPositionNormal emits exactly 24 vertices per
                // shape, in the same order.
                result[i * 24 + 00] = (short)(21 + i * 24);
                result[i * 24 + 01] = (short)(22 + i * 24);
                result[i * 24 + 02] = (short)(23 + i * 24);

                result[i * 24 + 03] = (short)(03 + i * 24);
                result[i * 24 + 04] = (short)(04 + i * 24);
                result[i * 24 + 05] = (short)(05 + i * 24);

                // Some triples list their vertices in reverse, such as 11, 10, 9 here and 1, 0, 2
                // below. Reversing a triple flips its winding, which decides which side counts as
                // the front face under back-face culling.
                result[i * 24 + 06] = (short)(11 + i * 24);
                result[i * 24 + 07] = (short)(10 + i * 24);
                result[i * 24 + 08] = (short)(09 + i * 24);

                result[i * 24 + 09] = (short)(01 + i * 24);
                result[i * 24 + 10] = (short)(00 + i * 24);
                result[i * 24 + 11] = (short)(02 + i * 24);

                result[i * 24 + 12] = (short)(07 + i * 24);
                result[i * 24 + 13] = (short)(08 + i * 24);
                result[i * 24 + 14] = (short)(06 + i * 24);

                result[i * 24 + 15] = (short)(12 + i * 24);
                result[i * 24 + 16] = (short)(13 + i * 24);
                result[i * 24 + 17] = (short)(14 + i * 24);

                result[i * 24 + 18] = (short)(17 + i * 24);
                result[i * 24 + 19] = (short)(16 + i * 24);
                result[i * 24 + 20] = (short)(15 + i * 24);

                result[i * 24 + 21] = (short)(20 + i * 24);
                result[i * 24 + 22] = (short)(19 + i * 24);
                result[i * 24 + 23] = (short)(18 + i * 24);
            }
            return result;
        }
        #endregion
    }
}
