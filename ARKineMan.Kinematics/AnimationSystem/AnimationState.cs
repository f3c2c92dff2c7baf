/*
 * Names three states of an animation's progress: finished, running, or none.
 */
namespace ARKineMan.Kinematics.AnimationSystem
{
    public enum AnimationState
    {
        IsFinished,
        InProgress,
        NoAnimation
    }
}
