// Stand-in for Farseer Physics: the collision categories and the namespaces the game imports.
using System;

namespace FarseerGames.FarseerPhysics.Enums
{
    /// <summary>Bit flags that choose which geometries may collide.</summary>
    [Flags]
    public enum CollisionCategories
    {
        None = 0,
        Cat1 = 1,
        Cat2 = 2,
        Cat3 = 4,
        Cat4 = 8,
        Cat5 = 16,
        All = int.MaxValue
    }
}

// Imported by the game's files; nothing the game uses lives in them.
namespace FarseerGames.FarseerPhysics.Factories { }
namespace FarseerGames.FarseerPhysics.Controllers { }
namespace FarseerGames.FarseerPhysics.Mathematics { }
namespace FarseerGames.FarseerPhysics.Interfaces.Dynamics { }
namespace FarseerGames.FarseerPhysics.Dynamics.Joints { }
