/*
 * Results one animation step can report back to its caller.
 */
namespace ARKineMan.KinematicsAnimationSystem
{
    public enum AnimationState
    {
        IsFinished,

        InProgress,

        NoAnimation
    }
}
