/*
 * Names the animations a figure can play; ChooseAction in DecisionMaker returns one of these for
 * each target.
 */
namespace ARKineMan.Kinematics.AnimationSystem
{
    public enum AnimationType
    {
        BowRightHand,
        BowLeftHand,
        Rise,
        NoAnimation,
        JumpLeftHand,
        JumpRightHand,
        RotateOnLeftLeg,
        RotateOnRightLeg,
        Walk,
        ReachWithLeftArm,
        ReachWithRightArm,
        Idle
    }
}
