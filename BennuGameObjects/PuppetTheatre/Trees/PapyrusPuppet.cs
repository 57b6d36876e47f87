/*
 * A papyrus tree puppet that adds nothing to Puppet except the way it duplicates itself.
 */
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using BennuGameObjects.PuppetTheatre.Factories;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.PuppetTheatre.Trees
{
    public class PapyrusPuppet : Puppet
    {
        public PapyrusPuppet(SceneManager newSceneManager, Vector2 newPosition, Vector2 newOrigin) :
            base(newSceneManager, newPosition, newOrigin) { }

        #region SceneObject methods

        /// <summary>
        /// The copy comes from PapyrusPuppetFactory, which is given only the scene manager and not
        /// this instance's position or origin.
        /// </summary>
        public override SceneObject Duplicate()
        {
            return new PapyrusPuppetFactory().CreatePuppet(sceneManager);
        }

        #endregion
    }
}
