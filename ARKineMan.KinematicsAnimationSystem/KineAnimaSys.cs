/*
 * Holds six kinematics chains for a figure's arms, torso, head and legs, and advances whichever
 * animation was last chosen with SetAnimationType by one step per Animate call. Only the torso
 * chain is used so far: a bow step turns its first link and children by ten degrees, returning
 * InProgress until that link leans over eighty degrees from vertical, then IsFinished. The chosen
 * type stays set after finishing, so later calls keep reporting IsFinished.
 */
using ARKineMan.Kinematics.InverseKinematicsSystem;

namespace ARKineMan.KinematicsAnimationSystem
{
    public class KineAnimaSys
    {
        private KinematicsChain _leftArmKinematicChain;
        private KinematicsChain _rightArmKinematicChain;
        private KinematicsChain _torsoKinematicChain;
        private KinematicsChain _headKinematicChain;
        private KinematicsChain _leftLegKinematicChain;
        private KinematicsChain _rightLegKinematicChain;

        /// <summary>
        /// Animate does nothing until SetAnimationType picks an animation.
        /// </summary>
        private AnimationType _animationType = AnimationType.NoAnimation;

        public KineAnimaSys()
        {
            _leftArmKinematicChain = new KinematicsChain();
            _rightArmKinematicChain = new KinematicsChain();
            _torsoKinematicChain = new KinematicsChain();
            _headKinematicChain = new KinematicsChain();
            _leftLegKinematicChain = new KinematicsChain();
            _rightLegKinematicChain = new KinematicsChain();
        }

        public KineAnimaSys(KinematicsChain leftArm, KinematicsChain rightArm, KinematicsChain torso,
            KinematicsChain head, KinematicsChain leftLeg, KinematicsChain rightLeg)
        {
            _leftArmKinematicChain = leftArm;
            _rightArmKinematicChain = rightArm;
            _torsoKinematicChain = torso;
            _headKinematicChain = head;
            _leftLegKinematicChain = leftLeg;
            _rightLegKinematicChain = rightLeg;
        }

        /// <summary>
        /// NoAnimation, and any type without a case here, falls through to return NoAnimation.
        /// </summary>
        public AnimationState Animate()
        {
            switch (_animationType)
            {
                case AnimationType.Bow:
                    return BowAnimation.Animate(_torsoKinematicChain);
                case AnimationType.NoAnimation:
                    break;
            }

            return AnimationState.NoAnimation;
        }

        public void SetAnimationType(AnimationType animationType)
        {
            _animationType = animationType;
        }
    }
}
