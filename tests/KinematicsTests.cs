/*
 * Exercises the inverse-kinematics figure and its parts. Whole-figure tests build the standing
 * skeleton, call Update once per frame toward a target and read the 108 points of
 * GetVerticesPositionColor, stopping when the static _reached and _inIdlePosition flags both hold;
 * being static, those flags are shared by every instance. The other tests build chains by hand
 * with Chain and drive one piece at a time: KineAnimaSys bowing and rising, a CCD step, the idle
 * and turning animations, and link rotation. Up is -Y in these figures: the feet stand at Y 0 and
 * the head top at -25.
 */
using System;
using System.Collections.Generic;
using ARKineMan.Kinematics;
using ARKineMan.Kinematics.AnimationSystem;
using ARKineMan.Kinematics.InverseKinematicsDataTypes;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

public class KinematicsTests
{
    // Places in GetVerticesPositionColor: the second joints of the arms' and legs' end links, the
    // head's top and the torso's first joint (the hip point).
    const int LeftHand = 23, RightHand = 41, LeftFoot = 59, RightFoot = 77, HeadTop = 83, Hip = 0;

    static HumanInverseKinematicsSystem MakeHuman()
    {
        HumanInverseKinematicsSystem human = new HumanInverseKinematicsSystem();
        human.MakeHumanSkelet();
        return human;
    }

    /// <summary>
    /// Calls Update toward the target until the figure has reached it and stands idle again, and
    /// hands each frame's points to the observer.
    /// </summary>
    static void UpdateUntilDone(HumanInverseKinematicsSystem human, Vector3 target, Action<VertexPositionColor[]> observe)
    {
        // The flags are read only after an Update, so at least one frame always runs and the
        // observer also sees the last frame; after 1000 frames the test fails.
        for (int frame = 0; frame < 1000; frame++)
        {
            human.Update(target);
            observe(human.GetVerticesPositionColor());
            if (HumanInverseKinematicsSystem._reached && HumanInverseKinematicsSystem._inIdlePosition)
                return;
        }
        Assert.Fail("The figure did not reach " + target + " and come back to idle within 1000 updates.");
    }

    /// <summary>
    /// A chain of straight links through the points, each child hung on its parent.
    /// </summary>
    static KinematicsChain Chain(params Vector3[] points)
    {
        List<Link> links = new List<Link>();
        for (int i = 1; i < points.Length; i++)
        {
            // The first link is Root even when it is also the last, so two points give a single
            // Root link and no End link.
            LinkType type = i == 1 ? LinkType.Root : i == points.Length - 1 ? LinkType.End : LinkType.Link;
            links.Add(new Link(points[i - 1], points[i], Vector3.Zero, points[i] - points[i - 1], type));
            // Link i - 1 is hung on link i - 2 both ways: the parent lists the child and the child
            // names its parent.
            if (i > 1)
            {
                links[i - 2].ChildrenLinks.Add(links[i - 1]);
                links[i - 1].ParentLink = links[i - 2];
            }
        }
        return new KinematicsChain(links);
    }

    /// <summary>
    /// Uses second-to-first, the reverse of the link's direction, so a link pointing along -Y gives
    /// 0; the torso from -12 to -22 starts at 0 degrees.
    /// </summary>
    static float AngleFromUp(Link link)
    {
        Vector3 direction = Vector3.Normalize(link.FirstJoint.WorldPosition - link.SecondJoint.WorldPosition);
        return MathHelper.ToDegrees((float)Math.Acos(Vector3.Dot(direction, Vector3.UnitY)));
    }

    [Fact]
    public void MakeHumanSkelet_BuildsAStandingFigure()
    {
        VertexPositionColor[] points = MakeHuman().GetVerticesPositionColor();

        Assert.Equal(108, points.Length);
        Assert.Equal(0f, points[LeftFoot].Position.Y);
        Assert.Equal(0f, points[RightFoot].Position.Y);
        Assert.Equal(new Vector3(0, -25, 0), points[HeadTop].Position);
        Assert.Equal(-13f, points[LeftHand].Position.Y);
        Assert.Equal(-13f, points[RightHand].Position.Y);
    }

    [Theory]
    [InlineData(5f, -15f, 5f, RightHand)]   // reach with the right arm
    [InlineData(-5f, -15f, 5f, LeftHand)]   // reach with the left arm
    [InlineData(3f, -8f, 4f, RightHand)]    // bow
    [InlineData(40f, -10f, 26f, RightHand)] // turn, walk to it, then bow
    public void Update_BringsTheChosenHandToTheTarget(float x, float y, float z, int hand)
    {
        Vector3 target = new Vector3(x, y, z);
        // The smallest hand-to-target distance over all frames, so the hand only has to pass
        // within 0.3 of the target once before the figure goes back to idle.
        float closest = float.MaxValue;

        UpdateUntilDone(MakeHuman(), target, points => closest = Math.Min(closest, (points[hand].Position - target).Length()));

        Assert.True(closest < 0.3f, "closest " + closest);
    }

    [Fact]
    public void Update_JumpsForAHighTargetAndLandsAtTheStartHeight()
    {
        HumanInverseKinematicsSystem human = MakeHuman();
        // Smaller Y is higher here, so Math.Min below tracks the hip's highest point.
        float startHeight = human.GetVerticesPositionColor()[Hip].Position.Y;
        float highest = startHeight;

        UpdateUntilDone(human, new Vector3(3, -30, 4), points => highest = Math.Min(highest, points[Hip].Position.Y));

        Assert.True(highest < startHeight - 5, "highest " + highest);
        Assert.Equal(startHeight, human.GetVerticesPositionColor()[Hip].Position.Y, 0.05f);
    }

    [Fact]
    public void Update_LeavesTheFigureStillForATargetOutsideTheWorkArea()
    {
        HumanInverseKinematicsSystem human = MakeHuman();
        VertexPositionColor[] before = human.GetVerticesPositionColor();

        // UpdateUntilDone still needs both flags to become true, so for this target the figure
        // must report itself done while every point stays exactly as before.
        UpdateUntilDone(human, new Vector3(100, -10, 0), points => Assert.Equal(before, points));
    }

    [Fact]
    public void GrabThePoint_MovesTheRightHandTowardThePoint()
    {
        HumanInverseKinematicsSystem human = MakeHuman();
        Vector3 point = new Vector3(5, -15, 5);
        float before = (human.GetVerticesPositionColor()[RightHand].Position - point).Length();

        // A single call, with no Update loop, must already bring the right hand closer.
        human.GrabThePoint(point);

        Assert.True((human.GetVerticesPositionColor()[RightHand].Position - point).Length() < before);
    }

    [Fact]
    public void Draw_RunsOnTheDevice()
    {
        // Only checks that initializing and then drawing the figure and a testing point throws
        // nothing; nothing drawn is inspected.
        GraphicsDeviceManager manager = new GraphicsDeviceManager(new Game());
        HumanInverseKinematicsSystem human = MakeHuman();
        human.Initialize(manager.GraphicsDevice, manager);
        TestingPoint testingPoint = new TestingPoint(new Vector3(1, 2, 3));
        testingPoint.InitializeGraphics(manager.GraphicsDevice, manager);

        human.Draw(Matrix.Identity, Matrix.Identity);
        testingPoint.Draw(Matrix.Identity, Matrix.Identity);
    }

    [Theory]
    [InlineData(0f, 1f, 0f)]    // upright, hips along X
    [InlineData(1f, 1f, 0f)]    // leaning 1 degree, so the rise does not end on a whole step
    [InlineData(0f, 0f, 1f)]    // hips along Z, after a rise about X
    public void KineAnimaSys_BowsThreeDegreesAStepAndRisesBack(float lean, float hipX, float hipZ)
    {
        // The hip offset is 2 units along X or along Z; each pelvis chain runs that far to one
        // side from the hip point (0, -12, 0), where the torso starts.
        Vector3 hip = new Vector3(hipX, 0, hipZ) * 2;
        Link torso = new Link(new Vector3(0, -12, 0), new Vector3(0, -22, 0), Vector3.Zero, new Vector3(0, -10, 0), LinkType.Root);
        KinematicsChain leftPelvis = Chain(new Vector3(0, -12, 0), new Vector3(0, -12, 0) - hip);
        KinematicsChain rightPelvis = Chain(new Vector3(0, -12, 0), new Vector3(0, -12, 0) + hip);
        KinematicsChain empty = new KinematicsChain();
        KineAnimaSys animationSystem = new KineAnimaSys(empty, empty, new KinematicsChain(torso), empty, empty, empty, leftPelvis, rightPelvis);

        // Before any SetAnimationType the system reports NoAnimation and leaves the torso upright.
        Assert.Equal(AnimationState.NoAnimation, animationSystem.Animate());
        Assert.Equal(new Vector3(0, -22, 0), torso.SecondJoint.WorldPosition);

        // The negative angle tilts the torso the way the bow then turns it: with lean 1 the first
        // step must read 4 degrees, not 2, so the bow adds to the tilt.
        torso.RotateLinkAndItsChildren(MathHelper.ToRadians(-lean), Vector3.Normalize(hip));
        animationSystem.SetAnimationType(AnimationType.BowRightHand);
        int steps = 0;
        while (animationSystem.Animate() == AnimationState.InProgress)
            Assert.Equal(lean + 3f * ++steps, AngleFromUp(torso), 0.01f);
        Assert.True(AngleFromUp(torso) > 100f);

        animationSystem.SetAnimationType(AnimationType.Rise);
        for (steps = 0; animationSystem.Animate() == AnimationState.InProgress; steps++)
            Assert.True(steps < 100);
        Assert.True(AngleFromUp(torso) < 0.5f);
    }

    [Fact]
    public void MakeStep_TurnsTheParentLinksWhenTheEndLinkPointsAtTheGoal()
    {
        // The end link points straight at a goal beyond the arm's reach.
        Vector3 direction = new Vector3(15, -18, 1);
        // Links of length 4, 4 and |(15, -18, 1)| ≈ 23.45, about 31.45 in all; the goal (60, -64,
        // 4) is about 87.8 from the base, out of reach.
        KinematicsChain arm = Chain(Vector3.Zero, new Vector3(0, 4, 0), new Vector3(0, 8, 0), new Vector3(0, 8, 0) + direction);
        // Four times the end link's offset puts the goal on the end link's own line, so turning
        // that link alone about its first joint cannot bring its tip closer; a closer tip after
        // one step shows the parent links turned.
        Vector3 goal = new Vector3(0, 8, 0) + direction * 4;
        float before = (arm.LinkList[2].SecondJoint.WorldPosition - goal).Length();

        Assert.Equal(AnimationState.InProgress, CCDAlgorithm.MakeStep(arm, goal));
        Assert.True((arm.LinkList[2].SecondJoint.WorldPosition - goal).Length() < before);
    }

    [Fact]
    public void IdleAnimation_BringsATorsoLeaningBackUpright()
    {
        Link torso = Chain(new Vector3(0, -12, 0), new Vector3(0, -22, 0)).LinkList[0];
        // Leaning back, the other way from a bow.
        torso.RotateLinkAndItsChildren(MathHelper.ToRadians(20), Vector3.UnitX);
        KinematicsChain leftPelvis = Chain(new Vector3(0, -12, 0), new Vector3(-2, -12, 0));
        KinematicsChain rightPelvis = Chain(new Vector3(0, -12, 0), new Vector3(2, -12, 0));
        KinematicsChain leftLeg = Chain(new Vector3(-2, -12, 0), new Vector3(-2, -6, 0));
        KinematicsChain rightLeg = Chain(new Vector3(2, -12, 0), new Vector3(2, -6, 0));
        KinematicsChain leftArm = Chain(new Vector3(-3, -22, 0), new Vector3(-3, -18, 0), new Vector3(-3, -14, 0), new Vector3(-3, -13, 0));
        KinematicsChain rightArm = Chain(new Vector3(3, -22, 0), new Vector3(3, -18, 0), new Vector3(3, -14, 0), new Vector3(3, -13, 0));

        // These chains are not linked to one another, unlike the full figure; the loop fails the
        // test if idling takes 200 steps or more.
        for (int steps = 0; IdleAnimation.Animate(new KinematicsChain(torso), leftLeg, rightLeg, leftPelvis, rightPelvis, null, null, leftArm, rightArm) == AnimationState.InProgress; steps++)
            Assert.True(steps < 200);
        Assert.True(AngleFromUp(torso) < 1f, "angle " + AngleFromUp(torso));
    }

    [Fact]
    public void RotateAroundSecondJoint_KeepsTheNewDirectionForLaterTurns()
    {
        Link link = Chain(Vector3.Zero, new Vector3(0, 4, 0)).LinkList[0];

        link.RotateAroundSecondJoint(MathHelper.ToRadians(90), Vector3.UnitZ);
        // A zero-angle turn must move nothing, so the second joint, which the 90-degree turn about
        // it kept still, must remain at (0, 4, 0) within 1e-5.
        link.RotateLinkAndItsChildren(0, Vector3.UnitZ);

        Assert.True((link.SecondJoint.WorldPosition - new Vector3(0, 4, 0)).Length() < 1e-5f);
    }

    [Fact]
    public void RotateAnimation_TurnsTheFigureToOneTargetAfterAnother()
    {
        KinematicsChain torso = Chain(new Vector3(0, -12, 0), new Vector3(0, -22, 0));
        KinematicsChain leftLeg = Chain(new Vector3(-2, -12, 0), new Vector3(-2, -6, 0), new Vector3(-2, 0, 0), new Vector3(-2, 0, 2));
        KinematicsChain rightLeg = Chain(new Vector3(2, -12, 0), new Vector3(2, -6, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 2));
        KinematicsChain leftPelvis = Chain(new Vector3(0, -12, 0), new Vector3(-2, -12, 0));
        KinematicsChain rightPelvis = Chain(new Vector3(0, -12, 0), new Vector3(2, -12, 0));
        // Each pelvis link gets its leg's root as a child, so turning a pelvis link with its
        // children carries that leg; the leg's ParentLink is left unset.
        leftPelvis.LinkList[0].ChildrenLinks.Add(leftLeg.LinkList[0]);
        rightPelvis.LinkList[0].ChildrenLinks.Add(rightLeg.LinkList[0]);
        // The right-to-left hip vector crossed with -Y: at the start (-4, 0, 0) x (0, -1, 0) = (0,
        // 0, 4), normalized to +Z, the way the toes point. It is recomputed on every frame.
        Func<Vector3> facing = () => Vector3.Normalize(Vector3.Cross(leftPelvis.LinkList[0].SecondJoint.WorldPosition - rightPelvis.LinkList[0].SecondJoint.WorldPosition, -Vector3.UnitY));

        // The chains are not reset between the two targets, so the left turn toward -X starts from
        // wherever the right turn toward +X left the figure.
        foreach ((Vector3 target, string leg) in new[] { (new Vector3(30, -10, 0), "right"), (new Vector3(-30, -10, 0), "left") })
        {
            for (int frames = 0; RotateAnimation.Animate(target, torso, leftLeg, rightLeg, leftPelvis, rightPelvis, facing(), leg) == AnimationState.InProgress; frames++)
                Assert.True(frames < 3000);

            // Only the horizontal direction counts: Y is zeroed before the angle with the facing
            // is taken.
            Vector3 toTarget = target - torso.LinkList[0].FirstJoint.WorldPosition;
            toTarget.Y = 0;
            float angle = MathHelper.ToDegrees((float)Math.Acos(Vector3.Dot(facing(), Vector3.Normalize(toTarget))));
            Assert.True(angle < 15f, leg + " turn ends " + angle + " degrees off the target");
            Assert.True((rightPelvis.LinkList[0].FirstJoint.WorldPosition - torso.LinkList[0].FirstJoint.WorldPosition).Length() < 1e-3f);
        }
    }

    [Fact]
    public void GetRootLink_ThrowsForAChainWithoutARootLink()
    {
        KinematicsChain chain = new KinematicsChain(new Link(Vector3.Zero, new Vector3(0, 4, 0), Vector3.Zero, new Vector3(0, 4, 0), LinkType.End));

        Assert.Throws<RootLinkDoesntExistException>(() => chain.GetRootLink());
    }

    [Fact]
    public void RotateLinkAndItsChildren_KeepsEachChildOnItsParent()
    {
        KinematicsChain chain = Chain(Vector3.Zero, new Vector3(0, 4, 0), new Vector3(0, 8, 0), new Vector3(0, 9, 0));
        Link root = chain.LinkList[0], middle = chain.LinkList[1], end = chain.LinkList[2];

        root.RotateLinkAndItsChildren(MathHelper.ToRadians(30), Vector3.UnitZ);
        // The middle link turns after the root already has, so a child is turned on a parent that
        // is no longer upright, and the end link must follow it.
        middle.RotateLinkAndItsChildren(MathHelper.ToRadians(45), Vector3.UnitX);

        Assert.True((middle.FirstJoint.WorldPosition - root.SecondJoint.WorldPosition).Length() < 1e-5f);
        Assert.True((end.FirstJoint.WorldPosition - middle.SecondJoint.WorldPosition).Length() < 1e-5f);
        Assert.Equal(4f, middle.GetLength(), 1e-4f);
        Assert.Equal(1f, end.GetLength(), 1e-4f);
    }
}
