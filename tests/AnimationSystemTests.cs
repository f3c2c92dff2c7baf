/*
 * Checks that the bow animation, run on a figure whose only non-empty chain is one torso link,
 * tips that link ten degrees further from up on each Animate call and reports it finished once the
 * link lies at 90 degrees.
 */
using System;
using ARKineMan.Kinematics.InverseKinematicsDataTypes;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using ARKineMan.KinematicsAnimationSystem;
using Microsoft.Xna.Framework;
using Xunit;

public class AnimationSystemTests
{
    /// <summary>
    /// Angle in degrees between the link's first-to-second direction and +Y, which is up for this
    /// test's torso.
    /// </summary>
    static float LeanFromUp(Link link)
    {
        Vector3 direction = Vector3.Normalize(link.SecondJoint.WorldPosition - link.FirstJoint.WorldPosition);
        return MathHelper.ToDegrees((float)Math.Acos(Vector3.Dot(direction, Vector3.UnitY)));
    }

    [Theory]
    [InlineData(20f)]
    [InlineData(0f)]    // exactly upright
    public void Bow_LeansTheTorsoTenDegreesAStepUntilPastEighty(float lean)
    {
        Vector3 top = new Vector3((float)Math.Sin(MathHelper.ToRadians(lean)), (float)Math.Cos(MathHelper.ToRadians(lean)), 0) * 10;
        Link torso = new Link(Vector3.Zero, top, Vector3.Zero, top, LinkType.Root);
        KinematicsChain empty = new KinematicsChain();
        KineAnimaSys animationSystem = new KineAnimaSys(empty, empty, new KinematicsChain(torso), empty, empty, empty);
        animationSystem.SetAnimationType(AnimationType.Bow);

        // Starting at 20 degrees this expects seven in-progress steps (30 to 90); starting upright
        // it expects nine (10 to 90).
        for (float expected = lean + 10f; expected <= 90f; expected += 10f)
        {
            Assert.Equal(AnimationState.InProgress, animationSystem.Animate());
            Assert.Equal(expected, LeanFromUp(torso), 0.01f);
        }
        Assert.Equal(AnimationState.IsFinished, animationSystem.Animate());
        Assert.Equal(90f, LeanFromUp(torso), 0.01f);
    }
}
