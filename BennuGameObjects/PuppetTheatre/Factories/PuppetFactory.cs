/*
 * Abstract factory for puppets: subclasses build a puppet for a scene manager.
 * SetTextureProperties then pushes one screen layer and one fixed flag onto every texture of every
 * segment, and sets the wire layer and sort depth on wired textures.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerXNAGame.Scene;
#endregion

namespace BennuGameObjects.PuppetTheatre.Factories
{
    public abstract class PuppetFactory
    {
        public abstract Puppet CreatePuppet(SceneManager sceneManager);

        public void SetTextureProperties(Puppet puppet, ScreenLayer textureScreenLayer, ScreenLayer wireScreenLayer, float wireSortDepth, bool isFixed)
        {
            foreach (PuppetSegment segment in puppet.PuppetSegments.Values)
            {
                foreach (PuppetTexture texture in segment.PuppetTextures)
                {
                    texture.ScreenLayer = textureScreenLayer;
                    texture.IsFixed = isFixed;

                    // Wire settings reach only WiredPuppetTexture instances; other textures ignore
                    // those arguments.
                    if (texture is WiredPuppetTexture)
                    {
                        WiredPuppetTexture wiredTexture = (WiredPuppetTexture)texture;

                        wiredTexture.WireScreenLayer = wireScreenLayer;
                        wiredTexture.WireSortDepth = wireSortDepth;
                    }
                }
            }
        }
    }
}
