/*
 * Builds one randomised short tree puppet. The tree gets a trunk segment with one texture and a
 * branch segment with a random subset of eight branch textures, each slightly rotated. The whole
 * tree is then rotated and shrunk by random amounts. Segments are stored under the SEGMENT_* keys,
 * and each texture's SortDepth sets its draw order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BennuGameObjects.PuppetTheatre.Trees;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame.Scene;
using ProjectGlobals;

namespace BennuGameObjects.PuppetTheatre.Factories
{
    public class ShortTreePuppetFactory : PuppetFactory
    {
        public const string SEGMENT_TRUNK = "Trunk";
        public const string SEGMENT_BRANCHES = "Branches";

        public override Puppet CreatePuppet(SceneManager sceneManager)
        {
            Vector2 position = new Vector2(650, 200);
            Vector2 origin = new Vector2(85, 210);
            // Position and origin are the same for every tree; the variety comes only from the
            // random branches, rotation and size below.
            ShortTreePuppet newTree = new ShortTreePuppet(sceneManager, position, origin);
            //TRUNK
            PuppetSegment newPuppetSegment = new PuppetSegment(sceneManager, newTree, Vector2.Zero, new Vector2(79, 110));
            newTree.PuppetSegments[SEGMENT_TRUNK] = newPuppetSegment;
            PuppetTexture puppetTexture = new PuppetTexture(sceneManager, newPuppetSegment, Vector2.Zero, Vector2.Zero, "Content\\Textures\\Puppets\\Trees\\ShortTree\\Trunk");
            puppetTexture.SortDepth = 0.19f;
            newPuppetSegment.PuppetTextures.Add(puppetTexture);
            //BRANCHES
            newPuppetSegment = new PuppetSegment(sceneManager, newTree, Vector2.Zero, Vector2.Zero);
            newTree.PuppetSegments[SEGMENT_BRANCHES] = newPuppetSegment;
            // Candidate pool: every branch is built here, but only those the loop below draws are
            // attached to the segment.
            List<PuppetTexture> puppetTextures = new List<PuppetTexture>();
            puppetTexture = new PuppetTexture(sceneManager, newPuppetSegment, new Vector2(-102, -2), new Vector2(102, 13), "Content\\Textures\\Puppets\\Trees\\ShortTree\\Branch1");
            // Branch depths rise from 0.11 to 0.18 in list order and stay distinct from the
            // trunk's 0.19, so the draw order is fixed whichever branches are picked.
            puppetTexture.SortDepth = 0.11f;
            puppetTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, newPuppetSegment, new Vector2(-73, 9), new Vector2(76, 4), "Content\\Textures\\Puppets\\Trees\\ShortTree\\Branch2");
            puppetTexture.SortDepth = 0.12f;
            puppetTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, newPuppetSegment, new Vector2(3, 0), new Vector2(2, 10), "Content\\Textures\\Puppets\\Trees\\ShortTree\\Branch3");
            puppetTexture.SortDepth = 0.13f;
            puppetTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, newPuppetSegment, new Vector2(-5, -75), new Vector2(8, 85), "Content\\Textures\\Puppets\\Trees\\ShortTree\\Branch4");
            puppetTexture.SortDepth = 0.14f;
            puppetTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, newPuppetSegment, new Vector2(1, 9), new Vector2(4, 3), "Content\\Textures\\Puppets\\Trees\\ShortTree\\Branch5");
            puppetTexture.SortDepth = 0.15f;
            puppetTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, newPuppetSegment, new Vector2(-105, 6), new Vector2(109, 5), "Content\\Textures\\Puppets\\Trees\\ShortTree\\Branch6");
            puppetTexture.SortDepth = 0.16f;
            puppetTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, newPuppetSegment, new Vector2(-10, 8), new Vector2(14, 3), "Content\\Textures\\Puppets\\Trees\\ShortTree\\Branch7");
            puppetTexture.SortDepth = 0.17f;
            puppetTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, newPuppetSegment, new Vector2(-90, -43), new Vector2(93, 54), "Content\\Textures\\Puppets\\Trees\\ShortTree\\Branch8");
            puppetTexture.SortDepth = 0.18f;
            puppetTextures.Add(puppetTexture);
			//Now randomly add some of those textures
			int numBranches = GlobalSettings.Instance.Random.Next(7) + 2;//Number of branches is between 2 and 8
			for(int i = 0; i < numBranches; i++){
				// Each pick is removed from the pool, so no branch is added twice. At most 8 picks
				// come from 8 textures, so the pool never runs out before the loop ends.
				puppetTexture = puppetTextures[GlobalSettings.Instance.Random.Next(puppetTextures.Count)];
				// Next(20) returns 0 to 19, so a draw of 0 rotates by -10 and 19 by 9.
				puppetTexture.Rotate(GlobalSettings.Instance.Random.Next(20)-10);//Rotate the branch anywhere -10 to 9 degrees
				newPuppetSegment.PuppetTextures.Add(puppetTexture);
				puppetTextures.Remove(puppetTexture);
			}
			
			newTree.Rotate(GlobalSettings.Instance.Random.Next(40)-20);//rotate tree from -20 to 19 degrees
			// Next(20)/100 is 0.00 to 0.19, so a draw of 7 passes -0.53 to Resize.
			newTree.Resize(-0.6f + (GlobalSettings.Instance.Random.Next(20)/100.0f));//resize the tree from -0.6 to -0.41
			return newTree;
        }
    }
}
