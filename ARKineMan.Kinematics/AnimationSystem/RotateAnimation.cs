/*
 * Turns the figure about one supporting leg until it faces a target point, one step per Animate
 * call. Each call does one thing, chosen by stage. It twists the chosen leg by one degree, waits,
 * or pivots the pelvis parts and torso by 0.7 degrees about that leg. The stages cycle RotateLeg,
 * Timeout1, RotateBody, Timeout2 and back to RotateLeg. All state sits in static fields, so only
 * one rotation can be in progress, and Animate must run before any helper because it stores the
 * chains they read. Leg twisting ends when RotateLeg throws GoalReached, and the next body pivot
 * that aligns finishes the rotation.
 */
using System;
using Microsoft.Xna.Framework;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework.Graphics;

namespace ARKineMan.Kinematics.AnimationSystem
{
    static class RotateAnimation
    {
        /// <summary>
        /// Stages of the turn cycle. Default means no turn is in progress, and Animate moves it to
        /// RotateLeg on the first call of a rotation.
        /// </summary>
        private enum RotateAnimationStage
        {
            RotateLeg,
            RotateBody,
            Default,
            Timeout1,
            Timeout2
        }

        /// <summary>
        /// The body parts passed to each Animate call are kept here for the helpers, which read
        /// them instead of taking them as arguments. They are only set once Animate has run.
        /// </summary>
        private static KinematicsChain _torso;
        private static KinematicsChain _leftPelvisPart;
        private static KinematicsChain _rightPelvisPart;
        private static KinematicsChain _leftLeg;
        private static KinematicsChain _rightLeg;

        /// <summary>
        /// Target of the rotation in progress. An X of 9999 marks that none has been captured yet,
        /// and only X is tested for it.
        /// </summary>
        private static Vector3 _endPosition = new Vector3(9999f, 9999f, 9999f);
        /// <summary>
        /// Facing direction recorded when a rotation leaves Default.
        /// </summary>
        private static Vector3 _initialDirectionVector;


        private static RotateAnimationStage _rotAnimationStage = RotateAnimationStage.Default;
        /// <summary>
        /// Counts calls spent in Timeout1 or Timeout2. At 10 it returns to 0 and the stage moves
        /// on.
        /// </summary>
        private static int _timeoutTimer = 0;
        /// <summary>
        /// Counts twists in RotateLeg. At 18 the leg pauses, so each swing is 18 degrees in
        /// RotateOnLeftLeg and RotateOnRightLeg.
        /// </summary>
        private static int _legRotationIterator = 0;

        /// <summary>
        /// Set when the leg twist has reached the goal. The next aligned body pivot then ends the
        /// rotation.
        /// </summary>
        private static bool _endAnimation = false;
        /// <summary>
        /// 9999 means "no previous angle recorded" for IsBodyAligned. StopAnimation and Initialize
        /// reset it to 9999, so the next IsBodyAligned call seeds it from the current angle.
        /// </summary>
        private static float _tempLastAngle = 9999f;

        /// <summary>
        /// Runs one frame of the turn and reports whether it is still going. A zero endPosition
        /// means there is no target. The first call with a target captures it. Any later call with
        /// a different target stops everything and reports IsFinished, so the caller must keep
        /// passing the same point until the turn ends.
        /// </summary>
        public static AnimationState Animate(Vector3 endPosition, KinematicsChain torso, KinematicsChain leftLeg, KinematicsChain rightLeg, KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart, Vector3 directionVector, string legToRotateOn)
        {
            if (endPosition == Vector3.Zero)
                return AnimationState.NoAnimation;

            // With no target captured yet, this call adopts endPosition as the rotation's target.
            if (_endPosition.X == 9999f)
                _endPosition = endPosition;

            // Vector3 equality is exact, so even a tiny change in the target ends the rotation
            // through StopAnimation.
            if (endPosition != _endPosition)
            {
                StopAnimation();
                return AnimationState.IsFinished;
            }

            // Only a fresh rotation records the starting facing direction, and later calls leave
            // it alone.
            if (_rotAnimationStage == RotateAnimationStage.Default)
            {
                _rotAnimationStage = RotateAnimationStage.RotateLeg;
                _initialDirectionVector = directionVector;
            }

            _torso = torso;
            _rightLeg = rightLeg;
            _leftLeg = leftLeg;
            _leftPelvisPart = leftPelvisPart;
            _rightPelvisPart = rightPelvisPart;

            _endPosition = endPosition;

            // The angle is unsigned, so it says how far off the facing is but not which way. The
            // side is chosen by legToRotateOn.
            Vector3 vectorToEndPosition = GetVectorToEndPosition(endPosition);
            float rotationAngle = GetRotationAngle(directionVector, vectorToEndPosition);
            // Within 10 degrees the figure counts as already facing the target, so no leg is
            // swung, and everything is reset for the next rotation.
            if (MathHelper.ToDegrees(rotationAngle) <= 10f)
            {
                Initialize();
                return AnimationState.IsFinished;
            }

            // The leg name must match exactly in lower case. Any other value, including null,
            // returns NoAnimation and leaves the stored stage at RotateLeg.
            switch (legToRotateOn)
            {
                case "left":
                    return RotateOnLeftLeg();
                case "right":
                    return RotateOnRightLeg();
            }
            
            return AnimationState.NoAnimation;
        }




        /// <summary>
        /// Abandons a rotation by clearing the stage, target, recorded direction, last-angle marker
        /// and end flag. Unlike Initialize, it leaves _timeoutTimer and _legRotationIterator as
        /// they are, so their counts carry into the next rotation.
        /// </summary>
        public static void StopAnimation()
        {
            _rotAnimationStage = RotateAnimationStage.Default;
            _endPosition = new Vector3(9999f, 9999f, 9999f);
            _initialDirectionVector = new Vector3(9999f, 9999f, 9999f);
            _tempLastAngle = 9999f;
            _endAnimation = false;
        }


        /// <summary>
        /// Same stage cycle as RotateOnLeftLeg but with half-degree leg twists, so the 18 steps of
        /// one swing add up to 9 degrees.
        /// </summary>
        private static AnimationState RotateOnLeftLegInHalfDegreeSteps()
        {
            switch (_rotAnimationStage) 
            {
                case RotateAnimationStage.RotateLeg:
                    try
                    {
                        RotateLeg(0.5f, _leftLeg);
                    }
                    catch (Exception)
                    {
                        _rotAnimationStage = RotateAnimationStage.Timeout1;
                        _endAnimation = true;
                        return AnimationState.InProgress;
                    }
               
                    _legRotationIterator++;
                    if (_legRotationIterator == 18)
                    {
                        _rotAnimationStage = RotateAnimationStage.Timeout1;
                        _legRotationIterator = 0;
                    }

                    return AnimationState.InProgress;

                case RotateAnimationStage.Timeout1:
                    _timeoutTimer++;
                    if (_timeoutTimer == 10)
                    {
                        _timeoutTimer = 0;
                        _rotAnimationStage = RotateAnimationStage.RotateBody;
                    }

                    return AnimationState.InProgress;

                case RotateAnimationStage.RotateBody:
                    RotateBodyLeftLeg(0.7f, _leftLeg);

                    if (IsBodyAligned(_leftLeg))
                    {
                        _rotAnimationStage = RotateAnimationStage.Timeout2;
                    }

                    // IsBodyAligned runs a second time here. If the first call returned true by
                    // overshoot, it reset the marker to 9999. This call then reseeds the marker
                    // and returns false unless within 2.7 degrees, so the stage stays Timeout2 and
                    // the Timeout2 case ends the turn.
                    if (_endAnimation && IsBodyAligned(_leftLeg))
                    {
                        Initialize();
                        return AnimationState.IsFinished;
                    }

                    return AnimationState.InProgress;

                case RotateAnimationStage.Timeout2:
                    // With the end flag set, the switch is left and IsFinished is returned without
                    // Initialize, so the stored stage and end flag stay as they are.
                    if (_endAnimation)
                    {
                        break;
                    }
                    _timeoutTimer++;
                    if (_timeoutTimer == 10)
                    {
                        _timeoutTimer = 0;
                        _rotAnimationStage = RotateAnimationStage.RotateLeg;
                    }

                    return AnimationState.InProgress;
                case RotateAnimationStage.Default:
                    break;
            }

            if (_endAnimation)
                return AnimationState.IsFinished;
            else 
                return AnimationState.NoAnimation;
        }



            
        /// <summary>
        /// One frame of the cycle with the left leg as pivot, using +1 degree twists and +0.7
        /// degree body pivots.
        /// </summary>
        private static AnimationState RotateOnLeftLeg()
        {
            switch (_rotAnimationStage)
            {
                case RotateAnimationStage.RotateLeg:
                    try
                    {
                        // RotateLeg throws GoalReached once the foot faces the target. That
                        // exception is the only way _endAnimation becomes true here, so the next
                        // body pivot is the last one.
                        RotateLeg(1f, _leftLeg);
                    }
                    catch (Exception)
                    {
                        // Any exception from RotateLeg, not only GoalReached, lands here and ends
                        // the leg phase.
                        _rotAnimationStage = RotateAnimationStage.Timeout1;
                        _endAnimation = true;
                        return AnimationState.InProgress;
                    }

                    _legRotationIterator++;
                    // 18 one-degree twists make one 18-degree swing before the first pause.
                    if (_legRotationIterator == 18)
                    {
                        _rotAnimationStage = RotateAnimationStage.Timeout1;
                        _legRotationIterator = 0;
                    }

                    return AnimationState.InProgress;

                // Holds still for 10 calls, then starts pivoting the body.
                case RotateAnimationStage.Timeout1:
                    _timeoutTimer++;
                    if (_timeoutTimer == 10)
                    {
                        _timeoutTimer = 0;
                        _rotAnimationStage = RotateAnimationStage.RotateBody;
                    }

                    return AnimationState.InProgress;

                case RotateAnimationStage.RotateBody:
                    // The pivot is applied before the check, so the body moves 0.7 degrees even on
                    // the call that reports alignment.
                    RotateBodyLeftLeg(0.7f, _leftLeg);

                    if (IsBodyAligned(_leftLeg))
                    {
                        _rotAnimationStage = RotateAnimationStage.Timeout2;
                        
                        // Without the end flag the cycle goes on to another leg swing. With it,
                        // the rotation ends here and its state is cleared.
                        if (_endAnimation)
                        {
                            Initialize();
                            return AnimationState.IsFinished;
                        }

                    }

                    return AnimationState.InProgress;

                // After 10 calls the leg twists again, starting a new 18-degree swing.
                case RotateAnimationStage.Timeout2:
                    _timeoutTimer++;
                    if (_timeoutTimer == 10)
                    {
                        _timeoutTimer = 0;
                        _rotAnimationStage = RotateAnimationStage.RotateLeg;
                    }

                    return AnimationState.InProgress;
                // Animate turns Default into RotateLeg before dispatching, so this case is not
                // taken through Animate.
                case RotateAnimationStage.Default:
                     break;
            }

            // Reached only from the Default case. An end flag still set there counts as a finished
            // rotation.
            if (_endAnimation)
            {
                Initialize();
                return AnimationState.IsFinished;
            }
            else 
                return AnimationState.NoAnimation;
        }

        /// <summary>
        /// Mirror of RotateOnLeftLeg on the right leg. The twist and pivot angles are negated, so
        /// the turn goes the other way about each leg's own axis.
        /// </summary>
        private static AnimationState RotateOnRightLeg()
        {
            switch (_rotAnimationStage)
            {
                case RotateAnimationStage.RotateLeg:
                    try
                    {
                        RotateLeg(-1f, _rightLeg);
                    }
                    catch (Exception)
                    {
                        _rotAnimationStage = RotateAnimationStage.Timeout1;
                        _endAnimation = true;
                        return AnimationState.InProgress;
                    }

                    _legRotationIterator++;
                    if (_legRotationIterator == 18)
                    {
                        _rotAnimationStage = RotateAnimationStage.Timeout1;
                        _legRotationIterator = 0;
                    }

                    return AnimationState.InProgress;

                case RotateAnimationStage.Timeout1:
                    _timeoutTimer++;
                    if (_timeoutTimer == 10)
                    {
                        _timeoutTimer = 0;
                        _rotAnimationStage = RotateAnimationStage.RotateBody;
                    }

                    return AnimationState.InProgress;



                case RotateAnimationStage.RotateBody:
                    RotateBodyRightLeg(-0.7f, _rightLeg);

                    if (IsBodyAligned(_rightLeg))
                    {
                        _rotAnimationStage = RotateAnimationStage.Timeout2;
                        if (_endAnimation)
                        {
                            Initialize();
                            return AnimationState.IsFinished;
                        }
                    }

                    return AnimationState.InProgress;

                case RotateAnimationStage.Timeout2:
                    _timeoutTimer++;
                    if (_timeoutTimer == 10)
                    {
                        _timeoutTimer = 0;
                        _rotAnimationStage = RotateAnimationStage.RotateLeg;
                    }

                    return AnimationState.InProgress;

                case RotateAnimationStage.Default:
                    break;
            }

            if (_endAnimation)
            {
                Initialize();
                return AnimationState.IsFinished;
            }
            else
                return AnimationState.NoAnimation;
        }

        /// <summary>
        /// Full reset after a finished rotation. _endPosition goes back to 9999, so the next call
        /// captures its target.
        /// </summary>
        private static void Initialize()
        {
            _initialDirectionVector = Vector3.Zero;
            _endPosition = new Vector3(9999f, 9999f, 9999f);

            _rotAnimationStage = RotateAnimationStage.Default;
            // Unlike StopAnimation, the counters are cleared too, so the next rotation begins its
            // first swing from zero.
            _timeoutTimer = 0;
            _endAnimation = false;
            _legRotationIterator = 0;

            _tempLastAngle = 9999f;
        }



        /// <summary>
        /// Vector from the target to the torso's base joint, whose Y is then overwritten with that
        /// joint's height.
        /// </summary>
        private static Vector3 GetVectorToEndPosition(Vector3 endPosition)
        {
            Vector3 vectorToEndPosition = _torso.LinkList[0].FirstJoint.WorldPosition - endPosition;
            vectorToEndPosition.Y = _torso.LinkList[0].FirstJoint.WorldPosition.Y; //Dirty hack
            return vectorToEndPosition;
        }

        /// <summary>
        /// Unsigned angle in radians, 0..pi. It cannot tell left from right. The dot product is
        /// clamped to [-1, 1], since rounding can push it just outside, where Acos returns NaN.
        /// </summary>
        private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
        {
            firstVector.Normalize();
            secondVector.Normalize();

            // Example: perpendicular vectors give a dot of 0 and an angle of pi/2, which is 90
            // degrees. A dot of 1.0000001 from rounding is clamped to 1 and gives 0.
            return (float)Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(firstVector, secondVector))));
        }

        /// <summary>
        /// Pivots the pelvis and torso about the left leg while the leg itself stays put, using an
        /// axis along the leg's first link. The left pelvis part turns about its second joint. Its
        /// first joint's displacement is applied to the torso before the torso turns. The torso
        /// base's displacement is then applied to the right pelvis part in the same way. Each
        /// displacement must be measured before the next part moves, so the steps must run in this
        /// order.
        /// </summary>
        private static void RotateBodyLeftLeg(float angle, KinematicsChain rotatingLeg)
        {
            Vector3 rotationAxis = rotatingLeg.LinkList[0].FirstJoint.WorldPosition - rotatingLeg.LinkList[0].SecondJoint.WorldPosition;
            rotationAxis.Normalize();

            #region Translation of pelvis part
            Vector3 oldPosition = _leftPelvisPart.LinkList[0].FirstJoint.WorldPosition;
            _leftPelvisPart.LinkList[0].RotateAroundSecondJoint(MathHelper.ToRadians(angle), rotationAxis);
            Vector3 newPosition = _leftPelvisPart.LinkList[0].FirstJoint.WorldPosition;
            Vector3 translationVector = newPosition - oldPosition;
            #endregion

            #region Translation of torso
            oldPosition = _torso.LinkList[0].FirstJoint.WorldPosition;
            _torso.LinkList[0].TranslateWithChildren(translationVector);
            _torso.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(angle), rotationAxis);
            newPosition = _torso.LinkList[0].FirstJoint.WorldPosition;
            translationVector = newPosition - oldPosition;
            #endregion            
           
            #region Translation of right pelvis part
            _rightPelvisPart.LinkList[0].TranslateWithChildren(translationVector);
            _rightPelvisPart.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(angle), rotationAxis);
            #endregion
        }

        /// <summary>
        /// Mirror of RotateBodyLeftLeg. The right pelvis part turns first and the left pelvis part
        /// last, about an axis along the right leg's first link.
        /// </summary>
        private static void RotateBodyRightLeg(float angle, KinematicsChain rotatingLeg)
        {
            Vector3 rotationAxis = rotatingLeg.LinkList[0].FirstJoint.WorldPosition - rotatingLeg.LinkList[0].SecondJoint.WorldPosition;
            rotationAxis.Normalize();

            #region Translation of pelvis part
            Vector3 oldPosition = _rightPelvisPart.LinkList[0].FirstJoint.WorldPosition;
            _rightPelvisPart.LinkList[0].RotateAroundSecondJoint(MathHelper.ToRadians(angle), rotationAxis);
            Vector3 newPosition = _rightPelvisPart.LinkList[0].FirstJoint.WorldPosition;
            Vector3 translationVector = newPosition - oldPosition;
            #endregion

            #region Translation of torso
            oldPosition = _torso.LinkList[0].FirstJoint.WorldPosition;
            _torso.LinkList[0].TranslateWithChildren(translationVector);
            _torso.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(angle), rotationAxis);
            newPosition = _torso.LinkList[0].FirstJoint.WorldPosition;
            translationVector = newPosition - oldPosition;
            #endregion   

            #region Translation of left pelvis part
            _leftPelvisPart.LinkList[0].TranslateWithChildren(translationVector);
            _leftPelvisPart.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(angle), rotationAxis);
            #endregion
        }

        /// <summary>
        /// Alignment is tested before the twist. So the call after the twist that lands within 1.7
        /// degrees throws GoalReached and does not rotate. The axis runs along the leg's first
        /// link, so the leg and its children spin about that link.
        /// </summary>
        private static void RotateLeg(float angle, KinematicsChain rotatingLeg)
        {
            if (IsLegAlignedWithGoal(rotatingLeg))
                throw new GoalReached(); 

            Vector3 rotationAxis = rotatingLeg.LinkList[0].FirstJoint.WorldPosition - rotatingLeg.LinkList[0].SecondJoint.WorldPosition;
            rotationAxis.Normalize();

            rotatingLeg.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(angle), rotationAxis);       
        }



        /// <summary>
        /// True when the facing direction is within 2.7 degrees of the foot direction, or when the
        /// angle has started to grow again, meaning the pivot overshot. An overshoot also resets
        /// the last-angle marker to 9999.
        /// </summary>
        private static bool IsBodyAligned(KinematicsChain leg)
        {
            Vector3 directionVector = CalculateDirectionVector();

            // Foot direction is the leg's third link, from its first joint to its second.
            Vector3 footVector = leg.LinkList[2].SecondJoint.WorldPosition - leg.LinkList[2].FirstJoint.WorldPosition;
            float rotationAngle = MathHelper.ToDegrees(GetRotationAngle(directionVector, footVector));
            if (_tempLastAngle == 9999f)
                _tempLastAngle = rotationAngle;

            // Example: a marker of 10.0 and an angle of 8.5 store 8.5 and return false. If the
            // next angle is 9.0, then 8.5 - 9.0 < 0, so it returns true and resets the marker.
            if (rotationAngle <= 2.7f)
                return true;
            else if (_tempLastAngle - rotationAngle < 0)
            {
                _tempLastAngle = 9999f;
                return true;
            }
            else
            {
                _tempLastAngle = rotationAngle;
                return false;
            }
        }

        /// <summary>
        /// Facing direction is the normalised cross product of the hip span and the torso's up
        /// vector, so it is perpendicular to both. Example: a span of (1,0,0) and an up vector of
        /// (0,1,0) give (0,0,1).
        /// </summary>
        private static Vector3 CalculateDirectionVector()
        {
            Vector3 rightToLeft = _leftPelvisPart.LinkList[0].SecondJoint.WorldPosition - _rightPelvisPart.LinkList[0].SecondJoint.WorldPosition;
            Vector3 bottomToTop = _torso.LinkList[0].SecondJoint.WorldPosition - _torso.LinkList[0].FirstJoint.WorldPosition;
            Vector3 directionVector = Vector3.Cross(rightToLeft, bottomToTop);
            directionVector.Normalize();
            return directionVector;
        }

        /// <summary>
        /// Compares the reversed foot vector with the vector from the target to the hip joint. The
        /// threshold is 1.7 degrees.
        /// </summary>
        private static bool IsLegAlignedWithGoal(KinematicsChain leg)
        {
            //Foot direction vector
            Vector3 reverseFootVector = - (leg.LinkList[2].SecondJoint.WorldPosition - leg.LinkList[2].FirstJoint.WorldPosition);

            // Both vectors start from the third link's second joint. This one runs from the target
            // to that joint, and its Y is overwritten with the joint's height.
            Vector3 vectorToEndPosition = leg.LinkList[2].SecondJoint.WorldPosition - _endPosition;
            vectorToEndPosition.Y = leg.LinkList[2].SecondJoint.WorldPosition.Y;
            float rotationAngle = MathHelper.ToDegrees(GetRotationAngle(reverseFootVector, vectorToEndPosition));

            if (rotationAngle < 1.7f)
                return true;
            else
                return false;
        }




        /// <summary>
        /// True when the facing direction is within 30 degrees of the negated
        /// GetVectorToEndPosition result, which points from the torso base toward the target in X
        /// and Z.
        /// </summary>
        private static bool IsInFrontOf(Vector3 endPosition)
        {
            Vector3 directionVector = GetDirectionVector(_torso, _leftPelvisPart, _rightPelvisPart);

            Vector3 vectorToEndPosition = -GetVectorToEndPosition(endPosition);

            directionVector.Normalize();
            vectorToEndPosition.Normalize();

            float rotationAngle = MathHelper.ToDegrees(GetRotationAngle(directionVector, vectorToEndPosition));

            if (rotationAngle < 30f)
                return true;
            else 
                return false;
        }

        /// <summary>
        /// Same cross product as CalculateDirectionVector, but it takes the chains as arguments
        /// instead of reading the stored fields.
        /// </summary>
        private static Vector3 GetDirectionVector(KinematicsChain torsoKinematicChain,
                                                                               KinematicsChain leftPelvisPartKinematicChain,
                                                                               KinematicsChain rightPelvisPartKinematicChain)
        {
            Vector3 directionVector = Vector3.Cross(leftPelvisPartKinematicChain.LinkList[0].SecondJoint.WorldPosition -
                                                    rightPelvisPartKinematicChain.LinkList[0].SecondJoint.WorldPosition,
                                                    torsoKinematicChain.LinkList[0].SecondJoint.WorldPosition -
                                                    torsoKinematicChain.LinkList[0].FirstJoint.WorldPosition);

         

            directionVector.Normalize();
        

            return directionVector;
        }
    }
}
