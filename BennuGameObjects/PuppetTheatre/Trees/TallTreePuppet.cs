/*
 * A Puppet subtype whose constructor only passes its arguments on. Duplicate does not copy this
 * instance; it returns a fresh puppet built by TallTreePuppetFactory, so state set on this object
 * after construction is not carried over.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FarseerGames.FarseerXNAGame.Scene;

using BennuGameObjects.PuppetTheatre.Factories;
#endregion

namespace BennuGameObjects.PuppetTheatre.Trees
{
    public class TallTreePuppet : Puppet
    {
        #region Constructors

        public TallTreePuppet(SceneManager newSceneManager, Vector2 newPosition, Vector2 newOrigin)
            : base(newSceneManager, newPosition, newOrigin)
        {
        }

        #endregion

        #region Methods

        public override SceneObject Duplicate()
        {
            return new TallTreePuppetFactory().CreatePuppet(sceneManager);
        }

        #endregion
    }
}
