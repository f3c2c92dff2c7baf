/*
 * Moves a figure's torso, legs and arms back to a rest pose a little at a time, with one Animate
 * call per frame, and reports when the whole pose has settled. Animate stores the chains in static
 * fields that every helper reads, so only one figure's chains are held at a time. Each body part
 * has a test that measures the angle between a link and a world axis with GetRotationAngle. It
 * also has a step that turns the link, together with its children, by a fraction of that angle;
 * for the torso and arms, a final step turns the rest of the way at once when the angle gets
 * close. Legs and torso move on every call, while arms move only once the torso has been flagged
 * upright. Five static flags record which parts have settled, and they clear only when all five
 * are set.
 */
using System;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework;

namespace ARKineMan.Kinematics.AnimationSystem;

internal static class IdleAnimation
{
    /// <summary>
    /// These hold the chains from the latest Animate call. Helpers read these fields instead of
    /// taking parameters, so Animate must assign them before any helper runs.
    /// </summary>
    private static KinematicsChain _leftArm;
    private static KinematicsChain _rightArm;
    private static KinematicsChain _torso;
    private static KinematicsChain _leftLeg;
    private static KinematicsChain _rightLeg;
    private static KinematicsChain _leftShoulder;
    private static KinematicsChain _rightShoulder;
    private static KinematicsChain _leftPelvisPart;
    private static KinematicsChain _rightPelvisPart;

    /// <summary>
    /// These flags are sticky. A flag is set on a call where its part's test passes, and it stays
    /// set until Reset runs after all five are true, even if the part is moved again.
    /// </summary>
    private static bool _isTorsoInIdlePosition = false;
    private static bool _isLeftArmInIdlePosition = false;
    private static bool _isRightArmInIdlePosition = false;
    private static bool _isLeftLegInIdlePosition = false;
    private static bool _isRightLegInIdlePosition = false;

    /// <summary>
    /// Runs one frame of the return to rest and returns InProgress until every flag is set. A part
    /// moved on this call is flagged only on a later call, when its test runs first and passes, so
    /// finishing takes at least one call after the last move.
    /// </summary>
    public static AnimationState Animate(KinematicsChain torso,
        KinematicsChain leftLeg, KinematicsChain rightLeg,
        KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart,
        KinematicsChain leftShoulder, KinematicsChain rightShoulder,
        KinematicsChain leftArm, KinematicsChain rightArm
    )
    {
        _torso = torso;
        _rightLeg = rightLeg;
        _leftLeg = leftLeg;
        _leftPelvisPart = leftPelvisPart;
        _rightPelvisPart = rightPelvisPart;
        _leftArm = leftArm;
        _rightArm = rightArm;
        _leftShoulder = leftShoulder;
        _rightShoulder = rightShoulder;

        // kako smo i predvidjali pozivamo adekvatnu funciju za pomeranje

        if (!IsTorsoInIdlePosition()) GetTorsoToIdlePosition();
        else _isTorsoInIdlePosition = true;

        // Each leg is tested and stepped on every call, independently of the torso flag and of the
        // other leg.
        if (!IsLegInIdlePosition(_rightLeg)) ReturnRightLegToNeutralPosition();
        else _isRightLegInIdlePosition = true;

        if (!IsLegInIdlePosition(_leftLeg)) ReturnLeftLegToNeutralPosition();
        else _isLeftLegInIdlePosition = true;

        // Before the torso flag is set, the arms are neither tested nor moved.
        if (_isTorsoInIdlePosition)
        {
            if (!IsArmInIdlePosition(_leftArm)) ReturnArmToIdlePosition(_leftArm);
            else _isLeftArmInIdlePosition = true;

            if (!IsArmInIdlePosition(_rightArm)) ReturnArmToIdlePosition(_rightArm);
            else _isRightArmInIdlePosition = true;
        }



        // All five flags must be true on the same call. Reset then clears them, so the next idle
        // sequence starts by measuring every part again.
        if (_isTorsoInIdlePosition && _isRightLegInIdlePosition &&
            _isRightArmInIdlePosition && _isLeftLegInIdlePosition && _isLeftArmInIdlePosition)
        {
            Reset();
            return AnimationState.IsFinished;
        }


        return AnimationState.InProgress;
    }

    // -----------------
    // Pomocne funkcije

    private static void Reset()
    {
        // Clears every settled flag so a later idle sequence measures all parts again.
        _isTorsoInIdlePosition = false;
        _isLeftArmInIdlePosition = false;
        _isRightArmInIdlePosition = false;
        _isLeftLegInIdlePosition = false;
        _isRightLegInIdlePosition = false;
    }

    // -----------------
    // Funkcije koje vracaju torzo u inicijalnu poziciju.

    private static bool IsTorsoInIdlePosition()
    {
        // The torso's first link, taken from its second joint to its first, is compared with world
        // up. Within 10 degrees of either up or down counts as upright. Example: a link lying
        // along X gives 90 degrees, which fails both tests.
        var torsoRotationAxis = _torso.LinkList[0].FirstJoint.WorldPosition -
                                _torso.LinkList[0].SecondJoint.WorldPosition;

        var rotationAngle = GetRotationAngle(torsoRotationAxis, Vector3.UnitY);
        var degrees = MathHelper.ToDegrees(rotationAngle);

        if (degrees < 10 || 180 - degrees < 10)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Turns the torso's first link and its children by one sixteenth of its current angle from up,
    /// for example 5.625 degrees when it is at 90. If the angle measured afterwards is within 10
    /// degrees of up or down, it hands over to GetTorsoToFinalPosition.
    /// </summary>
    private static void GetTorsoToIdlePosition()
    {
        // The torso tilts about the line between the two pelvis joints, not about the cross
        // product used for the limbs, in the sense that brings it back upright.
        var rotationAxis = GetTorsoRotationAxis(_leftPelvisPart, _rightPelvisPart);

        var originalRotationAngle = GetRotationAngle(
            _torso.LinkList[0].FirstJoint.WorldPosition - _torso.LinkList[0].SecondJoint.WorldPosition,
            Vector3.UnitY);
        _torso.LinkList[0].RotateLinkAndItsChildren(originalRotationAngle / 16, rotationAxis);

        var rotationAngle = GetRotationAngle(
            _torso.LinkList[0].FirstJoint.WorldPosition - _torso.LinkList[0].SecondJoint.WorldPosition,
            Vector3.UnitY);
        var degrees = MathHelper.ToDegrees(rotationAngle);

        if (degrees < 10 || 180 - degrees < 10)
        {
            GetTorsoToFinalPosition();
        }
    }

    /// <summary>
    /// Applies the whole remaining angle from up in a single turn about the pelvis axis, which
    /// completes the approach in one step.
    /// </summary>
    private static void GetTorsoToFinalPosition()
    {
        var rotationAngle = GetRotationAngle(
            _torso.LinkList[0].FirstJoint.WorldPosition - _torso.LinkList[0].SecondJoint.WorldPosition,
            Vector3.UnitY);
        var rotationAxis = GetTorsoRotationAxis(_leftPelvisPart, _rightPelvisPart);
        _torso.LinkList[0].RotateLinkAndItsChildren(rotationAngle, rotationAxis);
    }

    // Funkcije koje vracaju noge u neutralnu (donekle inicijalnu) poziciju.

    private static bool IsLegInIdlePosition(KinematicsChain leg)
    {
        // Measures first joint minus second joint against world down, with a 3 degree tolerance,
        // the tightest of the part tests.
        var axis = leg.LinkList[0].FirstJoint.WorldPosition - leg.LinkList[0].SecondJoint.WorldPosition;
        var degrees = MathHelper.ToDegrees(GetRotationAngle(axis, Vector3.Down));
        if (degrees < 3) return true;
        else return false;
    }

    private static void SwingLeftLegTowardTorsoPlane()
    {
        var p1 = _leftPelvisPart.LinkList[0].SecondJoint.WorldPosition;
        var p2 = _rightPelvisPart.LinkList[0].SecondJoint.WorldPosition;
        var p3 = _torso.LinkList[0].SecondJoint.WorldPosition;
        var torsoPlane = new Plane(p1, p2, p3);
        var result = torsoPlane.DotCoordinate(_leftLeg.LinkList[2].FirstJoint.WorldPosition);
        if (result < 0)
            MoveUpperLeg(_leftLeg, _leftPelvisPart, 0.6f);
        else
            MoveUpperLeg(_leftLeg, _leftPelvisPart, -0.6f);
    }

    /// <summary>
    /// Turns the upper leg link and its children by one sixteenth of the angle between its
    /// second-minus-first direction and up, about the cross product of the two. Second-minus-first
    /// facing up is the same as first-minus-second facing down, which is what IsLegInIdlePosition
    /// tests. Legs have no final snap, so each call turns by a sixteenth of the angle measured at
    /// that moment.
    /// </summary>
    private static void ReturnLeftLegToNeutralPosition()
    {
        var axis = _leftLeg.LinkList[0].SecondJoint.WorldPosition - _leftLeg.LinkList[0].FirstJoint.WorldPosition;
        axis.Normalize();
        var rotationAngle = GetRotationAngle(axis, Vector3.UnitY);
        var rotationAxis = Vector3.Cross(axis, Vector3.UnitY);
        rotationAxis.Normalize();
        _leftLeg.LinkList[0].RotateLinkAndItsChildren(rotationAngle / 16, rotationAxis);
    }


    private static void SwingRightLegTowardTorsoPlane()
    {
        var p1 = _leftPelvisPart.LinkList[0].SecondJoint.WorldPosition;
        var p2 = _rightPelvisPart.LinkList[0].SecondJoint.WorldPosition;
        var p3 = _torso.LinkList[0].SecondJoint.WorldPosition;
        var torsoPlane = new Plane(p1, p2, p3);
        var result = torsoPlane.DotCoordinate(_rightLeg.LinkList[2].FirstJoint.WorldPosition);
        if (result < 0)
            MoveUpperLeg(_rightLeg, _rightPelvisPart, -0.6f);
        else
            MoveUpperLeg(_rightLeg, _rightPelvisPart, 0.6f);
    }

    /// <summary>
    /// Same one-sixteenth step as ReturnLeftLegToNeutralPosition, applied to the right leg chain.
    /// </summary>
    private static void ReturnRightLegToNeutralPosition()
    {
        var axis = _rightLeg.LinkList[0].SecondJoint.WorldPosition - _rightLeg.LinkList[0].FirstJoint.WorldPosition;
        axis.Normalize();
        var rotationAngle = GetRotationAngle(axis, Vector3.UnitY);
        var rotationAxis = Vector3.Cross(axis, Vector3.UnitY);
        rotationAxis.Normalize();
        _rightLeg.LinkList[0].RotateLinkAndItsChildren(rotationAngle / 16, rotationAxis);
    }

    /// <summary>
    /// Turns the leg's first link and its children by angle, given in degrees and converted to
    /// radians, about the direction of the pelvis part's first link. The sign of angle picks the
    /// sense of the turn.
    /// </summary>
    private static void MoveUpperLeg(KinematicsChain leg, KinematicsChain pelvisPart, float angle)
    {
        var rotationAxis = pelvisPart.LinkList[0].SecondJoint.WorldPosition -
                           pelvisPart.LinkList[0].FirstJoint.WorldPosition;
        rotationAxis.Normalize();

        leg.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(angle),
            rotationAxis);
    }

    // ------------------
    // Funkcije koje vracaju ruku u neutralnu poziciju.
    private static bool IsArmInIdlePosition(KinematicsChain arm)
    {
        // An arm counts as idle only when links 0, 1 and 2 each point within 7.5 degrees of up.
        // The checks stop at the first link that fails.
        if (!IsUpperArmInIdlePosition(arm)) return false;
        else if (!IsLowerArmInIdlePosition(arm)) return false;
        else if (!IsFistInIdlePosition(arm)) return false;
        else return true;
    }

    /// <summary>
    /// This test and the two below each measure one link, first joint to second joint, against
    /// world up, differing only in link index 0, 1 or 2.
    /// </summary>
    private static bool IsUpperArmInIdlePosition(KinematicsChain arm)
    {
        var axis = arm.LinkList[0].SecondJoint.WorldPosition - arm.LinkList[0].FirstJoint.WorldPosition;
        var degrees = MathHelper.ToDegrees(GetRotationAngle(axis, Vector3.Up));
        if (degrees < 7.5f) return true;
        else return false;
    }

    private static bool IsLowerArmInIdlePosition(KinematicsChain arm)
    {
        var axis = arm.LinkList[1].SecondJoint.WorldPosition - arm.LinkList[1].FirstJoint.WorldPosition;
        var degrees = MathHelper.ToDegrees(GetRotationAngle(axis, Vector3.Up));
        if (degrees < 7.5f) return true;
        else return false;
    }

    private static bool IsFistInIdlePosition(KinematicsChain arm)
    {
        var axis = arm.LinkList[2].SecondJoint.WorldPosition - arm.LinkList[2].FirstJoint.WorldPosition;
        var degrees = MathHelper.ToDegrees(GetRotationAngle(axis, Vector3.Up));
        if (degrees < 7.5f) return true;
        else return false;
    }

    /// <summary>
    /// The three checks run in order on one call, upper arm, lower arm, then fist. Each check runs
    /// right after the previous step, so a link is not skipped once the one before it has moved.
    /// </summary>
    private static void ReturnArmToIdlePosition(KinematicsChain arm)
    {
        if (!IsUpperArmInIdlePosition(arm)) ReturnUpperArmToIdlePosition(arm);
        if (!IsLowerArmInIdlePosition(arm)) ReturnLowerArmToIdlePosition(arm);
        if (!IsFistInIdlePosition(arm)) ReturnFistToIdlePosition(arm);
    }

    /// <summary>
    /// Turns link 0 by half its current angle from up, about cross(axis, Up); for example, 60
    /// degrees gives a 30 degree turn. If the angle measured afterwards is under 17.5 degrees,
    /// ReturnUpperArmToFinalPosition applies the rest at once, so the 7.5 degree idle test is met
    /// without repeated halving.
    /// </summary>
    private static void ReturnUpperArmToIdlePosition(KinematicsChain arm)
    {
        var axis = arm.LinkList[0].SecondJoint.WorldPosition - arm.LinkList[0].FirstJoint.WorldPosition;
        var rotationAngle = GetRotationAngle(axis, Vector3.Up);
        var degrees = MathHelper.ToDegrees(rotationAngle);
        var rotationAxis = Vector3.Cross(axis, Vector3.Up);
        rotationAxis.Normalize();
        arm.LinkList[0].RotateLinkAndItsChildren(rotationAngle / 2, rotationAxis);

        axis = arm.LinkList[0].SecondJoint.WorldPosition - arm.LinkList[0].FirstJoint.WorldPosition;
        var deg = MathHelper.ToDegrees(GetRotationAngle(axis, Vector3.Up));
        if (deg < 17.5f) ReturnUpperArmToFinalPosition(arm);
    }

    /// <summary>
    /// Same halving and 17.5 degree handover as for the upper arm, applied to link 1.
    /// </summary>
    private static void ReturnLowerArmToIdlePosition(KinematicsChain arm)
    {
        var axis = arm.LinkList[1].SecondJoint.WorldPosition - arm.LinkList[1].FirstJoint.WorldPosition;
        var rotationAngle = GetRotationAngle(axis, Vector3.Up);
        var rotationAxis = Vector3.Cross(axis, Vector3.Up);
        rotationAxis.Normalize();
        arm.LinkList[1].RotateLinkAndItsChildren(rotationAngle / 2, rotationAxis);

        axis = arm.LinkList[1].SecondJoint.WorldPosition - arm.LinkList[1].FirstJoint.WorldPosition;
        var deg = MathHelper.ToDegrees(GetRotationAngle(axis, Vector3.Up));
        if (deg < 17.5f) ReturnLowerArmToFinalPosition(arm);
    }

    /// <summary>
    /// Same halving and 17.5 degree handover, applied to link 2.
    /// </summary>
    private static void ReturnFistToIdlePosition(KinematicsChain arm)
    {
        var axis = arm.LinkList[2].SecondJoint.WorldPosition - arm.LinkList[2].FirstJoint.WorldPosition;
        var rotationAngle = GetRotationAngle(axis, Vector3.Up);
        var rotationAxis = Vector3.Cross(axis, Vector3.Up);
        rotationAxis.Normalize();
        arm.LinkList[2].RotateLinkAndItsChildren(rotationAngle / 2, rotationAxis);

        axis = arm.LinkList[2].SecondJoint.WorldPosition - arm.LinkList[2].FirstJoint.WorldPosition;
        var deg = MathHelper.ToDegrees(GetRotationAngle(axis, Vector3.Up));
        if (deg < 17.5f) ReturnFistToFinalPosition(arm);
    }

    /// <summary>
    /// This method and the two below turn their link by the full remaining angle from up in a
    /// single step.
    /// </summary>
    private static void ReturnUpperArmToFinalPosition(KinematicsChain arm)
    {
        var axis = arm.LinkList[0].SecondJoint.WorldPosition - arm.LinkList[0].FirstJoint.WorldPosition;
        var rotationAngle = GetRotationAngle(axis, Vector3.Up);
        var rotationAxis = Vector3.Cross(axis, Vector3.Up);
        rotationAxis.Normalize();
        arm.LinkList[0].RotateLinkAndItsChildren(rotationAngle, rotationAxis);
    }

    private static void ReturnLowerArmToFinalPosition(KinematicsChain arm)
    {
        var axis = arm.LinkList[1].SecondJoint.WorldPosition - arm.LinkList[1].FirstJoint.WorldPosition;
        var rotationAngle = GetRotationAngle(axis, Vector3.Up);
        var rotationAxis = Vector3.Cross(axis, Vector3.Up);
        rotationAxis.Normalize();
        arm.LinkList[1].RotateLinkAndItsChildren(rotationAngle, rotationAxis);
    }

    private static void ReturnFistToFinalPosition(KinematicsChain arm)
    {
        var axis = arm.LinkList[2].SecondJoint.WorldPosition - arm.LinkList[2].FirstJoint.WorldPosition;
        var rotationAngle = GetRotationAngle(axis, Vector3.Up);
        var rotationAxis = Vector3.Cross(axis, Vector3.Up);
        rotationAxis.Normalize();
        arm.LinkList[2].RotateLinkAndItsChildren(rotationAngle, rotationAxis);
    }

    // Pomocne funkcije.
    private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
    {
        firstVector.Normalize();
        secondVector.Normalize();

        // Acos returns 0 to pi. The dot product is clamped, since rounding can push it just past
        // 1; a zero-length input still normalizes to NaN.
        return (float) Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(firstVector, secondVector))));
    }

    /// <summary>
    /// Builds the torso's turn axis as the normalized direction from the left pelvis part's second
    /// joint to the right one's.
    /// </summary>
    private static Vector3 GetTorsoRotationAxis(KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart)
    {
        var axis = rightPelvisPart.LinkList[0].SecondJoint.WorldPosition -
                   leftPelvisPart.LinkList[0].SecondJoint.WorldPosition;
        axis.Normalize();
        // A positive turn must bring the torso toward upright, so the axis is reversed when the
        // torso leans the other way.
        if (Vector3.Dot(Vector3.Cross(_torso.LinkList[0].FirstJoint.WorldPosition - _torso.LinkList[0].SecondJoint.WorldPosition, Vector3.UnitY), axis) < 0)
            axis = -axis;
        return axis;
    }
}
