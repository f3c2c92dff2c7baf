/*
 * Holds the kinematic chains of one body and, on each Animate call, passes some of them to the
 * animation chosen with SetAnimationType, returning that animation's state. The choice starts as
 * NoAnimation and stays until changed, so a caller sets it once and then calls Animate repeatedly.
 */
using ARKineMan.Kinematics.AnimationSystem;
using ARKineMan.Kinematics.InverseKinematicsSystem;

namespace ARKineMan.Kinematics.AnimationSystem;

public class KineAnimaSys
{
    private AnimationType _animationType = AnimationType.NoAnimation;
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
    /// Gives each of the ten chain fields a new KinematicsChain from its parameterless constructor,
    /// so none starts out null.
    /// </summary>
    public KineAnimaSys()
    {
        _leftArmKinematicChain = new KinematicsChain();
        _rightArmKinematicChain = new KinematicsChain();
        _torsoKinematicChain = new KinematicsChain();
        _headKinematicChain = new KinematicsChain();
        _leftLegKinematicChain = new KinematicsChain();
        _rightLegKinematicChain = new KinematicsChain();
        _leftShoulderKinematicChain = new KinematicsChain();
        _rightShoulderKinematicChain = new KinematicsChain();
        _leftPelvisPartKinematicChain = new KinematicsChain();
        _rightPelvisPartKinematicChain = new KinematicsChain();
    }

    public KineAnimaSys(KinematicsChain leftArm, KinematicsChain rightArm,
        KinematicsChain torso, KinematicsChain head,
        KinematicsChain leftLeg, KinematicsChain rightLeg,
        KinematicsChain leftPelvisPart, KinematicsChain rightPelvisPart)
    {
        _leftArmKinematicChain = leftArm;
        _rightArmKinematicChain = rightArm;
        _torsoKinematicChain = torso;
        _headKinematicChain = head;
        _leftLegKinematicChain = leftLeg;
        _rightLegKinematicChain = rightLeg;
        _leftPelvisPartKinematicChain = leftPelvisPart;
        _rightPelvisPartKinematicChain = rightPelvisPart;
    }

    /// <summary>
    /// Bow and Rise receive only the torso and the two pelvis chains. NoAnimation, JumpLeftHand and
    /// any value without a case fall through to return AnimationState.NoAnimation.
    /// </summary>
    public AnimationState Animate()
    {
        switch (_animationType)
        {
            case AnimationType.BowRightHand:
                return BowAnimation.Animate(_torsoKinematicChain,
                    _leftPelvisPartKinematicChain,
                    _rightPelvisPartKinematicChain);
            case AnimationType.NoAnimation:
                break;
            case AnimationType.Rise:
                return RiseAnimation.Animate(_torsoKinematicChain, _leftPelvisPartKinematicChain,
                    _rightPelvisPartKinematicChain);
            case AnimationType.JumpLeftHand:
                break;
        }

        return AnimationState.NoAnimation;
    }

    /// <summary>
    /// The new type takes effect on the next Animate call.
    /// </summary>
    public void SetAnimationType(AnimationType animationType)
    {
        _animationType = animationType;
    }
}
