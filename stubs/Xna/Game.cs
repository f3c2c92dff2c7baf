// Stand-in for the XNA Framework 3.1 game loop. There is no window: the keyboard is standard input,
// one line a frame (see Input.cs), and the end of input counts as the window being closed.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public TimeSpan TotalGameTime { get; }

        internal GameTime(TimeSpan totalGameTime)
        {
            TotalGameTime = totalGameTime;
        }
    }

    public class GameComponent
    {
        public GameComponent(Game game)
        { }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game)
        { }

        public virtual void Draw(GameTime gameTime) { }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDevice GraphicsDevice { get; } = new GraphicsDevice();
        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;

        public GraphicsDeviceManager(Game game)
        {
            game.GraphicsDeviceManager = this;
            ApplyChanges();
        }

        /// <summary>
        /// The back buffer, and so the device's viewport, takes the preferred size.
        /// </summary>
        public void ApplyChanges()
        {
            GraphicsDevice.Viewport = new Viewport { Width = PreferredBackBufferWidth, Height = PreferredBackBufferHeight };
        }
    }

    public class Game
    {
        private bool _exiting;

        internal GraphicsDeviceManager GraphicsDeviceManager { get; set; }

        public ContentManager Content { get; } = new ContentManager();
        public GraphicsDevice GraphicsDevice { get { return GraphicsDeviceManager?.GraphicsDevice; } }
        public List<GameComponent> Components { get; } = new List<GameComponent>();

        /// <summary>
        /// Initialize, then Update and Draw once a line of standard input, each frame 1/60 s of game
        /// time; stops at the end of input or after the frame in which Exit was called, then
        /// UnloadContent.
        /// </summary>
        public void Run()
        {
            Initialize();
            long frame = 0;
            string line;
            while (!_exiting && (line = Console.In.ReadLine()) != null)
            {
                Keyboard.State = new KeyboardState(line);
                frame++;
                GameTime gameTime = new GameTime(TimeSpan.FromTicks(frame * TimeSpan.TicksPerSecond / 60));
                Update(gameTime);
                Draw(gameTime);
            }
            UnloadContent();
        }

        public void Exit() { _exiting = true; }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components.ToArray())
                component.Initialize();
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.ToArray())
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (GameComponent component in Components.ToArray())
                (component as DrawableGameComponent)?.Draw(gameTime);
        }

        protected virtual void UnloadContent() { }
    }
}
