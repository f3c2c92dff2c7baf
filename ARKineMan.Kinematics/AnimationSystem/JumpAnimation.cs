/*
 * Plays a jump, one frame per call, as a state machine kept in static fields that persist between
 * calls. The stages run in order: Default, then Down (a crouch), Up (straightening), InAir,
 * DownFromAir, and back to Default. In Down and Up, both lower legs and both upper legs rotate,
 * and the upper body moves by twice the vertical shift of a leg joint. InAir and DownFromAir move
 * the whole figure along Y by matching steps. Callers keep calling with the same chains until
 * IsFinished is returned.
 */
using System;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using ARKineMan.Kinematics.InverseKinematicsDataTypes;
using Microsoft.Xna.Framework;

namespace ARKineMan.Kinematics.AnimationSystem
{
    //jump animation.
    internal static class JumpAnimation
    {
        private static KinematicsChain _torso;
        private static KinematicsChain _leftPelvisPart;
        private static KinematicsChain _rightPelvisPart;

        //legs
        private static KinematicsChain _leftLeg;
        private static KinematicsChain _rightLeg;
        private static KinematicsChain _head;

        /// <summary>
        /// Public and static, so this stage is shared across all callers and can be read or set
        /// from outside.
        /// </summary>
        public static JumpAnimationStage _jumpStage = JumpAnimationStage.Default;


        /// <summary>
        /// Tells the very first call, which only enters Down, apart from the Default state reached
        /// after a finished jump.
        /// </summary>
        private static bool _animationStarted = false;
        /// <summary>
        /// Counts InAir steps up; DownFromAir counts the same index back down to 0, so the descent
        /// replays the rise in reverse.
        /// </summary>
        private static int _inTheAirIndex = 0;

        public static AnimationState Animate(KinematicsChain torso, KinematicsChain leftPelvisPart, 
            KinematicsChain rightPelvisPart, KinematicsChain leftLeg, KinematicsChain rightLeg, KinematicsChain head, Vector3 endPosition)
        {
            _torso = torso;
        
            _leftPelvisPart = leftPelvisPart;
            _rightPelvisPart = rightPelvisPart;
            

            _rightLeg = rightLeg;
            _leftLeg = leftLeg;
            _head = head;


            // The first call moves nothing; it only switches to Down.
            if (_jumpStage == JumpAnimationStage.Default && !_animationStarted)
            {
                _jumpStage = JumpAnimationStage.Down;
                _animationStarted = true;
                return AnimationState.InProgress;
            }
            else if (_jumpStage == JumpAnimationStage.Down)
            {
                // Records the first joint of the right leg's second link before the lower legs
                // turn, so its vertical change can be measured.
                var prevPos = _rightLeg.LinkList[1].FirstJoint.WorldPosition;

                RotateLowerLegToNewPoint(_rightLeg, 2.0f);
                RotateLowerLegToNewPoint(_leftLeg, 2.0f);

                var nextPos = _rightLeg.LinkList[1].FirstJoint.WorldPosition;
                // Only the Y change is kept, then doubled; if that joint's Y rises by 0.5, the
                // upper body moves by 1.0 in Y.
                Vector3 translationVector = new Vector3(0, nextPos.Y - prevPos.Y, 0);

                TranslateUpperBody(translationVector * 2);

                RotateUpperLegToNewPoint(_rightLeg, 2.0f);
                RotateUpperLegToNewPoint(_leftLeg, 2.0f);

                // Down ends once the right leg's second link leans more than 70 degrees from Y;
                // both branches return InProgress, so only the stage differs.
                float angle = GetRotationAngle(_rightLeg.LinkList[1].SecondJoint.WorldPosition - _rightLeg.LinkList[1].FirstJoint.WorldPosition, Vector3.UnitY);

                if(MathHelper.ToDegrees(angle) > 70.0f)
                {
                    _jumpStage = JumpAnimationStage.Up;
                    return AnimationState.InProgress;                
                }
                return AnimationState.InProgress;
            }
            else if(_jumpStage == JumpAnimationStage.Up)
            {
                var prevPos = _rightLeg.LinkList[1].FirstJoint.WorldPosition;

                // Reverses the crouch at -5 degrees per call, so straightening is faster than
                // bending.
                RotateLowerLegToNewPoint(_rightLeg, -5.0f);
                RotateLowerLegToNewPoint(_leftLeg, -5.0f);

                var nextPos = _rightLeg.LinkList[1].FirstJoint.WorldPosition;
                Vector3 translationVector = new Vector3(0, nextPos.Y - prevPos.Y, 0);

                TranslateUpperBody(translationVector * 2);

                RotateUpperLegToNewPoint(_rightLeg, -5.0f);
                RotateUpperLegToNewPoint(_leftLeg, -5.0f);


                float angle = GetRotationAngle(_rightLeg.LinkList[1].SecondJoint.WorldPosition - _rightLeg.LinkList[1].FirstJoint.WorldPosition, Vector3.UnitY);

                // Up ends when that link is within 3.1 degrees of Y, which means nearly straight.
                if (MathHelper.ToDegrees(angle) < 3.1f)
                {
                    _jumpStage = JumpAnimationStage.InAir;
                    return AnimationState.InProgress;
                }
                return AnimationState.InProgress;
            }
            else if(_jumpStage == JumpAnimationStage.InAir)
            {
                Vector3 moveVector = Vector3.Zero;
                // Worked trace without the head check: indices 0 to 6 each move -2, and indices 7
                // to 10 each move -1. That is 11 moves totalling -18 before DownFromAir.
                if (_inTheAirIndex < 7)
                    moveVector = new Vector3(0, -2.0f, 0);
                else
                    moveVector = new Vector3(0, -1.0f, 0);

                TranslateUpperBody(moveVector);

                TranslateLowerBody(moveVector);
                
                // The move above is applied before this check, so the call at index 10 still moves
                // the body.
                if (_inTheAirIndex == 10)
                {
                    _jumpStage = JumpAnimationStage.DownFromAir;
                    return AnimationState.InProgress;
                }
                else if(_head.LinkList[0].SecondJoint.WorldPosition.Y <= endPosition.Y)
                {
                    _jumpStage = JumpAnimationStage.DownFromAir;
                    return AnimationState.InProgress;
                } 
                else 
                {
                    _inTheAirIndex++;
                    return AnimationState.InProgress;
                }
            }
            else if(_jumpStage == JumpAnimationStage.DownFromAir)
            {
                Vector3 moveVector = Vector3.Zero;
                // Uses the same index thresholds as InAir. Starting from index 10, the moves are
                // 1, 1, 1, 1, then seven 2s, which gives +18 and exactly undoes the rise.
                if (_inTheAirIndex < 7)
                    moveVector = new Vector3(0, 2.0f, 0);
                else
                    moveVector = new Vector3(0, 1.0f, 0);

                TranslateUpperBody(moveVector);
                TranslateLowerBody(moveVector);
                if(_inTheAirIndex == 0)
                {
                    _jumpStage = JumpAnimationStage.Default;
                    _animationStarted = false;
                    // Sets a static flag on HumanInverseKinematicsSystem when the jump completes.
                    HumanInverseKinematicsSystem._reached = true;
                    return AnimationState.IsFinished;
                }
                else
                {
                    _inTheAirIndex--;
                    return AnimationState.InProgress;
                }
                
            }
            // Reached only when _jumpStage is Default while _animationStarted is still true.
            return AnimationState.NoAnimation;
        }

        /// <summary>
        /// Bends a lower leg about an axis perpendicular to both the foot direction (link 2) and Y.
        /// The rotation pivots link 1 around its second joint.
        /// </summary>
        private static void RotateLowerLegToNewPoint(KinematicsChain leg, float angle)
        {
            Vector3 footDirection;
            footDirection = leg.LinkList[2].SecondJoint.WorldPosition - leg.LinkList[2].FirstJoint.WorldPosition;
            footDirection.Normalize();

            Vector3 rotationAxis = Vector3.Cross(footDirection, Vector3.UnitY); // axis of rotation
            
            leg.LinkList[1].RotateAroundSecondJoint(MathHelper.ToRadians(angle), rotationAxis);
        }

        private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
        {

            firstVector.Normalize();
            secondVector.Normalize();

            return (float)Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(firstVector, secondVector))));
        }


        /// <summary>
        /// Moves the torso with its children, but the pelvis parts and upper legs (link 0) without
        /// children. The lower legs therefore stay where the rotations put them.
        /// </summary>
        private static void TranslateUpperBody(Vector3 translationVector)
        {
            _torso.LinkList[0].TranslateWithChildren(translationVector);
            _leftPelvisPart.LinkList[0].Translate(translationVector);
            _rightPelvisPart.LinkList[0].Translate(translationVector);

            _leftLeg.LinkList[0].Translate(translationVector);
            _rightLeg.LinkList[0].Translate(translationVector);

            
        }

        /// <summary>
        /// Turns an upper leg about its first joint, using the left-to-right pelvis axis taken from
        /// current positions.
        /// </summary>
        private static void RotateUpperLegToNewPoint(KinematicsChain leg, float angle)
        {
            Vector3 rotationAxis;
            rotationAxis = _rightPelvisPart.LinkList[0].SecondJoint.WorldPosition - _leftPelvisPart.LinkList[0].SecondJoint.WorldPosition;
            rotationAxis.Normalize();

            leg.LinkList[0].RotateAroundFirstJoint(MathHelper.ToRadians(angle), rotationAxis);
        }

        /// <summary>
        /// Moves link 1 of each leg with its children; together with TranslateUpperBody, this
        /// shifts the whole figure by one vector.
        /// </summary>
        private static void TranslateLowerBody(Vector3 translationVector)
        {
          _leftLeg.LinkList[1].TranslateWithChildren(translationVector);
          _rightLeg.LinkList[1].TranslateWithChildren(translationVector);
            
        }

        /// <summary>
        /// The Animate branches move through these values in declaration order.
        /// </summary>
        public enum JumpAnimationStage
        {
            Default,
            Down,
            Up,
            InAir,
            DownFromAir
                
        }

    }
}
