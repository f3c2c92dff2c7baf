// Stand-in for GoblinXNA's physics: the settings the program makes are kept, and nothing is
// simulated.
namespace GoblinXNA.Physics
{
    public enum ShapeType { Sphere }

    public class PhysicsProperties
    {
        public ShapeType Shape { get; set; }
    }
}

namespace GoblinXNA.Physics.Newton1
{
    public class NewtonPhysics
    { }
}
