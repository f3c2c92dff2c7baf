/*
 * Drives the whole program through its entry point. Run swaps standard input for the given key
 * lines, one printed frame per line read, captures standard output, and parses every printed line
 * into a Frame of named bounding boxes and legend labels. The tests then compare frames to check
 * the ball's 0.4-unit moves per key, how the figure answers in passive and active mode, and what
 * the legend, reset and escape keys do.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ARKineMan.AugmentedReality;
using Microsoft.Xna.Framework;
using Xunit;

/// <summary>
/// Runs the program as it starts, with the given key lines as standard input, and reads the frames
/// it prints.
/// </summary>
public class ProgramTests
{
    class Frame
    {
        public Dictionary<string, (Vector3 Min, Vector3 Max)> Boxes = new Dictionary<string, (Vector3, Vector3)>();
        public List<string> Labels = new List<string>();

        public Vector3 Centre(string node) { return (Boxes[node].Min + Boxes[node].Max) / 2; }
    }

    /// <summary>
    /// Group 1 is the node name and groups 2 to 7 the min and max corners; group 0 is the whole
    /// match.
    /// </summary>
    static readonly Regex BoxPattern = new Regex(@"^(\w+) \((.+), (.+), (.+)\)-\((.+), (.+), (.+)\)$");
    static readonly Vector3 BallStart = new Vector3(40, 26, 10);

    static List<Frame> Run(params string[] keyLines)
    {
        // The console streams are restored in finally, so a run that throws cannot leave later
        // tests reading the fake input or writing into this buffer.
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        StringWriter printed = new StringWriter();
        try
        {
            Console.SetIn(new StringReader(string.Join("\n", keyLines) + "\n"));
            Console.SetOut(printed);
            typeof(Game1).Assembly.EntryPoint.Invoke(null, null);
        }
        finally
        {
            Console.SetIn(input);
            Console.SetOut(output);
        }

        List<Frame> frames = new List<Frame>();
        foreach (string line in printed.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = line.Split(" | ");
            // Frames must be numbered from 1 without gaps.
            Assert.Equal("frame " + (frames.Count + 1), parts[0]);
            Frame frame = new Frame();
            foreach (string part in parts.Skip(1))
            {
                if (part.StartsWith("label "))
                {
                    // Keeps what lies between the character after "label " and the last character,
                    // dropping those two.
                    frame.Labels.Add(part.Substring(7, part.Length - 8));
                    continue;
                }
                // A part that does not match the pattern makes this parse throw, which fails the
                // test.
                float[] n = BoxPattern.Match(part).Groups.Values.Skip(2).Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
                frame.Boxes[BoxPattern.Match(part).Groups[1].Value] = (new Vector3(n[0], n[1], n[2]), new Vector3(n[3], n[4], n[5]));
            }
            frames.Add(frame);
        }
        return frames;
    }

    static string[] Lines(string keys, int count) { return Enumerable.Repeat(keys, count).ToArray(); }

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).Length() < 0.01f, "expected " + expected + ", got " + actual);
    }

    /// <summary>
    /// Axis-aligned boxes overlap, touching included, when their ranges overlap on all three axes.
    /// </summary>
    static bool Overlap((Vector3 Min, Vector3 Max) a, (Vector3 Min, Vector3 Max) b)
    {
        return a.Min.X <= b.Max.X && b.Min.X <= a.Max.X && a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y && a.Min.Z <= b.Max.Z && b.Min.Z <= a.Max.Z;
    }

    [Fact]
    public void Start_ShowsTheBoardTheBallTheFigureAndTheLegend()
    {
        Frame first = Run("").Single();

        Assert.Equal(new[] { "Ground", "Human", "Sphere" }, first.Boxes.Keys.OrderBy(name => name));
        // The ball's box spans 1.5 each way around BallStart.
        AssertNear(BallStart - new Vector3(1.5f, 1.5f, 1.5f), first.Boxes["Sphere"].Min);
        AssertNear(BallStart + new Vector3(1.5f, 1.5f, 1.5f), first.Boxes["Sphere"].Max);
        Assert.Equal(8, first.Labels.Count);
        Assert.Equal("Mode: Passive", first.Labels.Last());
    }

    [Fact]
    public void ArrowsAndWS_MoveTheBallAlongTheBoardAxes()
    {
        List<Frame> frames = Run("", "Up", "Down", "Right", "Left", "W", "S");
        Vector3[] steps = { Vector3.UnitY, -Vector3.UnitY, Vector3.UnitX, -Vector3.UnitX, Vector3.UnitZ, -Vector3.UnitZ };

        for (int i = 0; i < steps.Length; i++)
            AssertNear(steps[i] * 0.4f, frames[i + 1].Centre("Sphere") - frames[i].Centre("Sphere"));
        Assert.All(frames, frame => Assert.Equal(frames[0].Boxes["Human"], frame.Boxes["Human"]));
    }

    [Fact]
    public void Space_SendsTheFigureToTheBallAndBackToIdle()
    {
        List<Frame> frames = Run(new[] { "", "Space" }.Concat(Lines("Up", 20)).Concat(Lines("", 1000)).ToArray());

        Assert.NotEqual(frames[1].Boxes["Human"], frames[2].Boxes["Human"]);
        // The 20 Up lines come while the figure goes for the ball and leave the ball at its start.
        Assert.All(frames, frame => AssertNear(BallStart, frame.Centre("Sphere")));
        Assert.Contains(frames, frame => Overlap(frame.Boxes["Human"], frame.Boxes["Sphere"]));
        // An unchanged figure box over the last 50 frames is taken as being back at idle.
        Assert.All(frames.Skip(frames.Count - 50), frame => Assert.Equal(frames.Last().Boxes["Human"], frame.Boxes["Human"]));
    }

    [Fact]
    public void I_SwitchesToActiveModeWhereTheFigureFollowsTheBall()
    {
        List<Frame> frames = Run(new[] { "I" }.Concat(Lines("Left", 30)).Concat(Lines("", 40)).Append("I").ToArray());

        Assert.Equal("Mode: Active", frames[0].Labels.Last());
        for (int i = 1; i <= 30; i++)
        {
            AssertNear(-Vector3.UnitX * 0.4f, frames[i].Centre("Sphere") - frames[i - 1].Centre("Sphere"));
            // In active mode the figure's box changes on every frame the ball moves.
            Assert.NotEqual(frames[i - 1].Boxes["Human"], frames[i].Boxes["Human"]);
        }
        // Frames 69 and 70 follow blank lines, and frame 71 the second I.
        Assert.Equal("Mode: Active", frames[69].Labels.Last());
        Assert.Equal("Mode: Passive", frames[71].Labels.Last());
    }

    [Fact]
    public void L_HidesTheLegendAndShowsItAgain()
    {
        List<Frame> frames = Run(new[] { "L" }.Concat(Lines("", 70)).Append("L").ToArray());

        Assert.Empty(frames[0].Labels);
        Assert.Empty(frames[70].Labels);
        Assert.Equal(8, frames[71].Labels.Count);
        Assert.Equal("Mode: Passive", frames[71].Labels.Last());
    }

    [Fact]
    public void R_PutsBallFigureAndLegendBack()
    {
        List<Frame> frames = Run(new[] { "", "I" }.Concat(Lines("Up", 30)).Append("L").Concat(Lines("", 70)).Append("R").ToArray());
        Frame reset = frames.Last();

        // frames[^2] follows the last blank line, while the legend is still hidden, so R must
        // bring it back.
        Assert.Empty(frames[^2].Labels);
        AssertNear(BallStart, reset.Centre("Sphere"));
        Assert.Equal(frames[0].Boxes["Human"], reset.Boxes["Human"]);
        Assert.Equal(8, reset.Labels.Count);
        Assert.Equal("Mode: Passive", reset.Labels.Last());
    }

    [Fact]
    public void Escape_EndsTheRunBeforeTheInputEnds()
    {
        // Only the blank line and Escape give frames; the Up and final blank lines produce none.
        Assert.Equal(2, Run("", "Escape", "Up", "").Count);
    }
}
