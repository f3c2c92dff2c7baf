/*
 * Bends the torso forward one step per call and reports when the bow is deep enough. Each call
 * rebuilds a rotation axis from the left pelvis joint to the right one, then measures the torso's
 * angle against the Y axis. Past 100 degrees it returns IsFinished; otherwise it turns the torso's
 * first link and its children by -3 degrees about that axis.
 */
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework;
using System;

namespace ARKineMan.Kinematics.AnimationSystem
{
    internal static class BowAnimation
    {
        private static bool _initialized = false;

        private static Vector3 _rotationAxis;

        public static AnimationState Animate(KinematicsChain torso, KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart)
        {
            InitializeRotationAxis(leftPelvisPart, rightPelvisPart);
            // This measures from the second joint (the neck) to the first (the hip). Y grows
            // downward in the figure, so an upright torso reads near 0 degrees against Y.
            float angle = GetRotationAngle(torso.LinkList[0].FirstJoint.WorldPosition - torso.LinkList[0].SecondJoint.WorldPosition, Vector3.UnitY);

            // From an upright start, 34 steps of 3 degrees reach 102 degrees, so the call after
            // that one finishes.
            if (MathHelper.ToDegrees(angle) > 100.0f)
            {
                _initialized = false;
                return AnimationState.IsFinished;
            }
                
            torso.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(-3), _rotationAxis);
            return AnimationState.InProgress;
        }

        private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
        {

            firstVector.Normalize();
            secondVector.Normalize();

            // Rounding can push the dot product of two unit vectors just past 1 or -1, where
            // Math.Acos returns NaN; the clamp keeps the result in the range 0 to pi.
            return (float)Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(firstVector, secondVector))));
        }

        private static void InitializeRotationAxis(KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart)
        {
            // The axis is rebuilt on every call from current joint positions, so it follows the
            // pelvis if the pelvis moves.
            _rotationAxis = rightPelvisPart.LinkList[0].SecondJoint.WorldPosition - leftPelvisPart.LinkList[0].SecondJoint.WorldPosition;
            _rotationAxis.Normalize();
            _initialized = true;
        }

    }
}
