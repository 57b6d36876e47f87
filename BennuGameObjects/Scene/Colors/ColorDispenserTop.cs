/*
 * A static front-layer filter image for a colour dispenser, backed by a circular physics body that
 * does not push other bodies.
 */
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;

namespace BennuGameObjects.Scene.Colors
{
    public class ColorDispenserTop : TexturedEditableSceneObject
    {
        public ColorDispenserTop(SceneManager newSceneManager) :
            base(newSceneManager, "Content\\Textures\\Colors\\ColorDispenserTopFilter", ScreenLayer.Front)
        {
            base.FinalizeBody();

            sortDepth = 0f;
        }

        protected override Body CreateBody()
        {
            // The body is a radius-22 circle made static. Its geometry has collision response
            // turned off, so other bodies pass through it instead of bouncing off.
            Body tempBody = BodyFactory.Instance.CreateCircleBody(22, 1);
            tempBody.IsStatic = true;

            Geom tempGeom = GeomFactory.Instance.CreateCircleGeom(tempBody, 22, 16, 10);
            tempGeom.RestitutionCoefficient = 0.8f;
            tempGeom.CollisionResponseEnabled = false;

            return tempBody;
        }
    }
}
