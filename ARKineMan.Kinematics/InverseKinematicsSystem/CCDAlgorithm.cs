/*
 * Moves the end joint of a chain toward a goal point using cyclic coordinate descent, doing one
 * pass per MakeStep call. MakeStep stores the chain and goal in static fields and finds the end
 * link. CalculateNewLinkPosition then walks from that link up through ParentLink to the root,
 * turning each link a quarter of the way toward the goal and re-reading the end joint after each
 * turn. Coming within 0.3 units ends the run and sets the reached flag on
 * HumanInverseKinematicsSystem. Because all state is static, one chain is solved at a time.
 */
using ARKineMan.Kinematics.AnimationSystem;
using ARKineMan.Kinematics.InverseKinematicsDataTypes;
using Microsoft.Xna.Framework;
using System;

namespace ARKineMan.Kinematics.InverseKinematicsSystem;

internal class CCDAlgorithm
{
    /// <summary>
    /// This flag is set whenever IsPositionReached passes or a degenerate angle is met, and
    /// MakeStep clears it only when it returns IsFinished.
    /// </summary>
    private static bool _endAlgorithm = false;

    private static Vector3 _goalPosition;
    private static KinematicsChain _kinematicsChain;
    private static Vector3 _endJointPosition;
    private static Link _endLink;
    private static int number = 0;

    public static AnimationState MakeStep(KinematicsChain kinematicsChain, Vector3 endPosition)
    {
        // Reads the end joint from link 2 directly rather than by link type, so the chain needs at
        // least three links.
        _endJointPosition = kinematicsChain.LinkList[2].SecondJoint.WorldPosition;
        _goalPosition = endPosition;
        if (IsPositionReached())
        {
            _endAlgorithm = false;
            HumanInverseKinematicsSystem._reached = true;
            return AnimationState.IsFinished;
        }

        _goalPosition = endPosition;
        _kinematicsChain = kinematicsChain;

        // Chooses the end link that the pass in CalculateNewLinkPosition starts from.
        DetermineEndJoint();

        CalculateNewLinkPosition(_endLink);

        // Checked again after the pass, so a chain that arrives during this call finishes now
        // instead of on the next call.
        if (IsPositionReached())
        {
            _endAlgorithm = false;
            HumanInverseKinematicsSystem._reached = true;
            return AnimationState.IsFinished;
        }

        return AnimationState.InProgress;
    }

    private static KinematicsChain old;

    // ---------------------
    // Algoritam za racunanje pomeranja

    private static bool IsPositionReached()
    {
        // 0.3 je margina greske.
        if ((_endJointPosition - _goalPosition).Length() < 0.3f)
        {
            // Distance is measured from the cached _endJointPosition, so that cache must be
            // refreshed after every turn for this test to be meaningful.
            _endAlgorithm = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Refreshes the cached end joint from the first End link whose second joint, or failing that
    /// first joint, is the EndJoint. If no link matches, the cache keeps its old value.
    /// </summary>
    private static void DetermineEndJointPosition()
    {
        foreach (var link in _kinematicsChain.LinkList)
        {
            if (link.Type == LinkType.End)
            {
                if (link.SecondJoint.Type == JointType.EndJoint)
                {
                    _endJointPosition = link.SecondJoint.WorldPosition;
                    return;
                }

                if (link.FirstJoint.Type == JointType.EndJoint)
                {
                    _endJointPosition = link.FirstJoint.WorldPosition;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The loop does not stop at a match, so with several End links the last one in LinkList is
    /// used.
    /// </summary>
    private static void DetermineEndJoint()
    {
        foreach (var link in _kinematicsChain.LinkList)
        {
            if (link.Type == LinkType.End)
            {
                _endLink = link;
            }
        }
    }

    // ----------------------
    // Korak kroz funkciju.
    // Genericka funkcija za dobijanje zeljenog ugla rotacije i ose rotacije
    private static void CalculateNewLinkPosition(Link newLink)
    {
        // A hit here skips turning this link and stops the walk, so no ancestor turns for the rest
        // of the pass.
        if (IsPositionReached())
        {
            _endAlgorithm = true;
        }
        else
        {
            // Both vectors start at this link's first joint, its pivot, and the angle between them
            // is how far the link would turn to aim the end joint at the goal. Example: 40 degrees
            // apart gives a 10 degree turn.
            Vector3 linkToEndJoint = _endJointPosition - newLink.FirstJoint.WorldPosition;
            var linkToGoal = _goalPosition - newLink.FirstJoint.WorldPosition;
            var angle = GetRotationAngle(linkToEndJoint, linkToGoal);
            var angleInDegrees = MathHelper.ToDegrees(angle);
            // The comparison needs an exact 0 or 180 degrees; the cross product would be zero
            // there and give no usable axis, so this link stays and its parent takes the step.
            if (angleInDegrees == 0 || angleInDegrees == 180)
            {
                _endAlgorithm = true;
                if (newLink.Type != LinkType.Root) CalculateNewLinkPosition(newLink.ParentLink);
            }
            else
            {
                // The cross product is normal to both vectors, so turning about it swings the end
                // joint within the plane they span.
                Vector3 axis = Vector3.Cross(linkToEndJoint, linkToGoal);
                axis.Normalize();
                newLink.RotateLinkAndItsChildren(angle / 4, axis);
                // The end joint moved with this link, so it is re-read before the parent measures
                // its own angle.
                DetermineEndJointPosition();
                // The root link ends the walk, since it has no parent to recurse into.
                if (newLink.Type == LinkType.Root) return;
                CalculateNewLinkPosition(newLink.ParentLink);
                if (_endAlgorithm)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Same clamped arccosine as in IdleAnimation, returning radians from 0 to pi.
    /// </summary>
    private static float GetRotationAngle(Vector3 firstVector, Vector3 secondVector)
    {
        firstVector.Normalize();
        secondVector.Normalize();

        return (float) Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(firstVector, secondVector))));
    }
}
