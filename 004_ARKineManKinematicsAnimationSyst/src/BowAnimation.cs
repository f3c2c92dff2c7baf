using System;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework;

namespace ARKineMan.KinematicsAnimationSystem
{
    internal static class BowAnimation
    {
        /// <summary>
        /// The lean is measured from the first torso link's joint positions, so the result follows
        /// whatever pose the link already has.
        /// </summary>
        public static AnimationState Animate(KinematicsChain torso)
        {
            var direction = torso.LinkList[0].SecondJoint.WorldPosition - torso.LinkList[0].FirstJoint.WorldPosition;
            direction.Normalize();
            var rotationAngle = GetRotationAngle(direction, Vector3.UnitY);
            // Stops once the lean passes 80 degrees; with 10 per step, a chain starting upright
            // reaches 90 before this returns finished.
            if (MathHelper.ToDegrees(rotationAngle) > 80)
                return AnimationState.IsFinished;

            // Zero when the link is exactly upright or exactly inverted, so the normalized axis is
            // then undefined.
            var rotationAxis = Vector3.Cross(direction, Vector3.UnitY);
            rotationAxis.Normalize();
            torso.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(-10), rotationAxis);

            return AnimationState.InProgress;
        }

        private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
        {
            firstVector.Normalize();
            secondVector.Normalize();
            // Dot is clamped by nothing; rounding just above 1 makes Acos return NaN, which fails
            // the comparison.
            return (float) Math.Acos(Vector3.Dot(firstVector, secondVector));
        }
    }
}
