/*
 * Builds a stick-figure human out of ten kinematic chains, moves it one step per call toward a
 * target point, and draws it as wireframe lines. MakeHumanSkelet must run first to create the
 * chains: the limbs come before the shoulder, pelvis and torso chains that hold their roots.
 * Initialize must supply the graphics device before Draw. Each Update either asks the decision
 * maker for a new action or continues the current one, runs one step of it, recomputes the facing
 * vector from the pelvis, and moves a finished action through Idle back to NoAnimation. The static
 * flags are shared by all instances and reset by the constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ARKineMan.Kinematics.InverseKinematicsDataTypes;
using ARKineMan.Kinematics.AnimationSystem;


namespace ARKineMan.Kinematics.InverseKinematicsSystem
{
#region HumanInverseKinematicsSystem
    /// <summary>
    /// Inverse kinematics system of human body
    /// </summary>
    public class HumanInverseKinematicsSystem
    {
        /// <summary>
        /// Ten chains that stay null until MakeHumanSkelet runs, so Update, Draw and
        /// GetVerticesPositionColor all need that call first. The shoulder chains take the arm
        /// roots as children, the pelvis-part chains take the leg roots, and the torso root takes
        /// the root links of both shoulder chains and the head chain.
        /// </summary>
        private KinematicsChain _leftArmKinematicChain;
        private KinematicsChain _rightArmKinematicChain;
        private KinematicsChain _torsoKinematicChain;
        private KinematicsChain _headKinematicChain;
        private KinematicsChain _leftLegKinematicChain;
        private KinematicsChain _rightLegKinematicChain;
        private KinematicsChain _leftShoulderKinematicChain;
        private KinematicsChain _rightShoulderKinematicChain;
        private KinematicsChain _leftPelvisPartKinematicChain;
        private KinematicsChain _rightPelvisPartKinematicChain;

        /// <summary>
        /// Receives eight of the chains when MakeHumanSkelet builds the skeleton; both shoulder
        /// chains are left out of its constructor call.
        /// </summary>
        private KineAnimaSys _animationSystem;
        /// <summary>
        /// Asked in Update for the next AnimationType, given the torso, both arms, both pelvis
        /// parts and the target. It is consulted only while no action is running and _reached is
        /// false.
        /// </summary>
        private DecisionMaker _decisionMaker = new DecisionMaker();

        /// <summary>
        /// The device and manager come from Initialize. The effect, vertex buffer and declaration
        /// below are replaced on every SetupDrawData call, which disposes the previous three first.
        /// </summary>
        private GraphicsDevice _graphicsDevice;
        private GraphicsDeviceManager _graphicsDeviceManager;
        private BasicEffect _basicEffect;
        private VertexBuffer _vertexBuffer;
        private VertexDeclaration _vertexDeclaration;
        /// <summary>
        /// Unit vector the body faces. CalculateDirectionVector recomputes it from the pelvis once
        /// at skeleton build and after each Update step. The rotate and walk animations receive it,
        /// and DrawDirectionVector draws it.
        /// </summary>
        private Vector3 _directionVector;

        /// <summary>
        /// These two fields form the action state machine. NoAnimation/NoAnimation means ready for
        /// a new decision. Any other type keeps running until its step reports IsFinished, then
        /// Idle runs until it also reports IsFinished, and only then does the pair return to
        /// NoAnimation.
        /// </summary>
        private AnimationState _animaState = AnimationState.NoAnimation;
        private AnimationType _animaType = AnimationType.NoAnimation;

        /// <summary>
        /// Colour for every drawn vertex; SetupDrawData writes it onto all vertices it uploads, so
        /// it also replaces the colours the draw methods assign beforehand.
        /// </summary>
        private Color _color = Color.YellowGreen;
        private bool _showDirectionVector = true;

        private bool _getDecision = true;

        /// <summary>
        /// Static, so one value is shared by every instance, and each constructor call resets all
        /// three. _scalingFactor divides every coordinate in the Make methods, so it has to hold
        /// its final value before MakeHumanSkelet; at 10, a source value of -220 becomes -22.
        /// </summary>
        static public float _scalingFactor = 10;
        /// <summary>
        /// Cleared by Update whenever the target changes. While it is true, Update makes no new
        /// decision and the jump cases skip their arm step.
        /// </summary>
        static public bool _reached = false;
        /// <summary>
        /// Set false when a decision picks an action, and true again when the decision is
        /// NoAnimation or when a finished Idle returns the state machine to rest.
        /// </summary>
        static public bool _inIdlePosition = true;

        /// <summary>
        /// Sentinel meaning no target yet. Update tests only its Y, so a target whose Y is exactly
        /// 9999 looks unset: the next target overwrites it without clearing _reached.
        /// </summary>
        private Vector3 _initialEndPosition = new Vector3(9999,9999,9999);
        private int _thinkingTime = 0;

        #region Methods

        /// <summary>
        /// Resets the static flags along with the instance fields, so constructing a second body
        /// also resets _reached, _inIdlePosition and _scalingFactor for any instance already in
        /// use.
        /// </summary>
        public HumanInverseKinematicsSystem() 
        {
            _scalingFactor = 10.0f;
            _getDecision = true;
            _reached = false;
            _inIdlePosition = true;
            _initialEndPosition = new Vector3(9999, 9999, 9999);
            _thinkingTime = 0;
        }

        #region public methods
        /// <summary>
        /// Draws the ten chains and then the facing vector for one frame; each link gets its own
        /// effect Begin/End pair. Initialize and MakeHumanSkelet must have run, and a chain with no
        /// links stops the whole draw with NoDataInKinematicChainException.
        /// </summary>
        public void Draw(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            try
            {
                DrawLeftArm(cameraViewMatrix, cameraProjectionMatrix);
                DrawRightArm(cameraViewMatrix, cameraProjectionMatrix);
                DrawLeftLeg(cameraViewMatrix, cameraProjectionMatrix);
                DrawRightLeg(cameraViewMatrix, cameraProjectionMatrix);
                DrawHead(cameraViewMatrix, cameraProjectionMatrix);
                DrawRightShoulder(cameraViewMatrix, cameraProjectionMatrix);
                DrawLeftShoulder(cameraViewMatrix, cameraProjectionMatrix);
                DrawRightPelvisPart(cameraViewMatrix, cameraProjectionMatrix);
                DrawLeftPelvisPart(cameraViewMatrix, cameraProjectionMatrix);
                DrawTorso(cameraViewMatrix, cameraProjectionMatrix);
                DrawDirectionVector(cameraViewMatrix, cameraProjectionMatrix);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Advances the body one step toward endPosition. It tracks target changes, picks or
        /// continues an action, runs one step of it, and refreshes the facing vector. It then moves
        /// a finished action to Idle and a finished Idle to NoAnimation. It is meant to be called
        /// once per frame with the current target.
        /// </summary>
        public void Update(Vector3 endPosition)
        {
            //if first target of limb
            if (_initialEndPosition.Y == 9999)
            {
                // First call: the target is stored here, so the change test below sees equal
                // values and leaves _reached alone.
                _initialEndPosition = endPosition;
            }
            // A new target restarts the search. For example, moving the target from (5, 3, 0) to
            // (6, 3, 0) clears _reached, so the next call made while no action runs asks the
            // decision maker again.
            if (_initialEndPosition != endPosition)
            {
                _reached = false;
                _initialEndPosition = endPosition;
            }

            AnimationType animationType = AnimationType.NoAnimation;
            // New actions are chosen only between actions. While one runs, or once the target is
            // marked reached, the stored type is replayed instead, and the current endPosition is
            // still passed to its step.
            if (_animaState == AnimationState.NoAnimation && !HumanInverseKinematicsSystem._reached)
            {
                animationType = _decisionMaker.ChooseAction(_torsoKinematicChain, _leftArmKinematicChain, _rightArmKinematicChain, _leftPelvisPartKinematicChain, _rightPelvisPartKinematicChain, endPosition);
                this._animaType = animationType;
                // A NoAnimation decision leaves _animaState at NoAnimation, so the decision is
                // simply repeated on the next call.
                if (animationType != AnimationType.NoAnimation) _inIdlePosition = false;
            }
            else 
            {
                // Replaying the stored type is what carries a multi-step action across calls until
                // its step reports IsFinished.
                animationType = this._animaType;
            }

            // Each case runs one step and stores its type again so the else branch above replays
            // it next call. Only cases that assign _animaState can end their action.
            switch (animationType)
            {
                case AnimationType.BowRightHand:
                    {
                        _animaState = BowAnimation.Animate(this._torsoKinematicChain, this._leftPelvisPartKinematicChain, this._rightPelvisPartKinematicChain);
                        this._animaType = AnimationType.BowRightHand;
                        // This overwrites the bow animation's returned state, so the right-arm CCD
                        // step alone decides when this action finishes; the bow still runs on
                        // every call.
                        _animaState = CCDAlgorithm.MakeStep(_rightArmKinematicChain, endPosition);
                        break;
                    };
                // Mirror of BowRightHand: the bow runs each call and the left-arm CCD step's state
                // decides when the action ends.
                case AnimationType.BowLeftHand:
                    {
                        _animaState = BowAnimation.Animate(this._torsoKinematicChain, this._leftPelvisPartKinematicChain, this._rightPelvisPartKinematicChain);
                        _animaType = AnimationType.BowLeftHand;
                        _animaState = CCDAlgorithm.MakeStep(_leftArmKinematicChain, endPosition);
                        break;
                    };
                // Rise does nothing and leaves _animaState unchanged. If it was chosen from
                // NoAnimation, the state stays NoAnimation and a new decision is made on the next
                // call.
                case AnimationType.Rise:
                    {
                        break;
                    };
                // Nothing to animate, so the body is flagged as idle and the state stays as it
                // was.
                case AnimationType.NoAnimation:
                    {
                        _inIdlePosition = true;
                        break;
                    };
                case AnimationType.JumpLeftHand:
                    {
                        // The jump animation alone sets the state here. The left arm takes a CCD
                        // step only while the jump stage is InAir and the target is not yet
                        // reached, and that step's result is discarded.
                        _animaState = JumpAnimation.Animate(this._torsoKinematicChain, this._leftPelvisPartKinematicChain, this._rightPelvisPartKinematicChain, this._leftLegKinematicChain, this._rightLegKinematicChain, this._headKinematicChain, endPosition);
                        this._animaType = AnimationType.JumpLeftHand;
                        if (!_reached && JumpAnimation._jumpStage == JumpAnimation.JumpAnimationStage.InAir)
                            CCDAlgorithm.MakeStep(_leftArmKinematicChain, endPosition);
                        break;
                    };
                case AnimationType.JumpRightHand:
                    {
                        // Mirror of JumpLeftHand, reaching with the right arm while in the air.
                        _animaState = JumpAnimation.Animate(this._torsoKinematicChain, this._leftPelvisPartKinematicChain, this._rightPelvisPartKinematicChain, this._leftLegKinematicChain, this._rightLegKinematicChain, this._headKinematicChain, endPosition);
                        this._animaType = AnimationType.JumpRightHand;
                        if (!_reached && JumpAnimation._jumpStage == JumpAnimation.JumpAnimationStage.InAir)
                            CCDAlgorithm.MakeStep(_rightArmKinematicChain, endPosition);
                        break;
                    };
                case AnimationType.RotateOnRightLeg:
                    {
                        // Receives the facing vector from the previous CalculateDirectionVector
                        // run, because it is refreshed only after this switch. The side string is
                        // the only difference from RotateOnLeftLeg.
                        _animaState = SimpleRotateAnimation.Animate(
                            endPosition,
                            this._torsoKinematicChain,
                            this._leftLegKinematicChain,
                            this._rightLegKinematicChain,
                            this._leftPelvisPartKinematicChain,
                            this._rightPelvisPartKinematicChain,
                            this._directionVector, "right");
                        this._animaType = AnimationType.RotateOnRightLeg;
                        break;
                    };
                case AnimationType.RotateOnLeftLeg:
                    {
                        // Same call as RotateOnRightLeg with the side string "left".
                        _animaState = SimpleRotateAnimation.Animate(
                            endPosition,
                            this._torsoKinematicChain,
                            this._leftLegKinematicChain,
                            this._rightLegKinematicChain,
                            this._leftPelvisPartKinematicChain,
                            this._rightPelvisPartKinematicChain,
                            this._directionVector, "left");
                        this._animaType = AnimationType.RotateOnLeftLeg;
                        break;
                    };
                case AnimationType.Walk:
                    {
                        // Walk also uses the previous step's facing vector, plus the target, and
                        // moves the torso, both pelvis parts and both legs.
                        _animaState = WalkAnimation.Animate(
                            _torsoKinematicChain,
                            _leftPelvisPartKinematicChain,
                            _rightPelvisPartKinematicChain,
                            _leftLegKinematicChain,
                            _rightLegKinematicChain,
                            _directionVector,
                            endPosition);
                        this._animaType = AnimationType.Walk;
                        break;
                    };
                case AnimationType.ReachWithLeftArm:
                    {
                        // A plain reach: one IK step per frame on the left arm only. The action
                        // ends when the step reports it is finished.
                        _animaState = CCDAlgorithm.MakeStep(_leftArmKinematicChain, endPosition);
                        _animaType = AnimationType.ReachWithLeftArm;
                        break;
                    }
                case AnimationType.ReachWithRightArm:
                    {
                        // Mirror of ReachWithLeftArm: one CCD step per call on the right arm,
                        // whose state ends the action.
                        _animaState = CCDAlgorithm.MakeStep(_rightArmKinematicChain, endPosition);
                        _animaType = AnimationType.ReachWithRightArm;
                        break;
                    };
                case AnimationType.Idle:
                    {
                        // Idle gets every chain except the head. Every other action that finishes
                        // hands over to it below.
                        _animaState = IdleAnimation.Animate(this._torsoKinematicChain, this._leftLegKinematicChain, this._rightLegKinematicChain, this._leftPelvisPartKinematicChain, this._rightPelvisPartKinematicChain, this._leftShoulderKinematicChain, this._rightShoulderKinematicChain, this._leftArmKinematicChain, this._rightArmKinematicChain);
                        this._animaType = AnimationType.Idle;
                        break;
                    };
            }


            // Recomputed after the animation step, so a pelvis moved by rotating or walking is
            // reflected in the vector before the next Draw and Update.
            CalculateDirectionVector();

            // A finished action other than Idle switches to Idle in progress, so the body returns
            // to rest before any new decision. Setting InProgress also keeps the next test from
            // firing in this same call.
            if (_animaState == AnimationState.IsFinished && _animaType != AnimationType.Idle)
            {
                _animaType = AnimationType.Idle;
                _animaState = AnimationState.InProgress;
                
            }

            // Idle finished: back to NoAnimation/NoAnimation, the one state in which Update asks
            // the decision maker again.
            if (_animaState == AnimationState.IsFinished && _animaType == AnimationType.Idle)
            {
                _animaType = AnimationType.NoAnimation;
                _animaState = AnimationState.NoAnimation;
                _inIdlePosition = true;
            }
        }

        /// <summary>
        /// Makes ik step in order to grab specific point.
        /// </summary>
        /// <param name="point">Point.</param>
        public void GrabThePoint(Vector3 point)
        {
            // One CCD step on the right arm toward point. The returned state is dropped, and
            // _animaState and _animaType are not touched, so this runs outside the action state
            // machine.
            CCDAlgorithm.MakeStep(_rightArmKinematicChain, point);
        }

        /// <summary>
        /// Packs the same six points per link that the draw methods use into one array: eighteen
        /// blocks of six vertices. The torso, head, shoulder and pelvis chains contribute their
        /// first link only. The arms and legs contribute every link at fixed offsets sized for
        /// three links each.
        /// </summary>
        public VertexPositionColor[] GetVerticesPositionColor()
        {
            // 108 is 18 blocks of 6: torso 0-5, left arm 6-23, right arm 24-41, left leg 42-59,
            // right leg 60-77, head 78-83, left shoulder 84-89, right shoulder 90-95, right pelvis
            // part 96-101, left pelvis part 102-107.
            VertexPositionColor[] data = new VertexPositionColor[108];

            //draw torso
            data[0].Position = _torsoKinematicChain.LinkList[0].FirstJoint.WorldPosition;
            data[1].Position = _torsoKinematicChain.LinkList[0].SecondaryDrawPoints[0];
            data[2].Position = _torsoKinematicChain.LinkList[0].SecondaryDrawPoints[1];
            data[3].Position = _torsoKinematicChain.LinkList[0].SecondaryDrawPoints[2];
            data[4].Position = _torsoKinematicChain.LinkList[0].SecondaryDrawPoints[3];
            data[5].Position = _torsoKinematicChain.LinkList[0].SecondJoint.WorldPosition;

            //draw left arm
            for (int i = 0; i < _leftArmKinematicChain.LinkList.Count; i++)
            {
                // The offset 6 * (i + 1) starts after the torso block: link 0 fills 6-11, link 1
                // fills 12-17 and link 2 fills 18-23. A fourth link would write into the right
                // arm's block.
                data[6 * (i + 1)].Position = _leftArmKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[6 * (i + 1) + 1].Position = _leftArmKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[6 * (i + 1) + 2].Position = _leftArmKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[6 * (i + 1) + 3].Position = _leftArmKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[6 * (i + 1) + 4].Position = _leftArmKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[6 * (i + 1) + 5].Position = _leftArmKinematicChain.LinkList[i].SecondJoint.WorldPosition;
            }

            //draw right arm
            for (int i = 0; i < _rightArmKinematicChain.LinkList.Count; i++)
            {
                // Base 24 follows the left arm: link 0 fills 24-29, link 1 fills 30-35 and link 2
                // fills 36-41.
                data[24 + i * 6].Position = _rightArmKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[24 + i * 6 + 1].Position = _rightArmKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[24 + i * 6 + 2].Position = _rightArmKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[24 + i * 6 + 3].Position = _rightArmKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[24 + i * 6 + 4].Position = _rightArmKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[24 + i * 6 + 5].Position = _rightArmKinematicChain.LinkList[i].SecondJoint.WorldPosition;
            }

            //draw left leg
            for (int i = 0; i < _leftLegKinematicChain.LinkList.Count; i++)
            {
                // Base 42 follows the right arm: link 2 ends at 42 + 12 + 5 = 59.
                data[42 + i * 6].Position = _leftLegKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[42 + i * 6 + 1].Position = _leftLegKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[42 + i * 6 + 2].Position = _leftLegKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[42 + i * 6 + 3].Position = _leftLegKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[42 + i * 6 + 4].Position = _leftLegKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[42 + i * 6 + 5].Position = _leftLegKinematicChain.LinkList[i].SecondJoint.WorldPosition;
            }

            //draw right leg
            for (int i = 0; i < _rightLegKinematicChain.LinkList.Count; i++)
            {
                // Base 60 follows the left leg; the block ends at 77, just before the head.
                data[60 + i * 6].Position = _rightLegKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[60 + i * 6 + 1].Position = _rightLegKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[60 + i * 6 + 2].Position = _rightLegKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[60 + i * 6 + 3].Position = _rightLegKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[60 + i * 6 + 4].Position = _rightLegKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[60 + i * 6 + 5].Position = _rightLegKinematicChain.LinkList[i].SecondJoint.WorldPosition;
            }

            //draw head
            data[78].Position = _headKinematicChain.LinkList[0].FirstJoint.WorldPosition;
            // From here on each chain has a single block: its first link's first joint, the four
            // secondary points, then the second joint.
            data[79].Position = _headKinematicChain.LinkList[0].SecondaryDrawPoints[0];
            data[80].Position = _headKinematicChain.LinkList[0].SecondaryDrawPoints[1];
            data[81].Position = _headKinematicChain.LinkList[0].SecondaryDrawPoints[2];
            data[82].Position = _headKinematicChain.LinkList[0].SecondaryDrawPoints[3];
            data[83].Position = _headKinematicChain.LinkList[0].SecondJoint.WorldPosition;
            
            //draw left shoulder
            data[84].Position = _leftShoulderKinematicChain.LinkList[0].FirstJoint.WorldPosition;
            data[85].Position = _leftShoulderKinematicChain.LinkList[0].SecondaryDrawPoints[0];
            data[86].Position = _leftShoulderKinematicChain.LinkList[0].SecondaryDrawPoints[1];
            data[87].Position = _leftShoulderKinematicChain.LinkList[0].SecondaryDrawPoints[2];
            data[88].Position = _leftShoulderKinematicChain.LinkList[0].SecondaryDrawPoints[3];
            data[89].Position = _leftShoulderKinematicChain.LinkList[0].SecondJoint.WorldPosition;
            
            //draw right shoulder
            data[90].Position = _rightShoulderKinematicChain.LinkList[0].FirstJoint.WorldPosition;
            data[91].Position = _rightShoulderKinematicChain.LinkList[0].SecondaryDrawPoints[0];
            data[92].Position = _rightShoulderKinematicChain.LinkList[0].SecondaryDrawPoints[1];
            data[93].Position = _rightShoulderKinematicChain.LinkList[0].SecondaryDrawPoints[2];
            data[94].Position = _rightShoulderKinematicChain.LinkList[0].SecondaryDrawPoints[3];
            data[95].Position = _rightShoulderKinematicChain.LinkList[0].SecondJoint.WorldPosition;
            
            //draw right pelvis part
            data[96].Position = _rightPelvisPartKinematicChain.LinkList[0].FirstJoint.WorldPosition;
            data[97].Position = _rightPelvisPartKinematicChain.LinkList[0].SecondaryDrawPoints[0];
            data[98].Position = _rightPelvisPartKinematicChain.LinkList[0].SecondaryDrawPoints[1];
            data[99].Position = _rightPelvisPartKinematicChain.LinkList[0].SecondaryDrawPoints[2];
            data[100].Position = _rightPelvisPartKinematicChain.LinkList[0].SecondaryDrawPoints[3];
            data[101].Position = _rightPelvisPartKinematicChain.LinkList[0].SecondJoint.WorldPosition;
            
            //draw left pelvis part
            data[102].Position = _leftPelvisPartKinematicChain.LinkList[0].FirstJoint.WorldPosition;
            data[103].Position = _leftPelvisPartKinematicChain.LinkList[0].SecondaryDrawPoints[0];
            data[104].Position = _leftPelvisPartKinematicChain.LinkList[0].SecondaryDrawPoints[1];
            data[105].Position = _leftPelvisPartKinematicChain.LinkList[0].SecondaryDrawPoints[2];
            data[106].Position = _leftPelvisPartKinematicChain.LinkList[0].SecondaryDrawPoints[3];
            data[107].Position = _leftPelvisPartKinematicChain.LinkList[0].SecondJoint.WorldPosition;

            // Only Position is filled in; each Color keeps its default value with all channels
            // zero.
            return data;
        }

        /// <summary>
        /// Must run before Draw, because SetupDrawData reads the viewport from this device and
        /// creates its effect, buffer and declaration on the manager's device.
        /// </summary>
        public void Initialize(GraphicsDevice graphicsDevice, GraphicsDeviceManager graphicsDeviceManager)
        {
            this._graphicsDevice = graphicsDevice;
            this._graphicsDeviceManager = graphicsDeviceManager;
        }

        /// <summary>
        /// Builds all ten chains, wires the limbs under the shoulder and pelvis roots and those
        /// under the torso root, and then computes the initial facing vector. The order matters
        /// because each Make method reads chains created before it.
        /// </summary>
        public void MakeHumanSkelet()
        {
            //make human skelet with all kinematic chains
            MakeLeftArm();
            MakeRightArm();
            MakeLeftLeg();
            MakeRightLeg();
            MakeHead();
            // Shoulders and pelvis parts come after the limbs, because each one fetches the root
            // link of the arm or leg chain it holds.
            MakeRightShoulder();
            MakeLeftShoulder();
            MakeRightPelvisPart();
            MakeLeftPelvisPart();
            // Torso goes last: it reads the root links of both shoulder chains and the head chain,
            // which are still null before their Make methods run.
            MakeTorso();

            _animationSystem = new KineAnimaSys(
                this._leftArmKinematicChain,
                this._rightArmKinematicChain,
                this._torsoKinematicChain,
                this._headKinematicChain,
                this._leftLegKinematicChain,
                this._rightLegKinematicChain,
                this._leftPelvisPartKinematicChain,
                this._rightPelvisPartKinematicChain
                );

            // Gives the rotate and walk animations a facing vector on the very first Update, which
            // reads the field before recomputing it.
            CalculateDirectionVector();
        }

        public void SetColor(Color color)
        {
            // Takes effect on the next Draw, since SetupDrawData applies this colour to every
            // vertex it uploads.
            this._color = color;
        }
        #endregion
        #region private members

        #region drawing
        /// <summary>
        /// Draws each torso link as a wire shape of nine lines: from the first joint to the four
        /// secondary points and to the second joint, and from each secondary point to the second
        /// joint. The other chain draw methods below repeat this body for their own chain.
        /// </summary>
        private void DrawTorso(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            // An empty chain is treated as an error, not skipped, so Draw stops at the first chain
            // that has no links.
            if (this._torsoKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._torsoKinematicChain.LinkList.Count; i++)
            {
                // Vertex order is fixed: 0 is the first joint, 1-4 are the secondary points and 5
                // is the second joint. The index list below depends on this order.
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._torsoKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                // These two colours are overwritten by SetupDrawData, which colours every vertex
                // with _color.
                data[0].Color = this._color;
                data[1].Position = this._torsoKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._torsoKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._torsoKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._torsoKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._torsoKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                // Creates a fresh effect for this link, so the View, World and Projection set
                // below must come after this call to land on the new effect.
                SetupDrawData(data);

                // These replace the world, view and projection that SetupDrawData put on the new
                // effect, so its viewport-centred orthographic setup is not what gets drawn.
                this._basicEffect.View = cameraViewMatrix;
                // Multiplying by a rotation of pi about Z after the projection negates clip-space
                // x and y, turning the image half a turn. In model space the head sits at negative
                // Y (-25 units) and the feet at 0.
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                // Every Begin here is matched by End after the pass loop, and each pass.Begin by
                // pass.End, as the effect API requires.
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    // Eighteen indices read in pairs as nine lines: 0-1, 0-2, 0-3, 0-4, 0-5, then
                    // 1-5, 2-5, 3-5, 4-5.
                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    // Draws straight from the data array. The primitive count of 9 must equal the
                    // index count divided by two for a line list.
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                        PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }
        }

        /// <summary>
        /// Same drawing as DrawTorso, applied to each link of the left arm chain.
        /// </summary>
        private void DrawLeftArm(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            if (this._leftArmKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._leftArmKinematicChain.LinkList.Count; i++)
            {
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._leftArmKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[0].Color = this._color;
                data[1].Position = this._leftArmKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._leftArmKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._leftArmKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._leftArmKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._leftArmKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                SetupDrawData(data);

                this._basicEffect.View = cameraViewMatrix;
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                        PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }
        }

        /// <summary>
        /// Same drawing as DrawTorso, applied to each link of the right arm chain.
        /// </summary>
        private void DrawRightArm(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            if (this._rightArmKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._rightArmKinematicChain.LinkList.Count; i++)
            {
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._rightArmKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[0].Color = this._color;
                data[1].Position = this._rightArmKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._rightArmKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._rightArmKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._rightArmKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._rightArmKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                SetupDrawData(data);

                this._basicEffect.View = cameraViewMatrix;
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                        PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }
        }

        /// <summary>
        /// Same drawing as DrawTorso for the right shoulder chain.
        /// </summary>
        private void DrawRightShoulder(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            if (this._rightShoulderKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._rightShoulderKinematicChain.LinkList.Count; i++)
            {
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._rightShoulderKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[0].Color = this._color;
                data[1].Position = this._rightShoulderKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._rightShoulderKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._rightShoulderKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._rightShoulderKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._rightShoulderKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                SetupDrawData(data);

                this._basicEffect.View = cameraViewMatrix;
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                        PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }
        }

        /// <summary>
        /// Same drawing as DrawTorso for the left shoulder chain.
        /// </summary>
        private void DrawLeftShoulder(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            if (this._leftShoulderKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._leftShoulderKinematicChain.LinkList.Count; i++)
            {
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._leftShoulderKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[0].Color = this._color;
                data[1].Position = this._leftShoulderKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._leftShoulderKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._leftShoulderKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._leftShoulderKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._leftShoulderKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                SetupDrawData(data);

                this._basicEffect.View = cameraViewMatrix;
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                        PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }
        }

        /// <summary>
        /// Same drawing as DrawTorso for the right pelvis-part chain.
        /// </summary>
        private void DrawRightPelvisPart(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            if (this._rightPelvisPartKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._rightPelvisPartKinematicChain.LinkList.Count; i++)
            {
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._rightPelvisPartKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[0].Color = this._color;
                data[1].Position = this._rightPelvisPartKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._rightPelvisPartKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._rightPelvisPartKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._rightPelvisPartKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._rightPelvisPartKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                SetupDrawData(data);

                this._basicEffect.View = cameraViewMatrix;
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                        PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }
        }

        /// <summary>
        /// Same drawing as DrawTorso for the left pelvis-part chain.
        /// </summary>
        private void DrawLeftPelvisPart(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            if (this._leftPelvisPartKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._leftPelvisPartKinematicChain.LinkList.Count; i++)
            {
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._leftPelvisPartKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[0].Color = this._color;
                data[1].Position = this._leftPelvisPartKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._leftPelvisPartKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._leftPelvisPartKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._leftPelvisPartKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._leftPelvisPartKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                SetupDrawData(data);

                this._basicEffect.View = cameraViewMatrix;
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                        PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }
        }

        /// <summary>
        /// Same drawing as DrawTorso for each left leg link.
        /// </summary>
        private void DrawLeftLeg(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            if (this._leftLegKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._leftLegKinematicChain.LinkList.Count; i++)
            {
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._leftLegKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[0].Color = this._color;
                data[1].Position = this._leftLegKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._leftLegKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._leftLegKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._leftLegKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._leftLegKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                SetupDrawData(data);

                this._basicEffect.View = cameraViewMatrix;
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                        PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }

        }

        /// <summary>
        /// Same drawing as DrawTorso for each right leg link.
        /// </summary>
        private void DrawRightLeg(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            if (this._rightLegKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._rightLegKinematicChain.LinkList.Count; i++)
            {
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._rightLegKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[0].Color = this._color;
                data[1].Position = this._rightLegKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._rightLegKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._rightLegKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._rightLegKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._rightLegKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                SetupDrawData(data);

                this._basicEffect.View = cameraViewMatrix;
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                        PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }

        }

        /// <summary>
        /// Same drawing as DrawTorso for the head chain.
        /// </summary>
        private void DrawHead(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            if (this._headKinematicChain.LinkList.Count == 0) throw new NoDataInKinematicChainException();

            for (int i = 0; i < this._headKinematicChain.LinkList.Count; i++)
            {
                VertexPositionColor[] data = new VertexPositionColor[6];
                data[0].Position = this._headKinematicChain.LinkList[i].FirstJoint.WorldPosition;
                data[0].Color = this._color;
                data[1].Position = this._headKinematicChain.LinkList[i].SecondaryDrawPoints[0];
                data[1].Color = this._color;
                data[2].Position = this._headKinematicChain.LinkList[i].SecondaryDrawPoints[1];
                data[3].Position = this._headKinematicChain.LinkList[i].SecondaryDrawPoints[2];
                data[4].Position = this._headKinematicChain.LinkList[i].SecondaryDrawPoints[3];
                data[5].Position = this._headKinematicChain.LinkList[i].SecondJoint.WorldPosition;

                SetupDrawData(data);

                this._basicEffect.View = cameraViewMatrix;
                this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
                this._basicEffect.World = Matrix.Identity;

                this._basicEffect.VertexColorEnabled = true;
                this._basicEffect.Begin();

                foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    short[] indices =
                    {
                        0, 1,0, 2,0, 3,0, 4,0, 
                        5,
                        1, 5,2, 5,3, 5, 4,5
                    };
                    this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                            PrimitiveType.LineList, data, 0, data.Length, indices, 0, 9);

                    pass.End();
                }

                this._basicEffect.End();
            }

        }

        /// <summary>
        /// Draws one line from the first joint of the torso chain's first link along the facing
        /// vector. Draw calls it after DrawTorso, whose empty-chain check guards the LinkList[0]
        /// read here.
        /// </summary>
        private void DrawDirectionVector(Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
        {
            VertexPositionColor[] data = new VertexPositionColor[2];
            data[0].Position = this._torsoKinematicChain.LinkList[0].FirstJoint.WorldPosition;
            data[0].Color = this._color;
            // The vector is normalised, so the line is one unit long, which is 10 source units at
            // the default scaling factor of 10.
            data[1].Position = data[0].Position+this._directionVector;
            data[1].Color = this._color;

            SetupDrawData(data);

            this._basicEffect.View = cameraViewMatrix;
            this._basicEffect.Projection = cameraProjectionMatrix * Matrix.CreateRotationZ(MathHelper.Pi);
            this._basicEffect.World = Matrix.Identity;

            this._basicEffect.VertexColorEnabled = true;
            this._basicEffect.Begin();

            foreach (EffectPass pass in this._basicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();

                short[] indices =
                        {
                            0, 1
                        };
                // Two indices make a single line, so the primitive count is 1.
                this._graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                    PrimitiveType.LineList, data, 0, data.Length, indices, 0, 1);

                pass.End();
            }

            this._basicEffect.End();
        }

        /// <summary>
        /// Sets up the draw data.
        /// </summary>
        /// <param name="vAll">Vertices to upload.</param>
        private void SetupDrawData(VertexPositionColor[] vAll)
        {
            // Rebuilds the graphics objects for one draw. It disposes the previous effect, buffer
            // and declaration, colours every vertex, creates and configures a new effect, uploads
            // the vertices into a new buffer, and binds the declaration and buffer to the device.
            // The draw methods call it once per link and once for the direction line on each Draw.
            var manager = this._graphicsDeviceManager;
            // Centre of the viewport using integer halving, for example (400, 300, 0) for 800 by
            // 600; at 801 wide the X is still 400.
            var world = Matrix.CreateTranslation(this._graphicsDevice.Viewport.Width / 2, this._graphicsDevice.Viewport.Height / 2, 0);
            var view = Matrix.CreateLookAt(new Vector3(0, 0, 1), Vector3.Zero, Vector3.Up);
            // Screen-space orthographic projection with Y growing downward, since bottom is the
            // height and top is 0; near plane 1, far plane 1000.
            var projection = Matrix.CreateOrthographicOffCenter(0, this._graphicsDevice.Viewport.Width, this._graphicsDevice.Viewport.Height, 0, 1, 1000);

            // The previous draw's effect, buffer and declaration are released before new ones are
            // built.
            if (this._basicEffect != null)
            {
                // All three are created together below, so a non-null effect means the buffer and
                // declaration exist as well.
                this._basicEffect.Dispose();
                this._vertexBuffer.Dispose();
                this._vertexDeclaration.Dispose();
            }
            // Every vertex takes the chain colour, which the white diffuse colour leaves as it is.
            for (int i = 0; i < vAll.Length; i++)
                vAll[i].Color = this._color;

            // The directional lights and specular values set below only come into play if lighting
            // is turned on; the draw methods enable vertex colour themselves.
            this._basicEffect = new BasicEffect(manager.GraphicsDevice, null);
            this._basicEffect.Alpha = 1.0f;
            this._basicEffect.DiffuseColor = Vector3.One;
            this._basicEffect.SpecularColor = new Vector3(0.25f, 0.25f, 0.25f);
            this._basicEffect.SpecularPower = 5.0f;
            this._basicEffect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);

            this._basicEffect.DirectionalLight0.Enabled = true;
            this._basicEffect.DirectionalLight0.DiffuseColor = Vector3.One;
            this._basicEffect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1.0f, -1.0f, -1.0f));
            this._basicEffect.DirectionalLight0.SpecularColor = Vector3.One;
            this._basicEffect.DirectionalLight1.Enabled = true;
            this._basicEffect.DirectionalLight1.DiffuseColor = new Vector3(0.5f, 0.5f, 0.5f);
            this._basicEffect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(-1.0f, -1.0f, 1.0f));
            this._basicEffect.DirectionalLight1.SpecularColor = new Vector3(0.5f, 0.5f, 0.5f);
            // The lines carry no normals, so they are drawn unlit.
            this._basicEffect.LightingEnabled = false;
            this._basicEffect.World = world;
            this._basicEffect.View = view;
            this._basicEffect.Projection = projection;

            // Sized in bytes for exactly vAll.Length vertices: six for a link, two for the
            // direction line.
            this._vertexBuffer = new VertexBuffer(
                manager.GraphicsDevice, 
                VertexPositionColor.SizeInBytes * vAll.Length, 
                BufferUsage.None);
            // Uploads the colours written above along with the positions.
            this._vertexBuffer.SetData<VertexPositionColor>(vAll);
            this._vertexDeclaration = new VertexDeclaration(manager.GraphicsDevice, VertexPositionColor.VertexElements);
            // The declaration is set on the device before the buffer is bound as stream 0.
            manager.GraphicsDevice.VertexDeclaration = this._vertexDeclaration;
            manager.GraphicsDevice.Vertices[0].SetSource(this._vertexBuffer, 0, VertexPositionNormalTexture.SizeInBytes);
        }
        #endregion
        #region making skelet

        /// <summary>
        /// Makes the torso.
        /// </summary>
        private void MakeTorso()
        {
            // Creates the torso root from the pelvis centre (0, -12, 0) to the neck (0, -22, 0) at
            // scale 10. It adds the root links of the left shoulder, right shoulder and head
            // chains as children, then wraps the root in a chain. As in every Link built here, the
            // third vector is zero and the fourth equals the second point minus the first, here
            // (0, -10, 0).
            try
            {
                //make root
                Link root = new Link(
                   new Vector3(0, -120 / _scalingFactor, 0),
                   new Vector3(0, -220 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, -100 / _scalingFactor, 0),
                   LinkType.Root);

                //get whole kinematic chains
                Link newLink;

                //make left shoulder
                newLink = this._leftShoulderKinematicChain.GetRootLink();
                // Order of children is left shoulder, right shoulder, head.
                root.ChildrenLinks.Add(newLink);

                //make right shoulder
                newLink = this._rightShoulderKinematicChain.GetRootLink();
                root.ChildrenLinks.Add(newLink);

                //make head
                newLink = this._headKinematicChain.GetRootLink();
                root.ChildrenLinks.Add(newLink);
                
                newLink = this._rightLegKinematicChain.GetRootLink();


                newLink = this._leftLegKinematicChain.GetRootLink();
                

                root.ParentLink = null;
                // Built from a single root link, like the shoulder and pelvis chains; the arm, leg
                // and head chains are built from an explicit link list instead.
                this._torsoKinematicChain = new KinematicsChain(root);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Makes the left arm.
        /// </summary>
        private void MakeLeftArm()
        {
            // Three links hang from the left shoulder point at x = -3: the root runs from y -22 to
            // -18, the middle from -18 to -14, and the end from -14 to -13. Each link starts where
            // the previous one ends, with lengths 4, 4 and 1, as the fourth vectors show.
            try
            {
                //make root
                Link root = new Link(
                   new Vector3(-30 / _scalingFactor, -220 / _scalingFactor, 0),
                   new Vector3(-30 / _scalingFactor, -180 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 40 / _scalingFactor, 0),
                   LinkType.Root);

                Link middleLink = new Link(
                   new Vector3(-30 / _scalingFactor, -180 / _scalingFactor, 0),
                   new Vector3(-30 / _scalingFactor, -140 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 40 / _scalingFactor, 0),
                   LinkType.Link);

                Link endLink = new Link(
                   new Vector3(-30 / _scalingFactor, -140 / _scalingFactor, 0),
                   new Vector3(-30 / _scalingFactor, -130 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 10 / _scalingFactor, 0),
                   LinkType.End);

                root.ParentLink = null;
                // Add is called straight after construction, so Link must hand out a ready child
                // list.
                root.ChildrenLinks.Add(middleLink);
                // Links are wired both ways: child lists point down the chain and ParentLink
                // points back up.
                middleLink.ParentLink = root;
                middleLink.ChildrenLinks.Add(endLink);
                endLink.ParentLink = middleLink;
                // The end link gets a null child list rather than an empty one, so walking
                // ChildrenLinks has to check for null at the chain's end.
                endLink.ChildrenLinks = null;

                // The list order root, middle, end is the order the draw loops and
                // GetVerticesPositionColor index by.
                List<Link> linkList = new List<Link>();
                linkList.Add(root);
                linkList.Add(middleLink);
                linkList.Add(endLink);

                this._leftArmKinematicChain = new KinematicsChain(linkList);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Makes the right arm.
        /// </summary>
        private void MakeRightArm()
        {
            // Mirror of MakeLeftArm at x = +3: the same three links with lengths 4, 4 and 1.
            try
            {
                //make root
                Link root = new Link(
                   new Vector3(30 / _scalingFactor, -220 / _scalingFactor, 0),
                   new Vector3(30 / _scalingFactor, -180 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 40 / _scalingFactor, 0),
                   LinkType.Root);

                Link middleLink = new Link(
                   new Vector3(30 / _scalingFactor, -180 / _scalingFactor, 0),
                   new Vector3(30 / _scalingFactor, -140 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 40 / _scalingFactor, 0),
                   LinkType.Link);

                Link endLink = new Link(
                   new Vector3(30 / _scalingFactor, -140 / _scalingFactor, 0),
                   new Vector3(30 / _scalingFactor, -130 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 10 / _scalingFactor, 0),
                   LinkType.End);

                root.ParentLink = null;
                root.ChildrenLinks.Add(middleLink);
                middleLink.ParentLink = root;
                middleLink.ChildrenLinks.Add(endLink);
                endLink.ParentLink = middleLink;
                endLink.ChildrenLinks = null;

                List<Link> linkList = new List<Link>();
                linkList.Add(root);
                linkList.Add(middleLink);
                linkList.Add(endLink);

                this._rightArmKinematicChain = new KinematicsChain(linkList);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Makes the right shoulder.
        /// </summary>
        private void MakeRightShoulder()
        {
            // A one-link chain from the neck point (0, -22, 0) out to (3, -22, 0), where the right
            // arm's root begins, with the arm's root link added as its child. MakeRightArm must
            // have run first.
            try
            {
                //make root
                Link root = new Link(
                   new Vector3(0, -220 / _scalingFactor, 0),
                   new Vector3(30 / _scalingFactor, -220 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(30 / _scalingFactor, 0, 0),
                   LinkType.Root);

                Link link = this._rightArmKinematicChain.GetRootLink();
                root.ChildrenLinks.Add(link);

                this._rightShoulderKinematicChain = new KinematicsChain(root);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Makes the left shoulder.
        /// </summary>
        private void MakeLeftShoulder()
        {
            // Mirror of MakeRightShoulder, reaching to (-3, -22, 0) where the left arm's root
            // begins; MakeLeftArm must have run first.
            try
            {
                //make root
                Link root = new Link(
                   new Vector3(0, -220 / _scalingFactor, 0),
                   new Vector3(-30 / _scalingFactor, -220 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(-30 / _scalingFactor, 0, 0),
                   LinkType.Root);

                Link link = this._leftArmKinematicChain.GetRootLink();
                root.ChildrenLinks.Add(link);

                this._leftShoulderKinematicChain = new KinematicsChain(root);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Makes the right pelvis part.
        /// </summary>
        private void MakeRightPelvisPart()
        {
            // A one-link chain from the pelvis centre (0, -12, 0) to (2, -12, 0), the top of the
            // right leg, whose root link becomes its child. MakeRightLeg must have run first. Its
            // second joint also feeds CalculateDirectionVector.
            try
            {
                //make root
                Link root = new Link(
                   new Vector3(0, -120 / _scalingFactor, 0),
                   new Vector3(20 / _scalingFactor, -120 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(20 / _scalingFactor, 0, 0),
                   LinkType.Root);

                Link link = this._rightLegKinematicChain.GetRootLink();
                root.ChildrenLinks.Add(link);

                this._rightPelvisPartKinematicChain = new KinematicsChain(root);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Makes the left pelvis part.
        /// </summary>
        private void MakeLeftPelvisPart()
        {
            // Mirror of MakeRightPelvisPart, ending at (-2, -12, 0) above the left leg;
            // MakeLeftLeg must have run first.
            try
            {
                //make root
                Link root = new Link(
                   new Vector3(0, -120 / _scalingFactor, 0),
                   new Vector3(-20 / _scalingFactor, -120 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(-20 / _scalingFactor, 0, 0),
                   LinkType.Root);

                Link link = this._leftLegKinematicChain.GetRootLink();
                root.ChildrenLinks.Add(link);

                this._leftPelvisPartKinematicChain = new KinematicsChain(root);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Makes the left leg.
        /// </summary>
        private void MakeLeftLeg()
        {
            // Left leg at x = -2: the thigh runs from y -12 to -6 and the shin from -6 to 0, then
            // a foot of length 2 points along +Z, the same way the initial facing vector points.
            try
            {
                Link root_upperleg = new Link(
                   new Vector3(-20 / _scalingFactor, -120 / _scalingFactor, 0),
                   new Vector3(-20 / _scalingFactor, -60 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 60 / _scalingFactor, 0),
                   LinkType.Root);

                Link lowerleg = new Link(
                   new Vector3(-20 / _scalingFactor, -60 / _scalingFactor, 0),
                   new Vector3(-20 / _scalingFactor, 0 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 60 / _scalingFactor, 0),
                   LinkType.Link);

                // The foot alone leaves the XY plane; its fourth vector (0, 0, 2) carries its
                // length along Z.
                Link foot = new Link(
                   new Vector3(-20 / _scalingFactor, 0 / _scalingFactor, 0),
                   new Vector3(-20 / _scalingFactor, 0 / _scalingFactor, 20 / _scalingFactor),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 0, 20 / _scalingFactor),
                   LinkType.End);

                root_upperleg.ParentLink = null;
                root_upperleg.ChildrenLinks.Add(lowerleg);
                lowerleg.ParentLink = root_upperleg;
                lowerleg.ChildrenLinks.Add(foot);
                foot.ParentLink = lowerleg;
                // As with the arm, only the end link gets a null child list.
                foot.ChildrenLinks = null;

                List<Link> linkList = new List<Link>();
                linkList.Add(root_upperleg);
                linkList.Add(lowerleg);
                linkList.Add(foot);

                this._leftLegKinematicChain = new KinematicsChain(linkList);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Makes the right leg.
        /// </summary>
        private void MakeRightLeg()
        {
            // Mirror of MakeLeftLeg at x = +2, with the foot also pointing along +Z.
            try
            {
                Link root_upperleg = new Link(
                   new Vector3(20 / _scalingFactor, -120 / _scalingFactor, 0),
                   new Vector3(20 / _scalingFactor, -60 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 60 / _scalingFactor, 0),
                   LinkType.Root);

                Link lowerleg = new Link(
                   new Vector3(20 / _scalingFactor, -60 / _scalingFactor, 0),
                   new Vector3(20 / _scalingFactor, 0 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 60 / _scalingFactor, 0),
                   LinkType.Link);

                Link foot = new Link(
                   new Vector3(20 / _scalingFactor, 0 / _scalingFactor, 0),
                   new Vector3(20 / _scalingFactor, 0 / _scalingFactor, 20 / _scalingFactor),
                   new Vector3(0, 0, 0),
                   new Vector3(0, 0, 20 / _scalingFactor),
                   LinkType.End);

                root_upperleg.ParentLink = null;
                root_upperleg.ChildrenLinks.Add(lowerleg);
                lowerleg.ParentLink = root_upperleg;
                lowerleg.ChildrenLinks.Add(foot);
                foot.ParentLink = lowerleg;
                foot.ChildrenLinks = null;

                List<Link> linkList = new List<Link>();
                linkList.Add(root_upperleg);
                linkList.Add(lowerleg);
                linkList.Add(foot);

                this._rightLegKinematicChain = new KinematicsChain(linkList);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Makes the head.
        /// </summary>
        private void MakeHead()
        {
            // A single link from the neck (0, -22, 0) up to (0, -25, 0), built from a one-element
            // list with no parent and a null child list.
            try
            {
                Link root = new Link(
                   new Vector3(0, -220 / _scalingFactor, 0),
                   new Vector3(0, -250 / _scalingFactor, 0),
                   new Vector3(0, 0, 0),
                   new Vector3(0, -30 / _scalingFactor, 0),
                   LinkType.Root);

                root.ParentLink = null;
                root.ChildrenLinks = null;

                List<Link> linkList = new List<Link>();
                linkList.Add(root);

                this._headKinematicChain = new KinematicsChain(linkList);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Calculates the direction vector.
        /// </summary>
        private void CalculateDirectionVector()
        {
            // The facing vector is the normalised cross product of the pelvis span (left pelvis
            // end minus right pelvis end) with straight down. At build, (-2, -12, 0) minus (2,
            // -12, 0) gives (-4, 0, 0). Crossed with (0, -1, 0) that gives (0, 0, 4), normalised
            // to (0, 0, 1), the direction the feet point.
            Vector3 pelvic = this._leftPelvisPartKinematicChain.LinkList[0].SecondJoint.WorldPosition - this._rightPelvisPartKinematicChain.LinkList[0].SecondJoint.WorldPosition;    
            Vector3 torso = this._torsoKinematicChain.LinkList[0].SecondJoint.WorldPosition - this._torsoKinematicChain.LinkList[0].FirstJoint.WorldPosition;
            _directionVector = Vector3.Cross(pelvic, -Vector3.UnitY);
            // If the pelvis span ever lined up with the Y axis, the cross product would be zero
            // and normalising it would give NaN components. The rotate and walk animations and the
            // direction line would then receive those NaN values.
            _directionVector.Normalize();
        }
        #endregion

        #endregion
        #endregion
    }
    #endregion
}
