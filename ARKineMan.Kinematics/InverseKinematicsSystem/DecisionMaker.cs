/*
 * Picks an animation that moves the figure toward a target point, judged from the current world
 * positions of its torso, arm and pelvis chains. ChooseAction stores the five chains in fields,
 * and every plane builder and zone test reads those fields, so ChooseAction has to run before any
 * of them. The target is checked against a fixed world box. It is then assigned to the left or
 * right arm side and tested against reach, jump and bow zones bounded by planes built from the
 * hands, hips and facing direction. A target in none of the zones leads to a turn on one leg or to
 * a walk.
 */
using Microsoft.Xna.Framework;
using ARKineMan.Kinematics.InverseKinematicsDataTypes;
using Microsoft.Xna.Framework.Graphics;
using ARKineMan.Kinematics.AnimationSystem;
using System;

namespace ARKineMan.Kinematics.InverseKinematicsSystem
{
    public class DecisionMaker
    {
        /// <summary>
        /// These hold the chains from the latest ChooseAction call that got past the zero-target
        /// check. The plane builders take the hands from LinkList[2].SecondJoint of the arm chains
        /// and the hips from LinkList[0].SecondJoint of the pelvis chains, so arm chains need at
        /// least three links.
        /// </summary>
        private KinematicsChain _torso;
        private KinematicsChain _leftPelvisPart;
        private KinematicsChain _rightPelvisPart;
        private KinematicsChain _leftArm;
        private KinematicsChain _rightArm;
        /// <summary>
        /// Computed once per instance from the static scaling factor of
        /// HumanInverseKinematicsSystem.
        /// </summary>
        private float _workAreaReach = 80/HumanInverseKinematicsSystem._scalingFactor;

        public AnimationType ChooseAction(KinematicsChain torso, KinematicsChain leftArm, KinematicsChain rightArm, KinematicsChain leftPelvisPart,
            KinematicsChain rightPelvisPart, Vector3 endPosition)
        {
            // A zero vector means there is no target. This returns before the fields are
            // overwritten, so they keep the chains from the previous call.
            if (endPosition == Vector3.Zero) return AnimationType.NoAnimation;
            _torso = torso;
            _leftPelvisPart = leftPelvisPart;
            _rightPelvisPart = rightPelvisPart;
            _rightArm = rightArm;
            _leftArm = leftArm;
            // A target outside the world box also sets the static
            // HumanInverseKinematicsSystem._reached flag before returning NoAnimation.
            if (!IsEndPositionInWorkArea(endPosition)) 
            {
                HumanInverseKinematicsSystem._reached = true;
                return AnimationType.NoAnimation;
            }

            // GetDirectionVector crosses the hip line with the torso vector, so it follows the
            // torso's lean. The zone planes use the horizontal CalculateDirectionVector instead.
            Vector3 directionVector = GetDirectionVector(torso, leftPelvisPart, rightPelvisPart);

            
            // The side plane passes through both torso joints and extends along the facing
            // direction. A target lying exactly on it counts as the left side.
            if (IsOnLeftArmSide(endPosition, torso.LinkList[0].FirstJoint.WorldPosition,
                torso.LinkList[0].SecondJoint.WorldPosition, torso.LinkList[0].SecondJoint.WorldPosition + directionVector))
            {
                // On each side, reach, jump and bow are tried in that order, and the first zone
                // that contains the target decides. The three zones share the same forward box and
                // differ only in their height bounds.
                if (IsEndPositionReachable(endPosition, leftArm.LinkList[0].FirstJoint.WorldPosition, leftArm.GetLength()))
                {
                    return AnimationType.ReachWithLeftArm;
                }
                if (IsEndPositionReachableByJumping(endPosition, leftArm.LinkList[0].FirstJoint.WorldPosition, leftArm.GetLength()))
                {
                    return AnimationType.JumpLeftHand;
                }
                if (IsEndPositionReachableByBowing(endPosition, leftArm.LinkList[0].FirstJoint.WorldPosition, leftArm.GetLength()))
                {
                    return AnimationType.BowLeftHand;
                }
            }
            else
            {
                if (IsEndPositionReachable(endPosition, rightArm.LinkList[0].FirstJoint.WorldPosition, rightArm.GetLength()))
                {
                    return AnimationType.ReachWithRightArm;
                }
                if (IsEndPositionReachableByJumping(endPosition, rightArm.LinkList[0].FirstJoint.WorldPosition, rightArm.GetLength()))
                {
                    return AnimationType.JumpRightHand;
                }
                if (IsEndPositionReachableByBowing(endPosition, rightArm.LinkList[0].FirstJoint.WorldPosition, rightArm.GetLength()))
                {
                    return AnimationType.BowRightHand;
                }
            }
            
            // Walk is chosen only when the target lies less than 1 unit from the torso's mid plane
            // and on the front side of the body plane. For example, a target 0.5 units to the side
            // and in front gives Walk, while one 3 units to the side gives a leg rotation.
            if(!IsStraightAhead(endPosition))
            {
                return GetRotatingLeg(endPosition);
            }
            else if (!IsInFrontOf(endPosition)) return GetRotatingLeg(endPosition);
            return AnimationType.Walk;
            
        }

        /// <summary>
        /// The bounds are fixed world coordinates, inclusive, and ignore where the figure stands.
        /// For example, (0,-20,10) passes, while (0,5,0) fails on Y &gt; 0 and (0,-41,0) fails on Y
        /// &lt; -40.
        /// </summary>
        private bool IsEndPositionInWorkArea(Vector3 endPosition)
        {
            if (endPosition.Y > 0) return false;
            if (endPosition.Y < -40) return false;
            if (endPosition.X > 45) return false;
            if (endPosition.X < -45) return false;
            if (endPosition.Z > 30) return false;
            if (endPosition.Z < -30) return false;
            return true;
        }

        /// <summary>
        /// A margin of 1.75 is taken off the arm length and the test is strict. With length 20 the
        /// limit is 18.25: a distance of 18 passes and a distance of 18.25 fails.
        /// </summary>
        private bool IsEndPositionWithinArmLength(Vector3 endPosition, Vector3 rootPosition, float armLength)
        {
            Vector3 helpVector = rootPosition - endPosition;
            float lengthHelpVector = helpVector.Length();
            armLength = armLength - 1.75f;
            if (lengthHelpVector < armLength) return true;
            return false;
        }

        /// <summary>
        /// Reach zone: in front of the body plane, within the far plane, between the side planes,
        /// at or below the plane 15 units above the hands, and strictly above the bow plane. Root
        /// position and arm length are not used.
        /// </summary>
        private bool IsEndPositionReachable(Vector3 endPosition, Vector3 rootPosition, float armLength)
        {
            float Dot = 0;
            bool belowReachLimit = false;
            // XNA's Plane normalizes the normal it builds from three points, so DotCoordinate is a
            // signed distance. Which side counts as positive depends on the order of the three
            // points given to each plane builder.
            Dot = MakeUpperReachablePlane().DotCoordinate(endPosition);
            if (Dot <= 0) belowReachLimit = true;
            bool withinFarPlane = false;
            Dot = MakeFarPlane().DotCoordinate(endPosition);
            if (Dot <= 0) withinFarPlane = true;
            bool inFrontOfBody = false;
            Dot = MakeBodyPlane().DotCoordinate(endPosition);
            if (Dot >= 0) inFrontOfBody = true;
            bool withinLeftPlane = false;
            Dot = MakeLeftPlane().DotCoordinate(endPosition);
            if (Dot <= 0) withinLeftPlane = true;
            bool withinRightPlane = false;
            Dot = MakeRightPlane().DotCoordinate(endPosition);
            if (Dot >= 0) withinRightPlane = true;
            bool aboveHands = false;
            Dot = MakeUpperBowPlane().DotCoordinate(endPosition);
            if (Dot > 0) aboveHands = true;
            if (!(belowReachLimit && withinFarPlane && inFrontOfBody && withinLeftPlane && withinRightPlane)) return false;
            if (!aboveHands) return false;
            return true;
        }

        /// <summary>
        /// This tries ten successive root offsets along Y: -2, -4 and so on down to -14, then -15,
        /// -16 and -17. It returns true at the first offset that passes IsEndPositionReachable.
        /// </summary>
        private bool IsEndPositionReachableAlongJumpPath(Vector3 endPosition, Vector3 rootPosition, float armLength)
        {
            Vector3 bufferRootPosition = rootPosition;
            for (int i = 0; i < 10; i++)
            {
                if (i < 7)
                {
                    bufferRootPosition += new Vector3(0, -2f, 0);
                    if (IsEndPositionReachable(endPosition, bufferRootPosition, armLength))
                        return true;
                }
                if (i >= 7 && i < 10)
                {
                    bufferRootPosition += new Vector3(0, -1f, 0);
                    if (IsEndPositionReachable(endPosition, bufferRootPosition, armLength))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Jump zone: the same forward box as reaching, but strictly above the plane 15 units above
        /// the hands, so it never overlaps the reach zone.
        /// </summary>
        private bool IsEndPositionReachableByJumping(Vector3 endPosition, Vector3 rootPosition, float armLength)
        {
            float Dot = 0;
            bool withinFarPlane = false;
            Dot = MakeFarPlane().DotCoordinate(endPosition);
            if (Dot <= 0) withinFarPlane = true;
            bool inFrontOfBody = false;
            Dot = MakeBodyPlane().DotCoordinate(endPosition);
            if (Dot >= 0) inFrontOfBody = true;
            bool withinLeftPlane = false;
            Dot = MakeLeftPlane().DotCoordinate(endPosition);
            if (Dot <= 0) withinLeftPlane = true;
            bool withinRightPlane = false;
            Dot = MakeRightPlane().DotCoordinate(endPosition);
            if (Dot >= 0) withinRightPlane = true;
            bool aboveReachLimit = false;
            Dot = MakeUpperReachablePlane().DotCoordinate(endPosition);
            if (Dot > 0) aboveReachLimit = true;
            if (!(withinFarPlane && inFrontOfBody && withinLeftPlane && withinRightPlane)) return false;
            if (!aboveReachLimit) return false;
            return true;
        }

        private bool IsEndPositionReachableAlongBowPath(Vector3 endPosition, Vector3 rootPosition, float armLength)
        {
            // This works on local copies of the torso's second joint and the root, because Vector3
            // is a value type. The torso chain itself is never moved.
            Vector3 bufferLinkTwoPositionData = _torso.LinkList[0].SecondJoint.WorldPosition;
            Vector3 helpVector = _rightPelvisPart.LinkList[0].SecondJoint.WorldPosition -
                                 _leftPelvisPart.LinkList[0].SecondJoint.WorldPosition;
            // The bend axis is the unit vector from the left hip to the right hip.
            helpVector.Normalize();
            // Each pass turns both copies by -3 degrees about the hip axis, but only the torso
            // copy is turned around the torso's first joint. The loop ends with false once the
            // vector from that copy to the first joint is more than 90 degrees from +Y. It ends
            // early with true if the reach test passes.
            while (true)
            {
                float alpha = GetRotationAngle(_torso.LinkList[0].FirstJoint.WorldPosition - bufferLinkTwoPositionData, Vector3.UnitY);
                if (MathHelper.ToDegrees(alpha) > 90)
                {
                    break;
                }
                rootPosition = Vector3.Transform(rootPosition,Quaternion.CreateFromAxisAngle(helpVector, MathHelper.ToRadians(-3)));
                bufferLinkTwoPositionData = Vector3.Transform(bufferLinkTwoPositionData - _torso.LinkList[0].FirstJoint.WorldPosition, 
                    Quaternion.CreateFromAxisAngle(helpVector, MathHelper.ToRadians(-3))) + _torso.LinkList[0].FirstJoint.WorldPosition;
                if (IsEndPositionReachable(endPosition, rootPosition, armLength)) return true;
            }
            return false;
        }

        /// <summary>
        /// Bow zone: the forward box at or below the hand plane, meaning Dot &lt;= 0 against
        /// MakeUpperBowPlane. This is the complement of the reach zone's strict Dot &gt; 0 test
        /// against the same plane.
        /// </summary>
        private bool IsEndPositionReachableByBowing(Vector3 endPosition, Vector3 rootPosition, float armLength)
        {
            float Dot = 0;
            bool atOrBelowHands = false;
            Dot = MakeUpperBowPlane().DotCoordinate(endPosition);
            if (Dot <= 0) atOrBelowHands = true;
            bool withinFarPlane = false;
            Dot = MakeFarPlane().DotCoordinate(endPosition);
            if (Dot <= 0) withinFarPlane = true;
            bool inFrontOfBody = false;
            Dot = MakeBodyPlane().DotCoordinate(endPosition);
            if (Dot >= 0) inFrontOfBody = true;
            bool withinLeftPlane = false;
            Dot = MakeLeftPlane().DotCoordinate(endPosition);
            if (Dot <= 0) withinLeftPlane = true;
            bool withinRightPlane = false;
            Dot = MakeRightPlane().DotCoordinate(endPosition);
            if (Dot >= 0) withinRightPlane = true;
            if (!(atOrBelowHands && withinFarPlane && inFrontOfBody && withinLeftPlane)) return false;
            if (!withinRightPlane) return false;
            return true;
        }

        /// <summary>
        /// This plane contains both hands and the horizontal facing direction, so it is the
        /// hand-height plane that separates bowing from reaching.
        /// </summary>
        private Plane MakeUpperBowPlane()
        {
            Vector3 leftArm = _leftArm.LinkList[2].SecondJoint.WorldPosition;
            Vector3 rightArm = _rightArm.LinkList[2].SecondJoint.WorldPosition;
            Vector3 directionVector = CalculateDirectionVector();
            Vector3 position = _leftArm.LinkList[2].SecondJoint.WorldPosition + directionVector;
            Plane plane = new Plane(leftArm, rightArm, position);
            return plane;
        }
        /// <summary>
        /// This plane contains both hands and the left hip. Every zone counts Dot &gt;= 0 against
        /// it as in front of the body.
        /// </summary>
        private Plane MakeBodyPlane()
        {
            Vector3 leftArm = _leftArm.LinkList[2].SecondJoint.WorldPosition;
            Vector3 rightArm = _rightArm.LinkList[2].SecondJoint.WorldPosition;
            Vector3 pelvis = _leftPelvisPart.LinkList[0].SecondJoint.WorldPosition;
            Plane plane = new Plane(leftArm, rightArm, pelvis);
            return plane;
        }
        /// <summary>
        /// The same three points as the body plane, each moved 7 units along the unit facing
        /// direction. The unchanged point order keeps the same normal orientation, so Dot &lt;= 0
        /// means no farther forward than this bound.
        /// </summary>
        private Plane MakeFarPlane()
        {
            Vector3 directionVector = CalculateDirectionVector();
            Vector3 firstPosition = _leftArm.LinkList[2].SecondJoint.WorldPosition + directionVector * 7;
            Vector3 secondPosition = _rightArm.LinkList[2].SecondJoint.WorldPosition + directionVector * 7;
            Vector3 thirdPosition = _leftPelvisPart.LinkList[0].SecondJoint.WorldPosition + directionVector * 7;
            Plane plane = new Plane(firstPosition, secondPosition, thirdPosition);
            return plane;
        }
        /// <summary>
        /// The plane passes through the left hand, the end of the arm's first link, and a point
        /// ahead of the hand. All three points are shifted 2 units along cross(direction, +Y). The
        /// right plane is shifted the same distance the opposite way.
        /// </summary>
        private Plane MakeLeftPlane()
        {
            Vector3 directionVector = CalculateDirectionVector();
            Vector3 normal = Vector3.Cross(directionVector, -Vector3.UnitY);
            normal.Normalize();
            Vector3 leftArm = _leftArm.LinkList[2].SecondJoint.WorldPosition;
            Vector3 shoulder = _leftArm.LinkList[0].SecondJoint.WorldPosition;
            Vector3 forward = _leftArm.LinkList[2].SecondJoint.WorldPosition + directionVector;
            leftArm -= normal * 2;
            shoulder -= normal * 2;
            forward -= normal * 2;
            Plane plane = new Plane(leftArm, shoulder, forward);
            return plane;
        }
        /// <summary>
        /// The normal here is the negation of the one in MakeLeftPlane, so the 2-unit offset goes
        /// the other way. Zones require Dot &gt;= 0 here and Dot &lt;= 0 against the left plane.
        /// </summary>
        private Plane MakeRightPlane()
        {
            Vector3 directionVector = CalculateDirectionVector();
            Vector3 normal = Vector3.Cross(directionVector, Vector3.UnitY);
            normal.Normalize();
            Vector3 rightArm = _rightArm.LinkList[2].SecondJoint.WorldPosition;
            Vector3 shoulder = _rightArm.LinkList[0].SecondJoint.WorldPosition;
            Vector3 forward = _rightArm.LinkList[2].SecondJoint.WorldPosition + directionVector;
            rightArm -= normal * 2;
            shoulder -= normal * 2;
            forward -= normal * 2;
            Plane plane = new Plane(rightArm, shoulder, forward);
            return plane;
        }

        /// <summary>
        /// Hand plane moved 15 units along -Y, which is up in the figure. This is the line between
        /// reaching and jumping.
        /// </summary>
        private Plane MakeUpperReachablePlane()
        {
            Vector3 leftArm = _leftArm.LinkList[2].SecondJoint.WorldPosition;
            Vector3 rightArm = _rightArm.LinkList[2].SecondJoint.WorldPosition;

            Vector3 directionVector = CalculateDirectionVector();
            Vector3 position = _leftArm.LinkList[2].SecondJoint.WorldPosition + directionVector;
            // Moving all three points by the same offset gives this plane the same normal as
            // MakeUpperBowPlane. Both planes therefore share one sign convention, 15 units apart
            // along Y.
            leftArm += -Vector3.UnitY * 15;
            rightArm += -Vector3.UnitY * 15;
            position += -Vector3.UnitY * 15;
            Plane plane = new Plane(leftArm, rightArm, position);
            return plane;
        }

        /// <summary>
        /// This is the same plane that GetRotatingLeg builds, because both contain the two torso
        /// joints and the same direction vector.
        /// </summary>
        private bool IsOnLeftArmSide(Vector3 endPosition, Vector3 planeFirstDot, Vector3 planeSecondDot, Vector3 planeThirdDot)
        {
            Plane plane = new Plane(planeFirstDot, planeSecondDot, planeThirdDot);
            float Dot = plane.DotCoordinate(endPosition);
            if (Dot >= 0) return true;
            return false;
        }

        /// <summary>
        /// The target is flattened to the height of the torso's first joint before it is compared
        /// with the horizontal facing. For example, a target 15 degrees off the facing direction
        /// returns true, and one at 25 degrees returns false.
        /// </summary>
        private bool IsFacingEndPosition(Vector3 endPosition)
        {
            Vector3 linkPosition = endPosition;
            linkPosition.Y = _torso.LinkList[0].FirstJoint.WorldPosition.Y;
            linkPosition -= _torso.LinkList[0].FirstJoint.WorldPosition;
            linkPosition.Normalize();
            Vector3 directionVector = GetDirectionVector(_torso, _leftPelvisPart, _rightPelvisPart);
            // The comparison uses the horizontal facing from CalculateDirectionVector.
            directionVector = CalculateDirectionVector();
            directionVector.Normalize();
            float alpha = GetRotationAngle(linkPosition, directionVector);
            float alphaDegree = MathHelper.ToDegrees(alpha);
            if (alphaDegree<20) return true;
            return false;
        }

        /// <summary>
        /// Because the plane's normal is unit length, Dot is the sideways distance from the torso's
        /// mid plane. The test is strict on both sides, so a distance of exactly 1 fails.
        /// </summary>
        private bool IsStraightAhead(Vector3 endPosition)
        {
            Plane plane;
            Vector3 firstPosition = _torso.LinkList[0].SecondJoint.WorldPosition;
            Vector3 secondPosition = _torso.LinkList[0].FirstJoint.WorldPosition;
            Vector3 thirdPosition = _torso.LinkList[0].SecondJoint.WorldPosition + CalculateDirectionVector();
            plane = new Plane(firstPosition, secondPosition, thirdPosition);
            float Dot = plane.DotCoordinate(endPosition);
            return Dot < 1 && Dot > -1;
        }

        /// <summary>
        /// For example, with the left hip minus the right hip equal to (2,0,0) and a torso vector
        /// of (0,-5,0), the cross product is (0,0,-10), which normalizes to (0,0,-1).
        /// </summary>
        private Vector3 GetDirectionVector(KinematicsChain torsoKinematicChain, KinematicsChain leftPelvisPartKinematicChain, KinematicsChain rightPelvisPartKinematicChain)
        {
            Vector3 direction = Vector3.Cross(
                        leftPelvisPartKinematicChain.LinkList[0].SecondJoint.WorldPosition - rightPelvisPartKinematicChain.LinkList[0].SecondJoint.WorldPosition,
                        torsoKinematicChain.LinkList[0].SecondJoint.WorldPosition - torsoKinematicChain.LinkList[0].FirstJoint.WorldPosition);
            direction.Normalize();
            return direction;
        }
        private bool EndPositionInWorkArea(Vector3 endPosition)
        {
            return false;
        }

        /// <summary>
        /// This applies the same body-plane test that the zones use for inFrontOfBody.
        /// </summary>
        private bool IsInFrontOf(Vector3 endPosition)
        {
            Plane plane = MakeBodyPlane();
            float Dot = plane.DotCoordinate(endPosition);
            return Dot >= 0;
        }

        /// <summary>
        /// Inputs must not be zero-length. The dot product is clamped to ±1, since rounding can push
        /// it just past, where Acos returns NaN.
        /// </summary>
        private float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
        {
            firstVector.Normalize();
            secondVector.Normalize();
            // For example, (1,0,0) and (0,1,0) give a dot product of 0 and an angle of π/2.
            return (float)Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(firstVector, secondVector))));
        }

        /// <summary>
        /// This returns the torso's first joint minus the target, with Y then set to the joint's
        /// own Y coordinate rather than a difference.
        /// </summary>
        private Vector3 GetVectorToEndPosition(Vector3 endPosition)
        {
            Vector3 vectorToTarget = _torso.LinkList[0].FirstJoint.WorldPosition - endPosition;
            vectorToTarget.Y = _torso.LinkList[0].FirstJoint.WorldPosition.Y;
            return vectorToTarget;
        }

        /// <summary>
        /// This plane matches the one in IsOnLeftArmSide. A target on the left-arm side, with Dot
        /// &gt; 0, turns on the left leg. A target exactly on the plane turns on the right leg,
        /// even though the side test counted it as left.
        /// </summary>
        private AnimationType GetRotatingLeg(Vector3 endPosition)
        {
            Vector3 directionVector = GetDirectionVector(_torso, _leftPelvisPart, _rightPelvisPart);
            Vector3 firstPosition = _torso.LinkList[0].FirstJoint.WorldPosition;
            Vector3 secondPosition = _torso.LinkList[0].SecondJoint.WorldPosition;
            Vector3 thirdPosition = _torso.LinkList[0].FirstJoint.WorldPosition + directionVector;
            Plane plane = new Plane(firstPosition, secondPosition, thirdPosition);
            float Dot = plane.DotCoordinate(endPosition);
            if (Dot <= 0) return AnimationType.RotateOnRightLeg;
            return AnimationType.RotateOnLeftLeg; 
        }

        /// <summary>
        /// Crossing the hip line with -Y gives a horizontal facing that ignores torso lean. For
        /// example, a hip difference of (2,0,0) crossed with (0,-1,0) gives (0,0,-2), which
        /// normalizes to (0,0,-1).
        /// </summary>
        private Vector3 CalculateDirectionVector()
        {
            Vector3 modelRight = _leftPelvisPart.LinkList[0].SecondJoint.WorldPosition - _rightPelvisPart.LinkList[0].SecondJoint.WorldPosition;
            Vector3 torsoVector = _torso.LinkList[0].SecondJoint.WorldPosition - _torso.LinkList[0].FirstJoint.WorldPosition;
            Vector3 directionVector = Vector3.Cross(modelRight, -Vector3.UnitY);
            directionVector.Normalize();
            return directionVector;
        }

    }
}
