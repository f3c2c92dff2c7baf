/*
 * Contract for a kinematics system: initialize it with XNA's graphics device and manager, update
 * it with a GameTime, and draw it with no arguments.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ARKineMan.Kinematics.InverseKinematicsSystem
{
    interface IInverseKinematicsSystem
    {
        void Draw();
        void Update(GameTime gameTime);
        void Initialize(GraphicsDevice graphicsDevice, GraphicsDeviceManager graphicsDeviceManager);
    }
}
