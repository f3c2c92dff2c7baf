/*
 * Exception that RotateAnimation's leg twist throws once the foot faces the target.
 */
using System;

namespace ARKineMan.Kinematics.AnimationSystem
{
    class GoalReached : Exception
    {
        public GoalReached() : base()
        { }
    }
}
