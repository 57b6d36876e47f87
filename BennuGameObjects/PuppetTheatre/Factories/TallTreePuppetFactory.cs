/*
 * Builds a tall tree puppet whose look is partly random. It fills three named segments: a trunk
 * with one texture, branches with three to six distinct picks from six candidate textures (each
 * tilted at random), and lianas with zero to two picks from two candidates. The whole puppet is
 * then rotated and resized by random amounts. All randomness comes from the shared
 * GlobalSettings.Instance.Random, so results depend on any other code drawing from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using BennuGameObjects.PuppetTheatre.Trees;
using ProjectGlobals;

namespace BennuGameObjects.PuppetTheatre.Factories
{
    public class TallTreePuppetFactory : PuppetFactory
    {
        /// <summary>
        /// Keys for puppet.PuppetSegments; each segment is stored under one of these names.
        /// </summary>
        public const string SEGMENT_TRUNK = "Trunk";
        public const string SEGMENT_LIANAS = "Lianas";
        public const string SEGMENT_BRANCHES = "Branches";

        public override Puppet CreatePuppet(SceneManager sceneManager)
        {
            TallTreePuppet puppet = new TallTreePuppet(sceneManager, new Vector2(500, 250), new Vector2(85, 210));
            PuppetSegment segment;
            PuppetTexture texture;

            // Trunk
            segment = new PuppetSegment(sceneManager, puppet, new Vector2(12, 0), new Vector2(79, 110));
            puppet.PuppetSegments[SEGMENT_TRUNK] = segment;
            texture = new PuppetTexture(sceneManager, segment, new Vector2(50, 50), Vector2.Zero, @"Content\Textures\Puppets\Trees\TallTree\Trunk");
            texture.SortDepth = 0.19f;
            segment.PuppetTextures.Add(texture);

            // Branches
            segment = new PuppetSegment(sceneManager, puppet, Vector2.Zero, Vector2.Zero);
            puppet.PuppetSegments[SEGMENT_BRANCHES] = segment;
            // Candidate pool; every candidate texture is constructed with the segment, but only
            // the picked ones are added to segment.PuppetTextures.
            List<PuppetTexture> branchTextures = new List<PuppetTexture>();
            texture = new PuppetTexture(sceneManager, segment, new Vector2(-89, 12), new Vector2(173, 47), @"Content\Textures\Puppets\Trees\TallTree\Branch1");
            texture.SortDepth = 0.11f;
            branchTextures.Add(texture);
            texture = new PuppetTexture(sceneManager, segment, new Vector2(75, 12), new Vector2(5, 42), @"Content\Textures\Puppets\Trees\TallTree\Branch2");
            texture.SortDepth = 0.12f;
            branchTextures.Add(texture);
            texture = new PuppetTexture(sceneManager, segment, new Vector2(76, -123), new Vector2(5, 175), @"Content\Textures\Puppets\Trees\TallTree\Branch3");
            texture.SortDepth = 0.13f;
            branchTextures.Add(texture);
            texture = new PuppetTexture(sceneManager, segment, new Vector2(78, 46), new Vector2(5, 7), @"Content\Textures\Puppets\Trees\TallTree\Branch4");
            texture.SortDepth = 0.14f;
            branchTextures.Add(texture);
            texture = new PuppetTexture(sceneManager, segment, new Vector2(-71, -71), new Vector2(155, 131), @"Content\Textures\Puppets\Trees\TallTree\Branch5");
            texture.SortDepth = 0.15f;
            branchTextures.Add(texture);
            texture = new PuppetTexture(sceneManager, segment, new Vector2(-87, 54), new Vector2(168, 4), @"Content\Textures\Puppets\Trees\TallTree\Branch6");
            texture.SortDepth = 0.16f;
            branchTextures.Add(texture);

            // Next(4) yields 0 to 3, so 3 to 6 branches; the pool holds 6, so it is never
            // exhausted.
            Int32 quantity = GlobalSettings.Instance.Random.Next(4) + 3;
            for (Int32 i = 0; i < quantity; i++)
            {
                // Picking from the shrinking pool and removing each pick prevents duplicates; for
                // example, 4 picks draw from pools of 6, 5, 4 and then 3.
                texture = branchTextures[GlobalSettings.Instance.Random.Next(branchTextures.Count)];
                // Next(40) - 20 gives a whole number from -20 to 19.
                texture.Rotate(GlobalSettings.Instance.Random.Next(40) - 20);
                segment.PuppetTextures.Add(texture);
                branchTextures.Remove(texture);
            }

            // Lianas
            segment = new PuppetSegment(sceneManager, puppet, Vector2.Zero, Vector2.Zero);
            puppet.PuppetSegments[SEGMENT_LIANAS] = segment;
            List<PuppetTexture> lianaTextures = new List<PuppetTexture>();
            texture = new PuppetTexture(sceneManager, segment, new Vector2(55, 55), Vector2.Zero, @"Content\Textures\Puppets\Trees\TallTree\Liana1");
            texture.SortDepth = 0.17f;
            lianaTextures.Add(texture);
            texture = new PuppetTexture(sceneManager, segment, new Vector2(62, 65), Vector2.Zero, @"Content\Textures\Puppets\Trees\TallTree\Liana2");
            texture.SortDepth = 0.18f;
            lianaTextures.Add(texture);

            // 0 to 2 lianas, matching the two candidates, so a tree may have none.
            quantity = GlobalSettings.Instance.Random.Next(3);
            for (Int32 i = 0; i < quantity; i++)
            {
                texture = lianaTextures[GlobalSettings.Instance.Random.Next(lianaTextures.Count)];
                segment.PuppetTextures.Add(texture);
                lianaTextures.Remove(texture);
            }

            // Same -20 to 19 range as the branch tilt, applied to the whole puppet.
            puppet.Rotate(GlobalSettings.Instance.Random.Next(40) - 20);
            // Next(60) / -100f yields a value from -0.59 to 0 in steps of 0.01.
            puppet.Resize((GlobalSettings.Instance.Random.Next(60) / -100f));

            return puppet;
        }
    }
}
