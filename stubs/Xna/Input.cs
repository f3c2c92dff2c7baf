// Stand-in for the XNA Framework 3.1 keyboard: the game loop reads one line of standard input a
// frame, naming the keys held in that frame, separated by spaces ("Up", "W I", "" for none).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys { Escape, Space, Left, Up, Right, Down, I, L, R, S, W, OemTilde }

    public struct KeyboardState
    {
        private readonly HashSet<Keys> _pressedKeys;

        /// <summary>
        /// Key names are matched without regard to case; an unknown name is reported on standard
        /// error and left out.
        /// </summary>
        internal KeyboardState(string line)
        {
            _pressedKeys = new HashSet<Keys>();
            foreach (string name in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Enum.TryParse(name, true, out Keys key) && Enum.IsDefined(key))
                    _pressedKeys.Add(key);
                else
                    Console.Error.WriteLine("Unknown key: " + name);
            }
        }

        public bool IsKeyDown(Keys key) { return _pressedKeys != null && _pressedKeys.Contains(key); }
    }

    public static class Keyboard
    {
        internal static KeyboardState State { get; set; }

        public static KeyboardState GetState() { return State; }
    }
}
