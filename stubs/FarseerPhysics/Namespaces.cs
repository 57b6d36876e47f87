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

// Imported by the game's files, which use nothing from them. A namespace exists in an assembly
// only through a type, so each holds an empty internal one.
namespace FarseerGames.FarseerPhysics.Factories { internal static class NamespaceMarker { } }
namespace FarseerGames.FarseerPhysics.Controllers { internal static class NamespaceMarker { } }
namespace FarseerGames.FarseerPhysics.Mathematics { internal static class NamespaceMarker { } }
namespace FarseerGames.FarseerPhysics.Interfaces.Dynamics { internal static class NamespaceMarker { } }
namespace FarseerGames.FarseerPhysics.Dynamics.Joints { internal static class NamespaceMarker { } }
