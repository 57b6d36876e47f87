/*
 * Builds the underground background puppet from five named segments: a fixed background, a random
 * subset of circles, an always-present solar disc, a random subset of solar hands and zero to two
 * statues. Each random segment first builds a candidate list of textures with fixed offsets and
 * sort depths. It then draws from that list without replacement, using the shared GlobalSettings
 * random generator, and adds each pick to the segment. Only picked textures join the segment, so
 * every call returns a different arrangement. The segment keys are public constants so that other
 * code can look segments up by name.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerXNAGame.Scene;
#endregion

namespace BennuGameObjects.PuppetTheatre.Factories
{
    public class UndergroundBackgroundPuppetFactory : PuppetFactory
    {
        #region Constants

        public const String SEGMENT_BACKGROUND = "SegmentBackground";
        public const String SEGMENT_CIRCLES = "SegmentCircles";
        public const String SEGMENT_DISC = "SegmentDisc";
        public const String SEGMENT_SOLAR_HANDS = "SegmentSolarHands";
        public const String SEGMENT_STATUES = "SegmentStatues";

        #endregion

        #region Methods

        /// <summary>
        /// Each call builds a new puppet and new textures, so repeated calls do not share segments.
        /// </summary>
        public override Puppet CreatePuppet(SceneManager sceneManager)
        {
            // var init
            Puppet puppet = new Puppet(sceneManager, Vector2.Zero, Vector2.Zero);
            // The first segment is created here and used for the background. Every later section
            // replaces puppetSegment with a new segment before registering it.
            PuppetSegment puppetSegment = new PuppetSegment(sceneManager, puppet, Vector2.Zero, Vector2.Zero);
            PuppetTexture puppetTexture;
            List<PuppetTexture> possibleTextures;

            // Base Background

            puppet.PuppetSegments[SEGMENT_BACKGROUND] = puppetSegment;
            // The background uses sort depth 0.2. The overlay pieces use 0.11 to 0.18, so they
            // sort on a different layer from the background.
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, Vector2.Zero, Vector2.Zero, @"Content\Textures\Backgrounds\Background3");
            puppetTexture.SortDepth = 0.2f;
            puppetSegment.PuppetTextures.Add(puppetTexture);

            // Circles

            puppetSegment = new PuppetSegment(sceneManager, puppet, Vector2.Zero, Vector2.Zero);
            puppet.PuppetSegments[SEGMENT_CIRCLES] = puppetSegment;

            possibleTextures = new List<PuppetTexture>();
            // Every candidate is created on the circles segment, but only those chosen in the loop
            // below are added to its PuppetTextures. The unchosen ones are dropped.
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(64, 14), Vector2.Zero, @"Content\Textures\Puppets\Underground\Circle1");
            puppetTexture.SortDepth = 0.11f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(198, 14), Vector2.Zero, @"Content\Textures\Puppets\Underground\Circle2");
            puppetTexture.SortDepth = 0.11f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(365, 14), Vector2.Zero, @"Content\Textures\Puppets\Underground\Circle3");
            puppetTexture.SortDepth = 0.11f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(532, 14), Vector2.Zero, @"Content\Textures\Puppets\Underground\Circle4");
            puppetTexture.SortDepth = 0.11f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(667, 14), Vector2.Zero, @"Content\Textures\Puppets\Underground\Circle5");
            puppetTexture.SortDepth = 0.11f;
            possibleTextures.Add(puppetTexture);
            // Next(4) returns 0 to 3, so 2 to 5 of the 5 circles are used. For example, a roll of
            // 3 gives 5 circles, which uses every candidate.
            int numCircles = ProjectGlobals.GlobalSettings.Instance.Random.Next(4) + 2;
            for (int i = 0; i < numCircles; i++)
            {
                // Each pick is removed from the candidates, so no texture is added twice. The list
                // shrinks by one each pass, and the count never exceeds the candidates.
                puppetTexture = possibleTextures[ProjectGlobals.GlobalSettings.Instance.Random.Next(possibleTextures.Count)];
                puppetSegment.PuppetTextures.Add(puppetTexture);
                possibleTextures.Remove(puppetTexture);
            }

            // Solar Disc

            puppetSegment = new PuppetSegment(sceneManager, puppet, Vector2.Zero, Vector2.Zero);
            puppet.PuppetSegments[SEGMENT_DISC] = puppetSegment;

            // The disc is not randomised and always appears.
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(333, 164), Vector2.Zero, @"Content\Textures\Puppets\Underground\SolarDisc");
            puppetTexture.SortDepth = 0.11f;
            puppetSegment.PuppetTextures.Add(puppetTexture);

            // Solar Hands

            puppetSegment = new PuppetSegment(sceneManager, puppet, Vector2.Zero, Vector2.Zero);
            puppet.PuppetSegments[SEGMENT_SOLAR_HANDS] = puppetSegment;

            possibleTextures = new List<PuppetTexture>();
            // Each hand has its own depth, stepping from 0.12 to 0.18. Their layering therefore
            // stays fixed no matter which order they are picked in.
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(225, 211), Vector2.Zero, @"Content\Textures\Puppets\Underground\SolarHand1");
            puppetTexture.SortDepth = 0.12f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(285, 233), Vector2.Zero, @"Content\Textures\Puppets\Underground\SolarHand2");
            puppetTexture.SortDepth = 0.13f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(325, 236), Vector2.Zero, @"Content\Textures\Puppets\Underground\SolarHand3");
            puppetTexture.SortDepth = 0.14f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(398, 236), Vector2.Zero, @"Content\Textures\Puppets\Underground\SolarHand4");
            puppetTexture.SortDepth = 0.15f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(397, 236), Vector2.Zero, @"Content\Textures\Puppets\Underground\SolarHand5");
            puppetTexture.SortDepth = 0.16f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(393, 234), Vector2.Zero, @"Content\Textures\Puppets\Underground\SolarHand6");
            puppetTexture.SortDepth = 0.17f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(392, 161), Vector2.Zero, @"Content\Textures\Puppets\Underground\SolarHand7");
            puppetTexture.SortDepth = 0.18f;
            possibleTextures.Add(puppetTexture);
            // numCircles is reused here for the hands. Next(4)+4 gives 4 to 7 of the 7 hands, and
            // a roll of 3 uses all of them.
            numCircles = ProjectGlobals.GlobalSettings.Instance.Random.Next(4) + 4;
            for (int i = 0; i < numCircles; i++)
            {
                puppetTexture = possibleTextures[ProjectGlobals.GlobalSettings.Instance.Random.Next(possibleTextures.Count)];
                puppetSegment.PuppetTextures.Add(puppetTexture);
                possibleTextures.Remove(puppetTexture);
            }

            // Statues

            puppetSegment = new PuppetSegment(sceneManager, puppet, Vector2.Zero, Vector2.Zero);
            puppet.PuppetSegments[SEGMENT_STATUES] = puppetSegment;

            possibleTextures = new List<PuppetTexture>();
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(88, 160), Vector2.Zero, @"Content\Textures\Puppets\Underground\Statue1");
            puppetTexture.SortDepth = 0.11f;
            possibleTextures.Add(puppetTexture);
            puppetTexture = new PuppetTexture(sceneManager, puppetSegment, new Vector2(501, 160), Vector2.Zero, @"Content\Textures\Puppets\Underground\Statue2");
            puppetTexture.SortDepth = 0.11f;
            possibleTextures.Add(puppetTexture);
            // Next(3) gives 0 to 2 of the 2 statues. With a roll of 0 the statue segment is still
            // registered but stays empty.
            numCircles = ProjectGlobals.GlobalSettings.Instance.Random.Next(3);
            for (int i = 0; i < numCircles; i++)
            {
                puppetTexture = possibleTextures[ProjectGlobals.GlobalSettings.Instance.Random.Next(possibleTextures.Count)];
                puppetSegment.PuppetTextures.Add(puppetTexture);
                possibleTextures.Remove(puppetTexture);
            }

            // return result
            return puppet;
        }

        #endregion
    }
}
