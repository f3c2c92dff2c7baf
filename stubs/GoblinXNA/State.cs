// Stand-in for GoblinXNA's global state and enums: only what the program calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GoblinXNA
{
    public static class State
    {
        public static GraphicsDevice Device { get; private set; }
        public static ushort ThreadOption { get; set; }
        public static bool ShowFPS { get; set; }

        /// <summary>
        /// Takes the device from the manager; the stand-in reads no settings file.
        /// </summary>
        public static void InitGoblin(GraphicsDeviceManager graphics, ContentManager content, string settingFile)
        {
            Device = graphics.GraphicsDevice;
        }
    }
}

namespace GoblinXNA.GoblinEnums
{
    public enum ThreadOptions : ushort { MarkerTracking = 1 }
}
