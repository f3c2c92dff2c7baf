/*
 * Models one segment between two joints in a tree of segments, plus four extra points near the
 * first joint (SecondaryDrawPoints) that move with it. The constructor places the joints, types
 * them from the LinkType, and builds the extra points by tilting the segment direction about axes
 * chosen so that none is parallel to the segment. Rotations pivot on either joint and move the
 * extra points with the same quaternion. Rotating with children snaps each child's first joint
 * onto this link's second joint, then rotates the child recursively. Translation moves every point
 * by one vector, and can also move the whole subtree.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ARKineMan.Kinematics.InverseKinematicsDataTypes
{
    public class Link
    {
        #region Fields

        Joint _firstJoint;
        Joint _secondJoint;

        /// <summary>
        /// Filled with four points by the parameterised constructor; every rotate and translate
        /// method loops over this list, so it must be non-null before they run.
        /// </summary>
        public List<Vector3> SecondaryDrawPoints;
        LinkType _linkType;

        Link _parentLink;
        /// <summary>
        /// Both constructors start this as an empty list; the setter can replace it, and the
        /// recursive methods skip a null list.
        /// </summary>
        List<Link> _childrenLinks;

        #endregion

        #region Properties
        public Joint FirstJoint { get => _firstJoint; set => _firstJoint = value; }
        public Joint SecondJoint { get => _secondJoint; set => _secondJoint = value; }

        public LinkType Type { get => _linkType; set => _linkType = value; }

        public Link ParentLink { get => _parentLink; set => _parentLink = value; }
        public List<Link> ChildrenLinks { get => _childrenLinks; set => _childrenLinks = value; }


        #endregion

        #region Constructors
        /// <summary>
        /// Leaves FirstJoint, SecondJoint and SecondaryDrawPoints null, so the caller must assign
        /// them before any rotate, translate or length call.
        /// </summary>
        public Link()
        {
            ChildrenLinks = new List<Link>();
        }

        /// <summary>
        /// The relative positions are stored as given; RotateSecondJoint later rotates the second
        /// one as an offset from the first joint, so the first rotation places the second joint at
        /// FirstJoint plus that rotated value.
        /// </summary>
        public Link(Vector3 firstJointWorldPosition, Vector3 secondJointWorldPosition, Vector3 firstJointRelativePosition, Vector3 secondJointRelativePosition, LinkType linkType)
        {
            //initialize joints
            FirstJoint = new Joint();
            SecondJoint = new Joint();

            //spaw points in world space
            FirstJoint.WorldPosition = firstJointWorldPosition;
            SecondJoint.WorldPosition = secondJointWorldPosition;

            //spaw points relative to root joint
            FirstJoint.RelativePosition = firstJointRelativePosition;
            SecondJoint.RelativePosition = secondJointRelativePosition;

            ChildrenLinks = new List<Link>();

            // Root gives its first joint RootJoint and End gives its second joint EndJoint, with
            // NormalJoint everywhere else; any other LinkType value leaves both Types at the enum
            // default.
            switch (linkType)
            {
                case LinkType.Root:
                    FirstJoint.Type = JointType.RootJoint;
                    SecondJoint.Type = JointType.NormalJoint;
                    break;
                case LinkType.Link:
                    FirstJoint.Type = JointType.NormalJoint;
                    SecondJoint.Type = JointType.NormalJoint;
                    break;
                case LinkType.End:
                    FirstJoint.Type = JointType.NormalJoint;
                    SecondJoint.Type = JointType.EndJoint;
                    break;
                default:
                    break;
            }

            Type = linkType;
            // A cross product with an axis is zero exactly when the link direction is parallel to
            // that axis or has zero length. Tilting a vector about an axis parallel to it does not
            // move it, so such links use axis sets that leave that axis out. The test is exact
            // float equality, so only exactly aligned links match. Example: joints at (0,0,0) and
            // (5,0,0) give (-5,0,0) × UnitX = 0, so the X variant runs. Coincident joints also
            // land there, and all four points end on the first joint.
            if (Vector3.Cross(FirstJoint.WorldPosition - SecondJoint.WorldPosition, Vector3.UnitX) == Vector3.Zero)
            {
                MakeSecondaryDrawPointsForLinkAlongX();
            }
            else if (Vector3.Cross(FirstJoint.WorldPosition - SecondJoint.WorldPosition, Vector3.UnitZ) == Vector3.Zero)
            {
                MakeSecondaryDrawPointsForLinkAlongZ();
            }
            else
            {
                MakeSecondaryDrawPoints();

            }
        }

        #endregion
        #region Methods

        #region Rotate
        /// <summary>
        /// The order matters. The second joint moves first, so TransformChild snaps each child to
        /// its new position before rotating that child by the same angle and axis about its own
        /// first joint. The first joint never moves, and the angle is in radians, as
        /// Quaternion.CreateFromAxisAngle takes it.
        /// </summary>
        public void RotateLinkAndItsChildren(float rotationAngle, Vector3 rotationAxis)
        {
            // rotate second joint
            RotateSecondJoint(rotationAngle, rotationAxis);

            // rotate other points
            RotateSecondaryDrawPoints(rotationAngle, rotationAxis);

            // rotate every child object
            if (ChildrenLinks != null)
            {
                TransformChild(rotationAngle, rotationAxis);
            }
        }

        /// <summary>
        /// Same rotation as RotateLinkAndItsChildren, but children stay where they are and need not
        /// touch this link's second joint afterwards.
        /// </summary>
        public void RotateAroundFirstJoint(float rotationAngle, Vector3 rotationAxis)
        {
            // rotate second joint
            RotateSecondJoint(rotationAngle, rotationAxis);

            // rotate other points
            RotateSecondaryDrawPoints(rotationAngle, rotationAxis);
        }

        /// <summary>
        /// Only the first joint and the draw points move. The second joint's RelativePosition is
        /// set to its new offset from the first joint, so later rotations keep the new direction.
        /// </summary>
        public void RotateAroundSecondJoint(float rotationAngle, Vector3 rotationAxis)
        {
            // Rotate first joint Around second joint
            RotateFirstJoint(rotationAngle, rotationAxis);
            // Must run after RotateFirstJoint, because it reads the moved first joint.
            SecondJoint.RelativePosition = SecondJoint.WorldPosition - FirstJoint.WorldPosition;
            // Rotate second draw points
            RotateSecondaryDrawPointsAroundSecondJoint(rotationAngle, rotationAxis);

        }

        #endregion

        #region Translate

        /// <summary>
        /// Moves only this link; RelativePosition stays correct because both joints shift equally.
        /// </summary>
        public void Translate(Vector3 translationVector)
        {
            TranslateAll(translationVector);
        }

        /// <summary>
        /// Every descendant gets the same shift through TranslateChildren, so the whole subtree
        /// keeps its shape.
        /// </summary>
        public void TranslateWithChildren(Vector3 translationVector)
        {
            TranslateAll(translationVector);

            if (ChildrenLinks != null)
            {
                TranslateChildren(translationVector);
            }
        }

        #endregion

        #region Get and Set Methods

        /// <summary>
        /// Uses world positions, not RelativePosition; rotations keep it unchanged because each one
        /// moves one joint about the other.
        /// </summary>
        public float GetLength()
        {
            return (FirstJoint.WorldPosition - SecondJoint.WorldPosition).Length();
        }

        #endregion

        #region Transform Helper Methods

        /// <summary>
        ///  Make secondary points for link
        /// </summary>
        private void MakeSecondaryDrawPoints()
        {
            // In the general case the tilts are about Z (Backward, Forward) and X (Right, Left).
            // Opposite axes give opposite tilts, so the points form two mirrored pairs.
            SecondaryDrawPoints = new List<Vector3>();
            Vector3 transformedPoint;
            // Front of first joint
            // Each point is the link direction tilted by π/16 rad (11.25°), then cut to 30% of its
            // length and measured from the first joint. The add and subtract of FirstJoint cancel,
            // so each point is FirstJoint + 0.3 × the rotated offset. Example: a link of length 10
            // gives points about 3 from the first joint, each about 0.59 off the link line.
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Backward, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);

            // Left of first joint
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Forward, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);

            // Back of first joint
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Right, 0.19634955f)) + FirstJoint.WorldPosition;
            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);

            // Right of first joint
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Left, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);
        }

        /// <summary>
        /// Used when the link is parallel to X. It tilts about Z (Backward, Forward) and Y (Down,
        /// Up), because tilting about X would leave the direction unchanged.
        /// </summary>
        private void MakeSecondaryDrawPointsForLinkAlongX()
        {
            SecondaryDrawPoints = new List<Vector3>();
            // Front of first joint
            Vector3 transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Backward, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);

            // Left of first joint
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Forward, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);

            // Back of first joint
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Down, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);

            // Right of first joint
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Up, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);
        }

        /// <summary>
        /// Used when the link is parallel to Z. It tilts about X (Left, Right) and Y (Down, Up) and
        /// leaves Z out.
        /// </summary>
        private void MakeSecondaryDrawPointsForLinkAlongZ()
        {
            SecondaryDrawPoints = new List<Vector3>();

            // Left of first joint
            Vector3 transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Left, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);

            // Right of first joint
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Right, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);





            // Back of first joint
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Down, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);

            // Front of first joint
            transformedPoint = Vector3.Transform(SecondJoint.WorldPosition - FirstJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(Vector3.Up, 0.19634955f)) + FirstJoint.WorldPosition;

            transformedPoint -= FirstJoint.WorldPosition;
            transformedPoint *= 0.3f;
            transformedPoint += FirstJoint.WorldPosition;

            SecondaryDrawPoints.Add(transformedPoint);
        }

        /// <summary>
        /// Pivots the first joint about the second joint's world position; despite its name, the
        /// parameter is the rotation axis, not a point. RelativePosition is not updated here.
        /// </summary>
        private void RotateFirstJoint(float rotationAngle, Vector3 centreOfAxis)
        {
            Vector3 newFirstJointPosition = Vector3.Transform(FirstJoint.WorldPosition - SecondJoint.WorldPosition,
                Quaternion.CreateFromAxisAngle(centreOfAxis, rotationAngle)) + SecondJoint.WorldPosition;

            FirstJoint.WorldPosition = newFirstJointPosition;
        }

        /// <summary>
        /// Rotates the stored offset instead of one rebuilt from world positions. It then rebuilds
        /// WorldPosition from the first joint and stores the result back as the offset, so repeated
        /// calls accumulate. Example: offset (2,0,0) turned by π/2 about UnitY gives (0,0,-2).
        /// </summary>
        private void RotateSecondJoint(float rotationAngle, Vector3 rotationAxis)
        {
            Vector3 newSecondJointPosition = Vector3.Transform(SecondJoint.RelativePosition, Quaternion.CreateFromAxisAngle(rotationAxis, rotationAngle));
            SecondJoint.WorldPosition = newSecondJointPosition + FirstJoint.WorldPosition;
            SecondJoint.RelativePosition = SecondJoint.WorldPosition - FirstJoint.WorldPosition;
        }

        /// <summary>
        /// Rotates snakelike draw points around first joint
        /// </summary>
        /// <param name="rotationAngle"> Angle of rotation </param>
        /// <param name="rotationAxis"> Axis of rotationAngle </param>
        private void RotateSecondaryDrawPoints(float rotationAngle, Vector3 rotationAxis)
        {
            // Each point turns about the first joint by the same angle and axis as the second
            // joint, so the points keep their place relative to the link.
            for (int i = 0; i < SecondaryDrawPoints.Count; i++)
            {
                Vector3 newDrawPoint = Vector3.Transform(SecondaryDrawPoints[i] - FirstJoint.WorldPosition, Quaternion.CreateFromAxisAngle(rotationAxis, rotationAngle)) + FirstJoint.WorldPosition;
                SecondaryDrawPoints[i] = newDrawPoint;

            }
        }

        /// <summary>
        /// Rotates snakelike draw points around second joint
        /// </summary>
        /// <param name="rotationAngle"> Angle of rotation </param>
        /// <param name="rotationAxis"> Axis of rotationAngle </param>
        private void RotateSecondaryDrawPointsAroundSecondJoint(float rotationAngle, Vector3 rotationAxis)
        {
            // Pivots on the second joint, as RotateFirstJoint does, so the points follow the
            // moving first joint.
            for (int i = 0; i < SecondaryDrawPoints.Count; i++)
            {
                Vector3 newDrawPoint = Vector3.Transform(SecondaryDrawPoints[i] - SecondJoint.WorldPosition, Quaternion.CreateFromAxisAngle(rotationAxis, rotationAngle)) + SecondJoint.WorldPosition;
                SecondaryDrawPoints[i] = newDrawPoint;
            }
        }

        /// <summary>
        /// Shifts every draw point; TranslateAll does the same inline along with both joints.
        /// </summary>
        private void TranslateSecondaryDrawPoints(Vector3 translationVector)
        {
            for (int i = 0; i < SecondaryDrawPoints.Count; i++)
            {
                SecondaryDrawPoints[i] += translationVector;
            }
        }

        /// <summary>
        /// Each child is first shifted by the gap between this link's second joint and its own
        /// first joint, which moves only that child. The child's own children are then placed by
        /// the recursive RotateLinkAndItsChildren call. Example: second joint at (1,2,0) and child
        /// first joint at (0,0,0) shift the child by (1,2,0).
        /// </summary>
        private void TransformChild(float rotationAngle, Vector3 rotationAxis)
        {
            for (int i = 0; i < ChildrenLinks.Count; i++)
            {
                ChildrenLinks[i].TranslateAll(SecondJoint.WorldPosition - ChildrenLinks[i].FirstJoint.WorldPosition);
                ChildrenLinks[i].RotateLinkAndItsChildren(rotationAngle, rotationAxis);
            }
        }

        /// <summary>
        /// Adds the vector to both world positions and every draw point; RelativePosition is left
        /// as it is because the offset between the joints does not change.
        /// </summary>
        private void TranslateAll(Vector3 translationVector)
        {
            FirstJoint.WorldPosition += translationVector;
            SecondJoint.WorldPosition += translationVector;

            for (int i = 0; i < SecondaryDrawPoints.Count; i++)
            {
                SecondaryDrawPoints[i] += translationVector;
            }
        }

        /// <summary>
        /// Walks the subtree depth first and shifts each descendant by the same vector; a child
        /// whose list is null ends that branch.
        /// </summary>
        private void TranslateChildren(Vector3 translationVector)
        {
            for (int i = 0; i < ChildrenLinks.Count; i++)
            {
                ChildrenLinks[i].TranslateAll(translationVector);

                if (ChildrenLinks[i].ChildrenLinks != null)
                {
                    ChildrenLinks[i].TranslateChildren(translationVector);
                }
            }
        }


        #endregion
        #endregion
    }
}
