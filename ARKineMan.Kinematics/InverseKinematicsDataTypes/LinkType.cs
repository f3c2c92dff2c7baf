/*
 * Names a link's role in a chain: root, middle link, or end.
 */
namespace ARKineMan.Kinematics.InverseKinematicsDataTypes
{
    public enum LinkType
    {
        Root,
        Link,
        End
    }
}
