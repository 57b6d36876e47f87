#region File Description

//-----------------------------------------------------------------------------
// PuppetModifier.cs
//-----------------------------------------------------------------------------

#endregion


#region Using Statements


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;

#endregion

namespace BennuGameObjects.PuppetTheatre.Modifiers
{
    /// <summary>
    /// Base class for modifiers that change a puppet every update.
    /// </summary>
    public abstract class PuppetModifier
    {
        #region Update
        
        /// <summary>
        /// Updates the puppet.
        /// </summary>
        /// <param name="puppetSceneObject">The PuppetSceneObject.</param>
        /// <param name="gameTime">A snapshot of the game's timing state.</param>
        public abstract void Update(PuppetSceneObject puppetSceneObject,
            GameTime gameTime);

        #endregion
    }
}
