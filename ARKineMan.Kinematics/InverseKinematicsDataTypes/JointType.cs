/*
 * Names a joint's role in a chain: root, end, or ordinary.
 */
namespace ARKineMan.Kinematics.InverseKinematicsDataTypes
{
    public enum JointType
    {
        RootJoint,
        EndJoint,
        NormalJoint
    }
}
