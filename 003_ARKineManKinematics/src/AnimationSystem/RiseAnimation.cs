using System;
using Microsoft.Xna.Framework;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework.Graphics;

namespace ARKineMan.Kinematics.AnimationSystem
{
    /// <summary>
    /// Static; straightens the torso back to vertical by 3 degrees per frame about the hip line.
    /// </summary>
    static class RiseAnimation
    {
        private static bool _initialized = false;
        private static Vector3 _rotationAxis;

        public static AnimationState Animate(KinematicsChain torso, KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart)
        {
            // The axis is captured only once for the process and is never reset, so later rises
            // reuse the first hip orientation.
            if (!_initialized)
                InitializeRotationAxis(leftPelvisPart, rightPelvisPart);
            
            float rotationAngle = GetRotationAngle(torso.LinkList[0].FirstJoint.WorldPosition - torso.LinkList[0].SecondJoint.WorldPosition , Vector3.UnitY);
            
            // The 0.5-degree finish window is smaller than the 3-degree step, so the rise ends
            // only if a step lands inside it.
            if (MathHelper.ToDegrees(rotationAngle) < 0.5f)
                return AnimationState.IsFinished;

            torso.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(3f), _rotationAxis);
            return AnimationState.InProgress;
        }

        private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
        {
            firstVector.Normalize();
            secondVector.Normalize();

            return (float)Math.Acos((double)Vector3.Dot(firstVector, secondVector));
        }

        private static void InitializeRotationAxis(KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart)
        {
            _rotationAxis = rightPelvisPart.LinkList[0].SecondJoint.WorldPosition - leftPelvisPart.LinkList[0].SecondJoint.WorldPosition;
            _rotationAxis.Normalize();
            _initialized = true;
        }
    }
}
