/*
 * Walks the figure toward a target point in frames. Each Animate call moves the torso and both
 * pelvis parts by one fifteenth of the direction vector and swings both upper legs by 0.6 degrees.
 * Stages cycle RightLegForward, RightLegNeutral, LeftLegForward, LeftLegNeutral and back. A stage
 * switches once the checked upper leg is more than 25 degrees from straight down, or within 0.5
 * degrees of it. State is static, and the first call only records the target and starting
 * distance. The walk ends, with StopAnimation resetting state, when the target changes, the torso
 * base gets close enough, or the distance grows between calls.
 */
using System;
using Microsoft.Xna.Framework;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework.Graphics;

namespace ARKineMan.Kinematics.AnimationSystem
{
    static class WalkAnimation
    {
        enum WalkAnimationStage
        {
            Default,
            RightLegForward,
            RightLegNeutral,
            LeftLegForward,
            LeftLegNeutral,
            MoveBody
        }

        /// <summary>
        /// Separates the first call of a walk, which only records the target, from later ones.
        /// StopAnimation clears it.
        /// </summary>
        private static bool _animationStarted = false;
        private static WalkAnimationStage _walkAnimationStage = WalkAnimationStage.Default;
        /// <summary>
        /// Target recorded on the first call, with 9999 in each component meaning none.
        /// </summary>
        private static Vector3 _initialEndPosition = new Vector3(9999f, 9999f, 9999f);

        /// <summary>
        /// Chains and direction are replaced on every Animate call and read by the step helpers.
        /// </summary>
        private static KinematicsChain _torso;
        private static KinematicsChain _leftPelvisPart;
        private static KinematicsChain _rightPelvisPart;
        private static KinematicsChain _leftLeg;
        private static KinematicsChain _rightLeg;
        private static Vector3 _directionVector;

        /// <summary>
        /// Distance from the torso base to the target at the previous call, used to detect moving
        /// away. 9999 means none.
        /// </summary>
        private static float _oldLength = 9999f;




        /// <summary>
        /// One frame of walking. The first call records the target and starting distance and
        /// returns InProgress without moving. Later calls return IsFinished when the target
        /// changes, the torso base is close enough, or the distance has grown since the last call.
        /// Otherwise they advance the current stage by one step.
        /// </summary>
        public static AnimationState Animate(KinematicsChain torso, KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart, KinematicsChain leftLeg, KinematicsChain rightLeg, Vector3 directionVector, Vector3 endPosition)
        {
            _torso = torso;
            _rightLeg = rightLeg;
            _leftLeg = leftLeg;
            _leftPelvisPart = leftPelvisPart;
            _rightPelvisPart = rightPelvisPart;
            _directionVector = directionVector;

            if (_walkAnimationStage == WalkAnimationStage.Default && !_animationStarted)
            {
                _animationStarted = true;   
                _walkAnimationStage = WalkAnimationStage.RightLegForward;
                _initialEndPosition = endPosition;
                _oldLength = GetLengthToEndPosition();
                return AnimationState.InProgress;
            }
            // Vector3 equality is exact, so any change to the target ends the walk.
            if (_initialEndPosition != endPosition)
            {
                StopAnimation();
                return AnimationState.IsFinished;
            }

            if (EndPositionReached(endPosition))
            {
                StopAnimation();
                return AnimationState.IsFinished;
            }

            // Example: a distance of 120 at the last call and 121 now means the last step moved
            // away from the target, so the walk stops instead of stepping again.
            float newLength = GetLengthToEndPosition();
            if (newLength > _oldLength)
            {
                StopAnimation();
                return AnimationState.IsFinished;
            }

            _oldLength = newLength;

            // Each step moves the body by a fifteenth of the direction vector. With a unit vector
            // that is about 0.067 units per call.
            if (_walkAnimationStage == WalkAnimationStage.RightLegForward)
            {
                // The limit is checked before moving. Starting straight down, 42 calls of 0.6
                // degrees reach 25.2 degrees, and the 43rd call switches stage without stepping.
                if (!IsUpperLimitReached(_rightLeg))
                {
                    MakeStepForwardWithRightLeg(_directionVector / 15f);
                }
                else
                {
                    _walkAnimationStage = WalkAnimationStage.RightLegNeutral;                    
                }
                return AnimationState.InProgress;
            }
            else if (_walkAnimationStage == WalkAnimationStage.RightLegNeutral)
            {
                // Returning uses the opposite angle until the right leg is within 0.5 degrees of
                // straight down.
                if (!IsNeutralPositionReached(_rightLeg))
                    ReturnRightLegToNeutralPosition( _directionVector / 15f);
                 else
                    _walkAnimationStage = WalkAnimationStage.LeftLegForward;
                
                
                return AnimationState.InProgress;
            }
            else if (_walkAnimationStage == WalkAnimationStage.LeftLegForward)
            {
                // The left phase swings both legs with the opposite sign to the right phase, and
                // only the left leg's angle is checked.
                if (!IsUpperLimitReached(_leftLeg))
                        MakeStepForwardWithLeftLeg(_directionVector / 15f);
                else
                    _walkAnimationStage = WalkAnimationStage.LeftLegNeutral;
                 

                return AnimationState.InProgress;
            }
            else if (_walkAnimationStage == WalkAnimationStage.LeftLegNeutral)
            {
                if (!IsNeutralPositionReached(_leftLeg))
                        ReturnLeftLegToNeutralPosition(_directionVector / 15f);
                else
                    _walkAnimationStage = WalkAnimationStage.RightLegForward; 
 

                return AnimationState.InProgress;
            }

            return AnimationState.NoAnimation;
        }




        /// <summary>
        /// Resets to idle, so the next Animate call starts a new walk through its first-call
        /// branch.
        /// </summary>
        public static void StopAnimation()
        {
            _walkAnimationStage = WalkAnimationStage.Default;
            _animationStarted = false;
            _initialEndPosition = new Vector3(9999f, 9999f, 9999f);
            _oldLength = 9999f;
        }

        /// <summary>
        /// Compares in the horizontal plane by copying the torso base's height into the target. The
        /// radius shrinks as _scalingFactor grows.
        /// </summary>
        private static bool EndPositionReached(Vector3 endPosition)
        {
            Vector3 correctEndPos = endPosition;
            correctEndPos.Y = _torso.LinkList[0].FirstJoint.WorldPosition.Y;


            float dist = (_torso.LinkList[0].FirstJoint.WorldPosition - correctEndPos).Length();
            if (dist < 60 / HumanInverseKinematicsSystem._scalingFactor) 
                return true;
            else
              return false;
        }

        /// <summary>
        /// Rotates the leg's first link and its children about an axis along the pelvis part, from
        /// its first joint to its second. Positive and negative angles swing the leg in opposite
        /// directions.
        /// </summary>
        private static void MoveUpperLeg(KinematicsChain leg, KinematicsChain pelvisPart, float angle)
        {
            Vector3 rotationAxis = pelvisPart.LinkList[0].SecondJoint.WorldPosition - pelvisPart.LinkList[0].FirstJoint.WorldPosition;
            rotationAxis.Normalize();
            leg.LinkList[0].RotateLinkAndItsChildren(MathHelper.ToRadians(angle), rotationAxis);
        }

        /// <summary>
        /// The angle to straight down is unsigned, so a swing of more than 25 degrees either way
        /// counts.
        /// </summary>
        private static bool IsUpperLimitReached(KinematicsChain leg)
        {
            Vector3 legVector = leg.LinkList[0].FirstJoint.WorldPosition - leg.LinkList[0].SecondJoint.WorldPosition;
            
            float rotationAngle = MathHelper.ToDegrees(GetRotationAngle(legVector, Vector3.Down));
            
            if (rotationAngle > 25f)
                return true;
            else              
                return false;
        }

        /// <summary>
        /// Uses the same link vector as IsUpperLimitReached, with a 0.5-degree window.
        /// </summary>
        private static bool IsNeutralPositionReached(KinematicsChain leg)
        {
            Vector3 legVector = leg.LinkList[0].FirstJoint.WorldPosition - leg.LinkList[0].SecondJoint.WorldPosition;
            
            float rotationAngle = MathHelper.ToDegrees( GetRotationAngle(legVector, Vector3.Down));
            
            if (rotationAngle < 0.5f)
                return true;
            else
                return false;
        }

        private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
        {
            firstVector.Normalize();
            secondVector.Normalize();

            return (float)Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(firstVector, secondVector))));
        }

        /// <summary>
        /// Uses the link vector reversed from IsUpperLimitReached and IsNeutralPositionReached,
        /// with a 0.6-degree window.
        /// </summary>
        private static bool IsLowerLimitReached(KinematicsChain leg)
        {
            Vector3 legVector = leg.LinkList[0].SecondJoint.WorldPosition - leg.LinkList[0].FirstJoint.WorldPosition;
            
            float rotationAngle = MathHelper.ToDegrees(GetRotationAngle(legVector, Vector3.Down));
            
            if (rotationAngle < 0.6f)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The body moves before the legs turn. Each call's +0.6 degrees is undone by one call of
        /// ReturnRightLegToNeutralPosition.
        /// </summary>
        private static void MakeStepForwardWithRightLeg(Vector3 translationVector)
        {
            //Both Legs, Pelvis Part and Torso Part need to be translated
            _torso.LinkList[0].TranslateWithChildren(translationVector);
            _leftPelvisPart.LinkList[0].TranslateWithChildren(translationVector);
            _rightPelvisPart.LinkList[0].TranslateWithChildren(translationVector);

            //Left leg needs to be flipped backwards
            MoveUpperLeg(_leftLeg, _leftPelvisPart, 0.6f);
            //Right leg needs to be flipped forwards
            MoveUpperLeg(_rightLeg, _rightPelvisPart, 0.6f);
        }

        private static void ReturnRightLegToNeutralPosition(Vector3 translationVector)
        {
            //Both Legs, Pelvis Part and Torso Part need to be translated
            _torso.LinkList[0].TranslateWithChildren(translationVector);
            _leftPelvisPart.LinkList[0].TranslateWithChildren(translationVector);
            _rightPelvisPart.LinkList[0].TranslateWithChildren(translationVector);

            //Left Leg needs to be moved to neutral position
            MoveUpperLeg(_leftLeg, _leftPelvisPart, -0.6f);
            //Right Leg needs to be moved to neutral position
            MoveUpperLeg(_rightLeg, _rightPelvisPart, -0.6f);
        }

        /// <summary>
        /// Same body move, with both legs turned by -0.6 degrees, the opposite of the right-leg
        /// phase. ReturnLeftLegToNeutralPosition undoes it.
        /// </summary>
        private static void MakeStepForwardWithLeftLeg(Vector3 translationVector)
        {
            //Both Legs, Pelvis Part and Torso Part need to be translated
            _torso.LinkList[0].TranslateWithChildren(translationVector);
            _leftPelvisPart.LinkList[0].TranslateWithChildren(translationVector);
            _rightPelvisPart.LinkList[0].TranslateWithChildren(translationVector);

            //Left leg needs to be flipped forwards
            MoveUpperLeg(_leftLeg, _leftPelvisPart, -0.6f);
            //Right leg needs to be flipped backwards
            MoveUpperLeg(_rightLeg, _rightPelvisPart, -0.6f);
        }

        private static void ReturnLeftLegToNeutralPosition(Vector3 translationVector)
        {
            //Both Legs, Pelvis Part and Torso Part need to be translated
            _torso.LinkList[0].TranslateWithChildren(translationVector);
            _leftPelvisPart.LinkList[0].TranslateWithChildren(translationVector);
            _rightPelvisPart.LinkList[0].TranslateWithChildren(translationVector);

            //Left Leg needs to be moved to neutral position
            MoveUpperLeg(_leftLeg, _leftPelvisPart, 0.6f);
            //Right Leg needs to be moved to neutral position
            MoveUpperLeg(_rightLeg, _rightPelvisPart, 0.6f);
        }

        /// <summary>
        /// Full 3D distance from the torso base to the target captured on the first call, unlike
        /// EndPositionReached, which ignores height.
        /// </summary>
        private static float GetLengthToEndPosition()
        {
            return (_torso.LinkList[0].FirstJoint.WorldPosition - _initialEndPosition).Length();
        }
    }
}
