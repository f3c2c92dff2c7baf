// Stand-in for GoblinXNA's scene graph. Each update takes a frame from the capture devices, lets the
// marker tracker process it and works out every node's WorldTransformation down the tree. Nothing is
// rendered: each drawn frame writes one line to standard output, with the frame number, each
// geometry node's name and the world-space box its model covers, and the labels of the shown panels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.Xna.Framework;
using GoblinXNA.Device.Capture;
using GoblinXNA.Device.Vision;
using GoblinXNA.Graphics;
using GoblinXNA.Physics;
using GoblinXNA.Physics.Newton1;
using GoblinXNA.UI.UI2D;
using GoblinXNA.UI.UI3D;

namespace GoblinXNA.SceneGraph
{
    public class Node
    {
        public string Name { get; }
        public Matrix WorldTransformation { get; internal set; }

        public Node(string name)
        {
            Name = name;
        }

        internal virtual void UpdateWorldTransformation(Matrix parentWorld) { WorldTransformation = parentWorld; }

        internal virtual void Describe(StringBuilder line) { }
    }

    public class BranchNode : Node
    {
        private readonly List<Node> _children = new List<Node>();

        public BranchNode(string name) : base(name)
        { }

        public void AddChild(Node node) { _children.Add(node); }
        public void RemoveChild(Node node) { _children.Remove(node); }

        internal override void UpdateWorldTransformation(Matrix parentWorld)
        {
            ComputeWorldTransformation(parentWorld);
            foreach (Node child in _children)
                child.UpdateWorldTransformation(WorldTransformation);
        }

        protected virtual void ComputeWorldTransformation(Matrix parentWorld) { WorldTransformation = parentWorld; }

        internal override void Describe(StringBuilder line)
        {
            foreach (Node child in _children)
                child.Describe(line);
        }
    }

    public class LightNode : Node
    {
        public LightSource LightSource { get; set; }

        public LightNode() : base("")
        { }
    }

    /// <summary>
    /// Its own transform is scale, then pre-translation, rotation and (post-)translation, applied
    /// before its parent's.
    /// </summary>
    public class TransformNode : BranchNode
    {
        private readonly Vector3 _preTranslation;
        private readonly Quaternion _rotation;
        private readonly Vector3 _scale;

        public Vector3 Translation { get; set; }

        public TransformNode() : this("", Vector3.Zero, Vector3.Zero, Quaternion.Identity, Vector3.One)
        { }

        public TransformNode(string name, Vector3 preTranslation, Vector3 postTranslation, Quaternion rotation, Vector3 scale) : base(name)
        {
            _preTranslation = preTranslation;
            Translation = postTranslation;
            _rotation = rotation;
            _scale = scale;
        }

        protected override void ComputeWorldTransformation(Matrix parentWorld)
        {
            WorldTransformation = Matrix.CreateScale(_scale) * Matrix.CreateTranslation(_preTranslation) *
                Matrix.CreateFromQuaternion(_rotation) * Matrix.CreateTranslation(Translation) * parentWorld;
        }
    }

    /// <summary>
    /// Follows the pose the tracker reports for its marker array; keeps the last one while the
    /// array is not found.
    /// </summary>
    public class MarkerNode : BranchNode
    {
        private readonly IMarkerTracker _tracker;
        private readonly string _markerConfigFile;

        public MarkerNode(IMarkerTracker tracker, string markerConfigFile) : base(markerConfigFile)
        {
            DataFile.Load(markerConfigFile);
            _tracker = tracker;
            _markerConfigFile = markerConfigFile;
        }

        protected override void ComputeWorldTransformation(Matrix parentWorld)
        {
            if (_tracker.FindMarker(_markerConfigFile, out Matrix pose))
                WorldTransformation = pose * parentWorld;
        }
    }

    public class GeometryNode : Node
    {
        public PrimitiveModel Model { get; set; }
        public Material Material { get; set; }
        public bool IsOccluder { get; set; }
        public bool AddToPhysicsEngine { get; set; }
        public PhysicsProperties Physics { get; } = new PhysicsProperties();

        public GeometryNode(string name) : base(name)
        { }

        /// <summary>
        /// Writes " | name (min x, y, z)-(max x, y, z)": the world-space box around the model's
        /// box.
        /// </summary>
        internal override void Describe(StringBuilder line)
        {
            Model.GetBounds(out Vector3 min, out Vector3 max);
            Vector3[] worldCorners = new Vector3[8];
            for (int corner = 0; corner < 8; corner++)
                worldCorners[corner] = Vector3.Transform(new Vector3((corner & 1) == 0 ? min.X : max.X, (corner & 2) == 0 ? min.Y : max.Y,
                    (corner & 4) == 0 ? min.Z : max.Z), WorldTransformation);
            PrimitiveModel.BoxAround(worldCorners, out Vector3 worldMin, out Vector3 worldMax);
            line.Append(" | ").Append(Name).Append(' ').Append(Format(worldMin)).Append('-').Append(Format(worldMax));
        }

        private static string Format(Vector3 v)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", v.X, v.Y, v.Z);
        }
    }

    public class Scene : DrawableGameComponent
    {
        private readonly List<IVideoCapture> _videoCaptures = new List<IVideoCapture>();
        private readonly Queue<TimeSpan> _drawTimes = new Queue<TimeSpan>();
        private int _frameNumber;

        public BranchNode RootNode { get; } = new BranchNode("Root");
        public NewtonPhysics PhysicsEngine { get; set; }
        public IMarkerTracker MarkerTracker { get; set; }
        public UIRenderer UIRenderer { get; } = new UIRenderer();
        public bool ShowCameraImage { get; set; }
        public bool PreferPerPixelLighting { get; set; }
        public bool EnableShadowMapping { get; set; }

        /// <summary>
        /// The number of frames drawn in the last second of game time.
        /// </summary>
        public int FPS { get { return _drawTimes.Count; } }

        /// <summary>
        /// Registers with the game, so the game's Update and Draw reach the scene.
        /// </summary>
        public Scene(Game game) : base(game)
        {
            game.Components.Add(this);
        }

        public void AddVideoCaptureDevice(IVideoCapture videoCapture) { _videoCaptures.Add(videoCapture); }

        public override void Update(GameTime gameTime)
        {
            foreach (IVideoCapture videoCapture in _videoCaptures)
                MarkerTracker?.ProcessImage(videoCapture.GetImage());
            RootNode.UpdateWorldTransformation(Matrix.Identity);
        }

        public override void Draw(GameTime gameTime)
        {
            _drawTimes.Enqueue(gameTime.TotalGameTime);
            while (_drawTimes.Peek() <= gameTime.TotalGameTime - TimeSpan.FromSeconds(1))
                _drawTimes.Dequeue();

            StringBuilder line = new StringBuilder("frame ").Append(++_frameNumber);
            RootNode.Describe(line);
            foreach (G2DComponent component in UIRenderer.Components)
            {
                if (component is G2DPanel panel)
                    foreach (G2DComponent child in panel.Children)
                        if (child is G2DLabel label)
                            line.Append(" | label \"").Append(label.Text).Append('"');
            }
            Console.WriteLine(line);
        }
    }
}
