/*
 * Animations a KineAnimaSys can run; NoAnimation runs none at all.
 */
namespace ARKineMan.KinematicsAnimationSystem
{
    public enum AnimationType
    {
        Bow,

        NoAnimation
    }
}
