using System;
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
        for (int frame = 0; frame < 1000; frame++)
        {
            human.Update(target);
            observe(human.GetVerticesPositionColor());
            if (HumanInverseKinematicsSystem._reached && HumanInverseKinematicsSystem._inIdlePosition)
                return;
        }
        Assert.Fail("The figure did not reach " + target + " and come back to idle within 1000 updates.");
    }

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
    [InlineData(40f, -10f, 26f, LeftHand)]  // turn, walk to it, then bow
    public void Update_BringsTheChosenHandToTheTarget(float x, float y, float z, int hand)
    {
        Vector3 target = new Vector3(x, y, z);
        float closest = float.MaxValue;

        UpdateUntilDone(MakeHuman(), target, points => closest = Math.Min(closest, (points[hand].Position - target).Length()));

        Assert.True(closest < 0.3f, "closest " + closest);
    }

    [Fact]
    public void Update_JumpsForAHighTargetAndLandsAtTheStartHeight()
    {
        HumanInverseKinematicsSystem human = MakeHuman();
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

        UpdateUntilDone(human, new Vector3(100, -10, 0), points => Assert.Equal(before, points));
    }

    [Fact]
    public void GrabThePoint_MovesTheRightHandTowardThePoint()
    {
        HumanInverseKinematicsSystem human = MakeHuman();
        Vector3 point = new Vector3(5, -15, 5);
        float before = (human.GetVerticesPositionColor()[RightHand].Position - point).Length();

        human.GrabThePoint(point);

        Assert.True((human.GetVerticesPositionColor()[RightHand].Position - point).Length() < before);
    }

    [Fact]
    public void Draw_RunsOnTheDevice()
    {
        GraphicsDeviceManager manager = new GraphicsDeviceManager(new Game());
        HumanInverseKinematicsSystem human = MakeHuman();
        human.Initialize(manager.GraphicsDevice, manager);
        TestingPoint testingPoint = new TestingPoint(new Vector3(1, 2, 3));
        testingPoint.InitializeGraphics(manager.GraphicsDevice, manager);

        human.Draw(Matrix.Identity, Matrix.Identity);
        testingPoint.Draw(Matrix.Identity, Matrix.Identity);
    }

    [Fact]
    public void KineAnimaSys_BowsThreeDegreesAStepAndRisesBack()
    {
        Link torso = new Link(new Vector3(0, -12, 0), new Vector3(0, -22, 0), Vector3.Zero, new Vector3(0, -10, 0), LinkType.Root);
        KinematicsChain leftPelvis = new KinematicsChain(new Link(new Vector3(0, -12, 0), new Vector3(-2, -12, 0), Vector3.Zero, new Vector3(-2, 0, 0), LinkType.Root));
        KinematicsChain rightPelvis = new KinematicsChain(new Link(new Vector3(0, -12, 0), new Vector3(2, -12, 0), Vector3.Zero, new Vector3(2, 0, 0), LinkType.Root));
        KinematicsChain empty = new KinematicsChain();
        KineAnimaSys animationSystem = new KineAnimaSys(empty, empty, new KinematicsChain(torso), empty, empty, empty, leftPelvis, rightPelvis);

        Assert.Equal(AnimationState.NoAnimation, animationSystem.Animate());
        Assert.Equal(new Vector3(0, -22, 0), torso.SecondJoint.WorldPosition);

        animationSystem.SetAnimationType(AnimationType.BowRightHand);
        int steps = 0;
        while (animationSystem.Animate() == AnimationState.InProgress)
            Assert.Equal(3f * ++steps, AngleFromUp(torso), 0.01f);
        Assert.True(AngleFromUp(torso) > 100f);

        animationSystem.SetAnimationType(AnimationType.Rise);
        for (steps = 0; animationSystem.Animate() == AnimationState.InProgress; steps++)
            Assert.True(steps < 100);
        Assert.True(AngleFromUp(torso) < 0.5f);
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
        Link root = new Link(Vector3.Zero, new Vector3(0, 4, 0), Vector3.Zero, new Vector3(0, 4, 0), LinkType.Root);
        Link middle = new Link(new Vector3(0, 4, 0), new Vector3(0, 8, 0), Vector3.Zero, new Vector3(0, 4, 0), LinkType.Link);
        Link end = new Link(new Vector3(0, 8, 0), new Vector3(0, 9, 0), Vector3.Zero, new Vector3(0, 1, 0), LinkType.End);
        root.ChildrenLinks.Add(middle);
        middle.ChildrenLinks.Add(end);

        root.RotateLinkAndItsChildren(MathHelper.ToRadians(30), Vector3.UnitZ);
        middle.RotateLinkAndItsChildren(MathHelper.ToRadians(45), Vector3.UnitX);

        Assert.True((middle.FirstJoint.WorldPosition - root.SecondJoint.WorldPosition).Length() < 1e-5f);
        Assert.True((end.FirstJoint.WorldPosition - middle.SecondJoint.WorldPosition).Length() < 1e-5f);
        Assert.Equal(4f, middle.GetLength(), 1e-4f);
        Assert.Equal(1f, end.GetLength(), 1e-4f);
    }
}
