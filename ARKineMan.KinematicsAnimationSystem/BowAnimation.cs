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

            // Zero when the link is exactly upright or exactly inverted. An upright link then bows
            // toward +Z, the way the figure faces.
            var rotationAxis = Vector3.Cross(direction, Vector3.UnitY);
            if (rotationAxis == Vector3.Zero)
                rotationAxis = -Vector3.UnitX;
            rotationAxis.Normalize();
            torso.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(-10), rotationAxis);

            return AnimationState.InProgress;
        }

        private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
        {
            firstVector.Normalize();
            secondVector.Normalize();
            // The dot product is clamped, since rounding just above 1 would make Acos return NaN.
            return (float) Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(firstVector, secondVector))));
        }
    }
}
