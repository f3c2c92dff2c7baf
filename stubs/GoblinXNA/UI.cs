// Stand-in for GoblinXNA's 2D user interface: panels and labels keep what the program sets on them,
// and the UI renderer keeps the shown components in order. Nothing is drawn; the scene reports the
// labels' texts.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GoblinXNA.UI.UI2D;

namespace GoblinXNA.UI
{
    public enum HorizontalAlignment { Left }

    public class Border
    { }

    public static class BorderFactory
    {
        public static readonly Border DoubleLine = new Border();
    }
}

namespace GoblinXNA.UI.UI2D
{
    public class G2DComponent
    {
        public Rectangle Bounds { get; set; }
        public float Transparency { get; set; }
        public Border Border { get; set; }
        public SpriteFont TextFont { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
    }

    public class G2DLabel : G2DComponent
    {
        public string Text { get; set; }

        public G2DLabel(string text)
        {
            Text = text;
        }
    }

    public class G2DPanel : G2DComponent
    {
        internal List<G2DComponent> Children { get; } = new List<G2DComponent>();

        public void AddChild(G2DComponent component) { Children.Add(component); }
        public void RemoveChild(G2DComponent component) { Children.Remove(component); }
    }
}

namespace GoblinXNA.UI.UI3D
{
    /// <summary>
    /// Lays the 2D components over the scene, in the order they were added.
    /// </summary>
    public class UIRenderer
    {
        internal List<G2DComponent> Components { get; } = new List<G2DComponent>();

        public void Add2DComponent(G2DComponent component) { Components.Add(component); }
        public void Remove2DComponent(G2DComponent component) { Components.Remove(component); }
    }
}
