/*
 * Builds an augmented-reality scene in which a camera-tracked ground marker carries a grey ground
 * box, a green sphere and a human mesh whose limbs are posed by a HumanInverseKinematicsSystem
 * reaching toward the sphere. Initialize sets up the video capture and tracker, lights, objects,
 * ground and the 2D legend, in that order. Each Update reads the keyboard, steps the IK system
 * toward the sphere's world position when animation is allowed, and then rebuilds the human mesh
 * from the IK vertices. Control is shared through _workMode, _canAnimate, the _oldKey debounce and
 * the static flags HumanInverseKinematicsSystem._reached and _inIdlePosition.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GoblinXNA;
using GoblinXNA.SceneGraph;
using GoblinXNA.Graphics;
using GoblinXNA.Graphics.Geometry;
using GoblinXNA.Device.Generic;
using GoblinXNA.Device.Capture;
using GoblinXNA.Device.Vision;
using GoblinXNA.Device.Vision.Marker;
using GoblinXNA.Physics;
using GoblinXNA.Physics.Newton1;
using GoblinXNA.UI;
using GoblinXNA.UI.UI2D;
using GoblinXNA.UI.UI3D;
using Microsoft.Xna.Framework.Input;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using ARKineMan.GoblinXNADataConverter;
using GoblinXNA.GoblinEnums;
#endregion
namespace ARKineMan.AugmentedReality
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        //parameters
        private const int _windowWidth = 1024,
                          _windowHeight = 700;

        //XNA stuff
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Loaded in CreateGUI and kept so the mode label can be rebuilt with the same font when
        /// the mode changes.
        /// </summary>
        SpriteFont _uiFont;
        Scene scene;

        //UI
        G2DPanel _guiPanel;
        /// <summary>
        /// Legend entries. Only _labelSelectedMode is replaced after creation, each time the mode
        /// toggles.
        /// </summary>
        G2DLabel _labelSelectedMode,_labelMode, _labelReset, _labelSpace, _labelBallMovementXaxis,
                 _labelBallMovementYaxis, _labelBallHeight, _labelLegend;
        
        //markers
        MarkerNode _groundMarkerNode,toolbarMarkerNode;
        
        //actual objects
        GeometryNode boxNode;
        /// <summary>
        /// The IK target. Update reads its world translation, and ResetAll replaces it and its
        /// transform node.
        /// </summary>
        GeometryNode _sphereNode;
        /// <summary>
        /// Moved by the arrow keys and W/S, so its translation is the target offset in the ground
        /// marker's frame.
        /// </summary>
        TransformNode _sphereTransNode;
        
        //human stuff
        TransformNode _transformationHumanNode;
        /// <summary>
        /// Rebuilt by ResetAll through CreateHumanInverseKinematicsSystem. Its vertices feed the
        /// human mesh on every Update.
        /// </summary>
        HumanInverseKinematicsSystem _humanIKSystem;
        /// <summary>
        /// Its Model is replaced on every Update by UpdateHumanPosition.
        /// </summary>
        GeometryNode _humanGeometryNode;
       
        //single vars
        //tracking vars
        Keys _oldKey = Keys.OemTilde;
        /// <summary>
        /// Counts Update calls since the last _oldKey reset. It is not restarted on a key press.
        /// </summary>
        int _oldKeyIterator = 0;
        bool _showLegend = true;
        /// <summary>
        /// Passive animates only after Space. Active sends the sphere position to the IK system on
        /// every Update.
        /// </summary>
        enum WorkMode { Passive, Active};
        //general-app vars
        WorkMode _workMode = WorkMode.Passive;
        /// <summary>
        /// Set by Space (Passive) or by switching to Active. Update clears it once the target is
        /// reached and the human is idle again.
        /// </summary>
        bool _canAnimate = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public Game1()
        {
            // The back buffer is 1024x700. The legend panel's x of 724 in CreateGUI is placed
            // against this width.
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            
            graphics.PreferredBackBufferHeight = _windowHeight;
            graphics.PreferredBackBufferWidth = _windowWidth;
            graphics.ApplyChanges();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Runs before anything else, because later steps build device resources through
            // State.Device.
            State.InitGoblin(graphics, Content, "");

            scene = new Scene(this);
            scene.PhysicsEngine = new NewtonPhysics();

            // Set before SetupMarkerTracking assigns the tracker to the scene.
            State.ThreadOption = (ushort)ThreadOptions.MarkerTracking;
            
            // Must precede CreateObjects, which builds the ground MarkerNode from
            // scene.MarkerTracker.
            SetupMarkerTracking();
            CreateLights();
            // Creates _groundMarkerNode, which CreateGround attaches to next. Swapping these two
            // calls would hit a null reference.
            CreateObjects();
            CreateGround();
            CreateGUI();
      
            scene.PreferPerPixelLighting = true;
            scene.EnableShadowMapping = true;

            State.ShowFPS = true;
            base.Initialize();
        }

        private void CreateLights()
        {
            // A single directional light shining along (-1, -1, -1), which gives the shadow
            // mapping enabled in Initialize a direction.
            LightSource lightSource = new LightSource();
            lightSource.Direction = new Vector3(-1, -1, -1);
            lightSource.Diffuse = Color.White.ToVector4();
            lightSource.Specular = new Vector4(0.6f, 0.6f, 0.6f, 1);

            LightNode lightNode = new LightNode();
            lightNode.LightSource = lightSource;

            scene.RootNode.AddChild(lightNode);
        }

        private void SetupMarkerTracking()
        {
            IVideoCapture videoCapture = new DirectShowCapture();
            // Opens capture device 0 at 30 Hz, 640x480, 24-bit RGB. The tracker below is sized
            // from this device's Width and Height, so capture must be initialised first.
            videoCapture.InitVideoCapture(0, FrameRate._30Hz, Resolution._640x480, ImageFormat.R8G8B8_24, false);
            scene.AddVideoCaptureDevice(videoCapture);
            ALVARMarkerTracker tracker = new ALVARMarkerTracker();
            tracker.MaxMarkerError = 0.02f;
            
            // Uses the camera calibration file "calib.xml" from the content directory.
            tracker.InitTracker(videoCapture.Width, videoCapture.Height, "calib.xml", 9.0);
            scene.MarkerTracker = tracker;
                
            scene.ShowCameraImage = true;
        }
        private void CreateGround()
        {
            GeometryNode groundNode = new GeometryNode("Ground");
            // The ground is 95 by 59 units and 0.1 thick in Z, so Z is the height above the board.
            // The sphere's start of Z = 10 sits above it.
            groundNode.Model = new Box(95.0f, 59.0f, 0.1f);
            groundNode.IsOccluder = true;
            groundNode.Model.ReceiveShadows = true;
            Material mat = new Material();
            mat.Diffuse = Color.Gray.ToVector4();
            mat.Specular = Color.White.ToVector4();
            mat.SpecularPower = 20;

            groundNode.Material = mat;
            
            // Attached under the ground marker so the box moves with the tracked board.
            _groundMarkerNode.AddChild(groundNode);
        }
        private void CreateObjects()
        {
            _sphereNode = new GeometryNode("Sphere");
            // Radius 1.5 with 20 slices and 20 stacks.
            _sphereNode.Model = new Sphere(1.5f,20,20);
            _sphereNode.AddToPhysicsEngine = true;
            _sphereNode.Physics.Shape = ShapeType.Sphere;
            _sphereNode.Model.CastShadows = true;
            _sphereNode.Model.ReceiveShadows = true;
            
            // Node whose transform follows the marker layout described in "ALVARGroundArray.xml".
            // The sphere, ground and human all hang under it.
            _groundMarkerNode = new MarkerNode(scene.MarkerTracker, "ALVARGroundArray.xml");
            _sphereTransNode = new TransformNode();
            // Start position in the marker frame. ResetAll restores the same value.
            _sphereTransNode.Translation = new Vector3(40f, 26f, 10f);
            Material mat = new Material();
            mat.Diffuse = new Vector4(0, 0.5f, 0, 1);
            mat.Specular = Color.White.ToVector4();
            mat.SpecularPower = 10;
            this._sphereNode.Material = mat;
           
            //transform node is used for positioning
            //add marked node to scene graph
            scene.RootNode.AddChild(_groundMarkerNode);
            _groundMarkerNode.AddChild(_sphereTransNode);
            _sphereTransNode.AddChild(_sphereNode);

            // Needs _groundMarkerNode, created above, to attach the human to.
            CreateHumanInverseKinematicsSystem();
        }

        private void CreateGUI()
        {
            
            _guiPanel = new G2DPanel();
            _guiPanel.Transparency = 0.7f;
            // x 724 plus width 290 ends at 1014, leaving 10 px before the 1024-wide window edge.
            _guiPanel.Bounds = new Rectangle(724, 10, 290, 250);
            _guiPanel.Border = BorderFactory.DoubleLine;

            // CreateGUI runs again on L and R. ContentManager returns the cached font for the same
            // asset name.
            _uiFont = Content.Load<SpriteFont>("UIFont");

            _labelMode = new G2DLabel("I - Choose mode");
            _labelMode.Bounds = new Rectangle(10,10,10,10);
            _labelMode.TextFont = _uiFont;
            _labelMode.HorizontalAlignment = HorizontalAlignment.Left;

            _labelReset = new G2DLabel("R - Reset scene");
            _labelReset.Bounds = new Rectangle(10, 30, 10, 10);
            _labelReset.TextFont = _uiFont;
            _labelReset.HorizontalAlignment = HorizontalAlignment.Left;

            _labelSpace = new G2DLabel("Space - Animate in passive mode");
            _labelSpace.Bounds = new Rectangle(10, 50, 10, 10);
            _labelSpace.TextFont = _uiFont;
            _labelSpace.HorizontalAlignment = HorizontalAlignment.Left;

            _labelBallMovementXaxis = new G2DLabel("Up/Down - Ball movement, X axis");
            _labelBallMovementXaxis.Bounds = new Rectangle(10, 70, 10, 10);
            _labelBallMovementXaxis.TextFont = _uiFont;
            _labelBallMovementXaxis.HorizontalAlignment = HorizontalAlignment.Left;
            
            _labelBallMovementYaxis = new G2DLabel("Left/Right - Ball movement, Y axis");
            _labelBallMovementYaxis.Bounds = new Rectangle(10, 90, 10, 10);
            _labelBallMovementYaxis.TextFont = _uiFont;
            _labelBallMovementYaxis.HorizontalAlignment = HorizontalAlignment.Left;
            
            _labelBallHeight = new G2DLabel("W/S - Ball movement, Z axis");
            _labelBallHeight.Bounds = new Rectangle(10, 110, 10, 10);
            _labelBallHeight.TextFont = _uiFont;
            _labelBallHeight.HorizontalAlignment = HorizontalAlignment.Left;
            
            _labelLegend = new G2DLabel("L - Legend on/off");
            _labelLegend.Bounds = new Rectangle(10, 130, 10, 10);
            _labelLegend.TextFont = _uiFont;
            _labelLegend.HorizontalAlignment = HorizontalAlignment.Left;

            // Reads _workMode, so a rebuilt legend shows the current mode.
            _labelSelectedMode = new G2DLabel("Mode: " + _workMode.ToString());
            _labelSelectedMode.Bounds = new Rectangle(10, 190, 10, 10);
            _labelSelectedMode.TextFont = _uiFont;
            _labelSelectedMode.HorizontalAlignment = HorizontalAlignment.Left;

            _guiPanel.AddChild(_labelMode);
            _guiPanel.AddChild(_labelSpace);
            _guiPanel.AddChild(_labelReset);
            _guiPanel.AddChild(_labelBallMovementXaxis);
            _guiPanel.AddChild(_labelBallMovementYaxis);
            _guiPanel.AddChild(_labelBallHeight);
            _guiPanel.AddChild(_labelLegend);
            _guiPanel.AddChild(_labelSelectedMode);


            // HandleUserInput and ResetAll remove this same panel instance before dropping the
            // reference.
            scene.UIRenderer.Add2DComponent(_guiPanel);
        }

        private void CreateHumanInverseKinematicsSystem()
        {
            // Initialize must run before MakeHumanSkelet and before vertices are read from the
            // system.
            _humanIKSystem = new HumanInverseKinematicsSystem();
            _humanIKSystem.Initialize(GraphicsDevice, graphics);
            _humanIKSystem.MakeHumanSkelet();
            //human body model and node
            CustomMesh humanMesh = new CustomMesh();
            humanMesh.VertexDeclaration = new VertexDeclaration(State.Device,
                                  VertexPositionNormal.VertexElements);
            // Converts the IK system's position-color vertices into position-normal vertices for
            // the Goblin mesh.
            VertexPositionNormal[] xnaVertices = XNA2GoblinDataConverter.ConvertToVertexPositionNormal(_humanIKSystem.GetVerticesPositionColor());
            humanMesh.VertexBuffer = new VertexBuffer(State.Device, VertexPositionNormal.SizeInBytes *
                                       xnaVertices.Length,
                                        BufferUsage.None);
            humanMesh.VertexBuffer.SetData(xnaVertices);
            // Counts are fixed: 432 indices make 144 primitives of three indices each (432 / 3 =
            // 144).
            humanMesh.NumberOfVertices = 432;
            humanMesh.NumberOfPrimitives = 144;
            humanMesh.SizeInBytes = VertexPositionNormal.SizeInBytes;
            
            // Create the index buffer
            humanMesh.IndexBuffer = new IndexBuffer(State.Device, typeof(short),
                432, BufferUsage.None);
            // The index list comes from the converter, not from the IK system.
            humanMesh.IndexBuffer.SetData(XNA2GoblinDataConverter.GetIndices());
            Material mat = new Material();
            mat.Diffuse = new Vector4(0, 0.5f, 0, 1);
            mat.Specular = Color.White.ToVector4();
            mat.SpecularPower = 10;
            
            this._humanGeometryNode = new GeometryNode("Human");
            this._humanGeometryNode.Model = new PrimitiveModel(humanMesh);
            this._humanGeometryNode.Material = mat;
            
            // The human is offset by (0, 0, 2) in the marker frame, with identity rotation and
            // unit scale.
            _transformationHumanNode = new TransformNode("",Vector3.Zero,
                new Vector3(0.0f, 0f, 2.0f), Quaternion.Identity, new Vector3(1.0f, 1f, 1f));
                
            this._transformationHumanNode.AddChild(_humanGeometryNode);
            // The human joins the ground marker, so its pose and the sphere's share one frame.
            this._groundMarkerNode.AddChild(this._transformationHumanNode);

        

        }
        /// <summary>
        /// Rebuilds the mesh with new vertex and index buffers from the IK system's current
        /// vertices. It runs on every Update whether or not the IK system moved, and gameTime is
        /// unused.
        /// </summary>
        private void UpdateHumanPosition(GameTime gameTime)
        {
            CustomMesh humanMesh = new CustomMesh();
            humanMesh.VertexDeclaration = new VertexDeclaration(State.Device,
                                  VertexPositionNormal.VertexElements);
            VertexPositionNormal[] xnaVertices = XNA2GoblinDataConverter.ConvertToVertexPositionNormal(_humanIKSystem.GetVerticesPositionColor());
            humanMesh.VertexBuffer = new VertexBuffer(State.Device, VertexPositionNormal.SizeInBytes *
                                       xnaVertices.Length,
                                        BufferUsage.None);
            humanMesh.VertexBuffer.SetData(xnaVertices);
            humanMesh.NumberOfVertices = 432;
            humanMesh.NumberOfPrimitives = 144;
            humanMesh.SizeInBytes = VertexPositionNormal.SizeInBytes;

            // Create the index buffer
            humanMesh.IndexBuffer = new IndexBuffer(State.Device, typeof(short),
                432, BufferUsage.None);
            humanMesh.IndexBuffer.SetData(XNA2GoblinDataConverter.GetIndices());
            
            // The last frame's model is released with its buffers before the new one takes its place.
            this._humanGeometryNode.Model.Dispose();
            this._humanGeometryNode.Model = new PrimitiveModel(humanMesh);
        }
        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Releases assets loaded through Content, such as the UI font.
            Content.Unload();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Input is handled first so that sphere moves and mode changes affect this frame's IK
            // step.
            HandleUserInput();
            //handle inverse kinematics system
            if (_canAnimate || _workMode == WorkMode.Active)
                _humanIKSystem.Update(new Vector3(_sphereNode.WorldTransformation.M41, -_sphereNode.WorldTransformation.M43,
                    _sphereNode.WorldTransformation.M42));
            // Runs even when the IK system was not updated, so the mesh always matches its last
            // pose.
            UpdateHumanPosition(gameTime);
            //stop animation, after human IK system is updated completely
            if (HumanInverseKinematicsSystem._reached && _canAnimate == true && HumanInverseKinematicsSystem._inIdlePosition == true)
                _canAnimate = false;
            //refresh controll-keys after x iterations - Fixes free-key problem
            _oldKeyIterator++;            
            // With scene.FPS at 30, _oldKey is cleared on the 31st Update. A held toggle key then
            // fires again. Because the counter runs freely, the clear may come right after the
            // press.
            if (_oldKeyIterator > scene.FPS)
            {
                _oldKey = Keys.OemTilde;
                _oldKeyIterator = 0;
            }


            // Lets the base Game update its components, which include the Goblin scene.
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Drawing is left to the base Game and its components.
            base.Draw(gameTime);
        }

        /// <summary>
        /// Handle user input
        /// </summary>
        private void HandleUserInput()
        {
            KeyboardState keyboardState = Keyboard.GetState();

            // Escape exits at once. The rest of this method still runs for this frame.
            if (keyboardState.IsKeyDown(Keys.Escape))          
                this.Exit();
            //handle object movement
            const float movementDistanceDelta = 0.4f;
            // The sphere can move in Passive mode while idle, at any time in Active mode, or
            // during a Passive animation once the target has been reached. Keys add up, so W plus
            // Up moves diagonally 0.4 on each axis per Update.
            if ((_workMode == WorkMode.Passive && _canAnimate == false) || _workMode == WorkMode.Active ||
                (HumanInverseKinematicsSystem._reached && _canAnimate))
            {
                if (keyboardState.IsKeyDown(Keys.W))
                {
                    _sphereTransNode.Translation += new Vector3(0, 0, 1) * movementDistanceDelta;
                    _oldKey = Keys.W;
                    // Clearing _reached makes the IK system chase the new position and keeps the
                    // animation-stop test in Update from firing.
                    HumanInverseKinematicsSystem._reached = false;
                }
                if (keyboardState.IsKeyDown(Keys.S))
                {
                    _sphereTransNode.Translation += new Vector3(0, 0, -1) * movementDistanceDelta;
                    _oldKey = Keys.S;
                    HumanInverseKinematicsSystem._reached = false;
                }
                if (keyboardState.IsKeyDown(Keys.Up))
                {
                    _sphereTransNode.Translation += new Vector3(0, 1, 0) * movementDistanceDelta;
                    _oldKey = Keys.Up;
                    HumanInverseKinematicsSystem._reached = false;
                }
                if (keyboardState.IsKeyDown(Keys.Down))
                {
                    _sphereTransNode.Translation += new Vector3(0, -1, 0) * movementDistanceDelta;
                    _oldKey = Keys.Down;
                    HumanInverseKinematicsSystem._reached = false;
                }
                if (keyboardState.IsKeyDown(Keys.Left))
                {
                    _sphereTransNode.Translation += new Vector3(-1, 0, 0) * movementDistanceDelta;
                    _oldKey = Keys.Left;
                    HumanInverseKinematicsSystem._reached = false;
                }
                if (keyboardState.IsKeyDown(Keys.Right))
                {
                    _sphereTransNode.Translation += new Vector3(1, 0, 0) * movementDistanceDelta;
                    _oldKey = Keys.Right;
                    HumanInverseKinematicsSystem._reached = false;
                }
            }
            //handle toggle active/passive mode
            if (keyboardState.IsKeyDown(Keys.I) && _oldKey != Keys.I)
            {
                // Passive to Active also sets _canAnimate. Active to Passive clears it, which
                // stops a running animation. Each case replaces the mode label because its text is
                // set when it is built.
                switch (_workMode)
                {
                    case WorkMode.Passive:
                        _workMode = WorkMode.Active;
                        _canAnimate = true;
                        //change gui info
                        _guiPanel.RemoveChild(_labelSelectedMode);
                        _labelSelectedMode = new G2DLabel("Mode: " + _workMode.ToString());
                        _labelSelectedMode.Bounds = new Rectangle(10, 190, 10, 10);
                        _labelSelectedMode.TextFont = _uiFont;
                        _labelSelectedMode.HorizontalAlignment = HorizontalAlignment.Left;
                        _guiPanel.AddChild(_labelSelectedMode);
                        break;
                    case WorkMode.Active:
                        _workMode = WorkMode.Passive;
                        _canAnimate = false;
                        //change gui info
                        _guiPanel.RemoveChild(_labelSelectedMode);
                        _labelSelectedMode = new G2DLabel("Mode: " + _workMode.ToString());
                        _labelSelectedMode.Bounds = new Rectangle(10, 190, 10, 10);
                        _labelSelectedMode.TextFont = _uiFont;
                        _labelSelectedMode.HorizontalAlignment = HorizontalAlignment.Left;
                        _guiPanel.AddChild(_labelSelectedMode);
                        break;
                }
                _oldKey = Keys.I;
            }
            //handle toggle help panel
            if (keyboardState.IsKeyDown(Keys.L) && _oldKey != Keys.L)
            {
                // Showing the legend builds a new panel through CreateGUI instead of re-adding the
                // removed one.
                if (_showLegend == false)
                {
                    _showLegend = true;
                    CreateGUI();
                }
                else
                    if (_showLegend == true)
                    {
                        _showLegend = false;
                        scene.UIRenderer.Remove2DComponent(_guiPanel);
                    }
                _oldKey = Keys.L;
            }
            //reset
            if (keyboardState.IsKeyDown(Keys.R) && _oldKey != Keys.R)
            {
                // The block on R keeps a held R from resetting on every frame.
                ResetAll();                
                _oldKey = Keys.R;
            }
            // Space starts one animation only in Passive mode and only while the human is in its
            // idle pose.
            if (keyboardState.IsKeyDown(Keys.Space) && _oldKey != Keys.Space 
                    && _workMode == WorkMode.Passive && HumanInverseKinematicsSystem._inIdlePosition == true)
            {
                _canAnimate = true;
                _oldKey = Keys.Space;
                // Clearing _reached stops Update's end-of-animation test from ending the animation
                // at once.
                HumanInverseKinematicsSystem._reached = false;
            }
        }
        /// <summary>
        /// reset
        /// </summary>
        private void ResetAll()
        {
            // Detaches the human and sphere. The ground box stays under the marker node.
            this._groundMarkerNode.RemoveChild(_transformationHumanNode);
            _groundMarkerNode.RemoveChild(_sphereTransNode);
            // The state returns to its starting values: legend shown, Passive mode, no animation.
            _showLegend = true;
            _workMode = WorkMode.Passive;
            _canAnimate = false;
            // The legend is built anew, shown and reading the Passive mode.
            scene.UIRenderer.Remove2DComponent(_guiPanel);
            CreateGUI();
            // Builds a fresh IK system and human mesh and attaches them under the marker node
            // again.
            CreateHumanInverseKinematicsSystem();

            // Rebuilds the sphere with the same model, physics shape and material as
            // CreateObjects.
            _sphereNode = new GeometryNode("Sphere");
            _sphereNode.Model = new Sphere(1.5f, 20, 20);
            _sphereNode.AddToPhysicsEngine = true;
            _sphereNode.Physics.Shape = ShapeType.Sphere;
            _sphereNode.Model.CastShadows = true;
            _sphereNode.Model.ReceiveShadows = true;

            _sphereTransNode = new TransformNode();
            // Same start position as CreateObjects, so the target returns to its initial spot.
            _sphereTransNode.Translation = new Vector3(40f, 26f, 10f);
            Material mat = new Material();
            mat.Diffuse = new Vector4(0, 0.5f, 0, 1);
            mat.Specular = Color.White.ToVector4();
            mat.SpecularPower = 10;
            this._sphereNode.Material = mat;

            // Attached to the existing marker node, since only its children were removed.
            this._groundMarkerNode.AddChild(_sphereTransNode);
            _sphereTransNode.AddChild(_sphereNode);
        }

    }
}
