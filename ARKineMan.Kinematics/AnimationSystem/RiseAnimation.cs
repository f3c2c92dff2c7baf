using System;
using Microsoft.Xna.Framework;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework.Graphics;

namespace ARKineMan.Kinematics.AnimationSystem
{
    /// <summary>
    /// Static; straightens the torso back to vertical by up to 3 degrees per frame about the hip line.
    /// </summary>
    static class RiseAnimation
    {
        private static bool _initialized = false;
        private static Vector3 _rotationAxis;

        public static AnimationState Animate(KinematicsChain torso, KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart)
        {
            // The axis is captured on the first call of each rise, from the hips as they are then.
            if (!_initialized)
                InitializeRotationAxis(leftPelvisPart, rightPelvisPart);
            
            float rotationAngle = GetRotationAngle(torso.LinkList[0].FirstJoint.WorldPosition - torso.LinkList[0].SecondJoint.WorldPosition , Vector3.UnitY);
            
            // Reaching the end clears the flag so the axis is set again next time.
            if (MathHelper.ToDegrees(rotationAngle) < 0.5f)
            {
                _initialized = false;
                return AnimationState.IsFinished;
            }

            // The last step is cut to what is left, so it lands inside the 0.5-degree window.
            torso.LinkList[0].RotateLinkAndItsChildren(Math.Min(MathHelper.ToRadians(3f), rotationAngle), _rotationAxis);
            return AnimationState.InProgress;
        }

        private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
        {
            firstVector.Normalize();
            secondVector.Normalize();

            return (float)Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(firstVector, secondVector))));
        }

        private static void InitializeRotationAxis(KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart)
        {
            _rotationAxis = rightPelvisPart.LinkList[0].SecondJoint.WorldPosition - leftPelvisPart.LinkList[0].SecondJoint.WorldPosition;
            _rotationAxis.Normalize();
            _initialized = true;
        }
    }
}
