/*
 * Builds one randomised papyrus tree puppet with three named segments: trunk, leaves and
 * filaments. Each segment gets textures with their own offsets, origins and sort depths. Leaves
 * and filaments are each drawn from a fixed candidate list without repeats, and each chosen
 * texture gets a small random tilt. The finished puppet is then rotated and resized by random
 * amounts, so repeated calls give differing trees.
 */
using System;
using System.Collections.Generic;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using BennuGameObjects.PuppetTheatre.Trees;
using ProjectGlobals;

namespace BennuGameObjects.PuppetTheatre.Factories
{
    public class PapyrusPuppetFactory : PuppetFactory
    {
        /// <summary>
        /// Keys under which the segments are stored in PuppetSegments; reusing a key replaces the
        /// earlier segment.
        /// </summary>
        public const string SEGMENT_TRUNK = "Trunk";
        public const string SEGMENT_LEAVES = "Leaves";
        public const string SEGMENT_FILAMENTS = "Filaments";
        public override Puppet CreatePuppet(SceneManager sceneManager)
        {
            PapyrusPuppet papyrusPuppet = new PapyrusPuppet(sceneManager, new Vector2(200, 150),new Vector2(85,210));

            PuppetSegment trunkSegment = new PuppetSegment(sceneManager, papyrusPuppet, new Vector2(12, 0), new Vector2(79,110));
            papyrusPuppet.PuppetSegments[SEGMENT_TRUNK] = trunkSegment;
            
            PuppetTexture trunkTexture = new PuppetTexture(sceneManager, trunkSegment, new Vector2(50, 50), Vector2.Zero,@"Content\Textures\Puppets\Trees\Papyrus\Trunk");
            // Each texture gets its own sort depth: leaves 0.11–0.18, trunk 0.19, filaments
            // 0.19–0.21.
            trunkTexture.SortDepth = 0.19F;
            trunkSegment.PuppetTextures.Add(trunkTexture);

            // The leaves and filaments segments sit at zero position and origin. All their
            // placement comes from each texture's own offset and origin.
            PuppetSegment leavesSegment = new PuppetSegment(sceneManager, papyrusPuppet, Vector2.Zero, Vector2.Zero);
            papyrusPuppet.PuppetSegments[SEGMENT_LEAVES] = leavesSegment;

            // Candidate pool. A texture chosen below is removed from it, so no leaf is added
            // twice.
            List<PuppetTexture> leavesTextures = new List<PuppetTexture>();

            PuppetTexture leave1 = new PuppetTexture(sceneManager, leavesSegment, new Vector2(140, 356), new Vector2(3, 31), @"Content\Textures\Puppets\Trees\Papyrus\Leave1");
            leave1.SortDepth = 0.11F;  
            leavesTextures.Add(leave1);           
            PuppetTexture leave2 = new PuppetTexture(sceneManager, leavesSegment, new Vector2(103, 379), new Vector2(36, 4), @"Content\Textures\Puppets\Trees\Papyrus\Leave2");
            leave2.SortDepth = 0.12F;
            leavesTextures.Add(leave2);
            PuppetTexture leave3 = new PuppetTexture(sceneManager, leavesSegment, new Vector2(68, 371), new Vector2(70, 17), @"Content\Textures\Puppets\Trees\Papyrus\Leave3");
            leave3.SortDepth = 0.13F;
            leavesTextures.Add(leave3);           
            PuppetTexture leave4 = new PuppetTexture(sceneManager, leavesSegment, new Vector2(67, 360), new Vector2(61, 11), @"Content\Textures\Puppets\Trees\Papyrus\Leave4");
            leave4.SortDepth = 0.14F;
            leavesTextures.Add(leave4);
            PuppetTexture leave5= new PuppetTexture(sceneManager, leavesSegment, new Vector2(140, 380), new Vector2(7, 5), @"Content\Textures\Puppets\Trees\Papyrus\Leave5");
            leave5.SortDepth = 0.15F;
            leavesTextures.Add(leave5);
            PuppetTexture leave6 = new PuppetTexture(sceneManager, leavesSegment, new Vector2(141, 371), new Vector2(6, 14), @"Content\Textures\Puppets\Trees\Papyrus\Leave6");
            leave6.SortDepth = 0.16F;
            leavesTextures.Add(leave6);
            PuppetTexture leave7 = new PuppetTexture(sceneManager, leavesSegment, new Vector2(134, 289), new Vector2(14, 87), @"Content\Textures\Puppets\Trees\Papyrus\Leave7");
            leave7.SortDepth = 0.17F;
            leavesTextures.Add(leave7);
            PuppetTexture leave8 = new PuppetTexture(sceneManager, leavesSegment, new Vector2(109, 307), new Vector2(21, 68), @"Content\Textures\Puppets\Trees\Papyrus\Leave8");
            leave8.SortDepth = 0.18F;
            leavesTextures.Add(leave8);

            // Next(7) gives 0–6, so 2 to 8 leaves are picked. Since the pool holds 8, it is never
            // empty when Next(Count) runs; on the eighth pick Count is 1 and the index is 0.
            int numLeavesTextures = GlobalSettings.Instance.Random.Next(7) + 2;
            PuppetTexture texture;
            for (int i = 0; i < numLeavesTextures; i++)
            {
                texture = leavesTextures[GlobalSettings.Instance.Random.Next(leavesTextures.Count)];
                // Next(10) - 5 tilts each chosen texture between -5 and 4 degrees.
                texture.Rotate(GlobalSettings.Instance.Random.Next(10) - 5);
                leavesSegment.PuppetTextures.Add(texture);                
                // Removing the pick keeps later picks distinct and shrinks Count for the next Next
                // call.
                leavesTextures.Remove(texture);
            }

            PuppetSegment filamentsSegment = new PuppetSegment(sceneManager, papyrusPuppet, Vector2.Zero, Vector2.Zero);
            papyrusPuppet.PuppetSegments[SEGMENT_FILAMENTS] = filamentsSegment;

            List<PuppetTexture> filamentsTextures = new List<PuppetTexture>();
            PuppetTexture filament1 = new PuppetTexture(sceneManager, filamentsSegment, new Vector2(43, -26), new Vector2(97, 80),@"Content\Textures\Puppets\Trees\Papyrus\Filament1");
            filament1.SortDepth = 0.19F;
            filamentsTextures.Add(filament1);
            PuppetTexture filament2 = new PuppetTexture(sceneManager, filamentsSegment, new Vector2(36, -26), new Vector2(103, 80), @"Content\Textures\Puppets\Trees\Papyrus\Filament2");
            filament2.SortDepth = 0.20F;
            filamentsTextures.Add(filament2);
            PuppetTexture filament3 = new PuppetTexture(sceneManager, filamentsSegment, new Vector2(38, -21), new Vector2(102, 78), @"Content\Textures\Puppets\Trees\Papyrus\Filament3");
            filament3.SortDepth = 0.21F;
            filamentsTextures.Add(filament3);

            // Next(3) + 1 picks 1 to 3 of the 3 filaments. Like the leaves, none is picked twice
            // and none is tilted by more than 5 degrees.
            int numfilamentsTextures = GlobalSettings.Instance.Random.Next(3) + 1;
            for (int i = 0; i < numfilamentsTextures; i++)
            {
                texture = filamentsTextures[GlobalSettings.Instance.Random.Next(filamentsTextures.Count)];
                texture.Rotate(GlobalSettings.Instance.Random.Next(10) - 5);
                filamentsSegment.PuppetTextures.Add(texture);               
                filamentsTextures.Remove(texture);

            }

            // Whole-tree tilt of -16 to 15 degrees.
            papyrusPuppet.Rotate(GlobalSettings.Instance.Random.Next(32)-16);
            // Resize argument lies between -0.75 and -0.56 in steps of 0.01. For example, Next
            // returning 10 gives -0.65.
            papyrusPuppet.Resize(-0.75f + GlobalSettings.Instance.Random.Next(20)/100.0f);

            return papyrusPuppet;
        }
    }
}
