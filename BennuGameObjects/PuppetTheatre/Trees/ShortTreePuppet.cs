using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame;
using BennuGameObjects.PuppetTheatre.Modifiers;
using FarseerGames.FarseerXNAGame.Utilities;

namespace BennuGameObjects.PuppetTheatre.Trees
{
    /// <summary>
    /// Class that represents a short tree puppet.
    /// </summary>
    public class ShortTreePuppet : Puppet
    {
        #region Constructor/Initialization Methods

        /// <summary>
        /// Creates a new instance of the class 'ShortTreePuppet'.
        /// </summary>
        /// <param name="newSceneManager">The scene manager</param>
        /// <param name="newPosition">The new position</param>
        /// <param name="newOrigin">The origin</param>
        public ShortTreePuppet(SceneManager newSceneManager, Vector2 newPosition, Vector2 newOrigin) : base(newSceneManager, newPosition, newOrigin)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Duplicates this object. Creates a new instance with the same state.
        /// </summary>
        /// <returns>The duplicated object</returns>
        public override SceneObject Duplicate()
        {
            // The factory is given only the scene manager, so nothing of this instance's own state
            // goes into the copy.
            return new BennuGameObjects.PuppetTheatre.Factories.ShortTreePuppetFactory().CreatePuppet(sceneManager);
        }

        #endregion
    }
}
