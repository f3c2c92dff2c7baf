/*
 * Holds the state of one link endpoint as plain get/set values: world position, relative position,
 * index and joint type.
 */
using System;
using Microsoft.Xna.Framework;

namespace ARKineMan.Kinematics.InverseKinematicsDataTypes
{
    public class Joint
    {
        #region Fields

        Vector3 _worldPosition;
        /// <summary>
        /// Link.RotateSecondJoint reads and rewrites this as the offset from the link's first
        /// joint.
        /// </summary>
        Vector3 _relativePosition;
        int _index;
        JointType _type;

        #endregion

        #region Properties

        public Vector3 WorldPosition { get => _worldPosition; set => _worldPosition = value; }
        public Vector3 RelativePosition { get => _relativePosition; set => _relativePosition = value; }
        public int Index { get => _index; set => _index = value; }
        public JointType Type { get => _type; set => _type = value; }

        #endregion

        #region Constructors
        public Joint()
        {

        }
        #endregion
    }
}
