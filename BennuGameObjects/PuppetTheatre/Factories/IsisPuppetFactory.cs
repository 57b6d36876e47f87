/*
 * Builds the Isis puppet from six segments stored under the SEGMENT_ keys. Each segment holds
 * textures with their own offsets and sort depths. Its animations work by adding modifiers to
 * segments, to single textures and to the puppet itself. The Start methods only append to modifier
 * lists and the Stop methods clear them, so starting a motion again without stopping makes the
 * lists grow. CreatePuppet must run first, because the motion methods look segments up by key and
 * index PuppetTextures[1]: that is the ankh on the left arm and the staff on the right arm, each
 * added as the segment's second texture.
 */
using Microsoft.Xna.Framework;

using FarseerGames.FarseerXNAGame.Scene;

using SceneManager = FarseerGames.FarseerXNAGame.Scene.SceneManager;

namespace BennuGameObjects.PuppetTheatre.Factories
{
    public class IsisPuppetFactory : PuppetFactory
    {
        #region Members

        /// <summary>
        /// These keys into Puppet.PuppetSegments are shared by CreatePuppet and every motion
        /// method, so renaming one must keep them consistent.
        /// </summary>
        public const string SEGMENT_HEAD = "Head";
        public const string SEGMENT_TORSO = "Torso";
        public const string SEGMENT_LEFT_ARM = "LeftArm";
        public const string SEGMENT_RIGHT_ARM = "RightArm";
        public const string SEGMENT_LEFT_LEG = "LeftLeg";
        public const string SEGMENT_RIGHT_LEG = "RightLeg";

        #endregion
        #region Methods

        public override Puppet CreatePuppet(SceneManager sceneManager)
        {
            // Passes true as startOnCreate.
            return CreatePuppet(sceneManager, true);
        }

        public Puppet CreatePuppet(SceneManager sceneManager, bool startOnCreate)
        {
            // The puppet is created at (0, 0), and the walking modifiers later read its
            // Position.Y.
            Puppet isisPuppet = new Puppet(sceneManager, new Vector2(0, 0), new Vector2(85, 210));

            PuppetSegment headPuppetSegment = new PuppetSegment(sceneManager, isisPuppet, new Vector2(15, 30), new Vector2(79, 110));
            // Assigning by key replaces any segment already stored under that key.
            isisPuppet.PuppetSegments[SEGMENT_HEAD] = headPuppetSegment;

            // The head is the segment's first texture, at index 0, and it is wired with its own
            // extra vector and angle value.
            PuppetTexture headPuppetTexture = new WiredPuppetTexture(sceneManager, headPuppetSegment,
                new Vector2(0, 0), Vector2.Zero, "Content\\Textures\\Puppets\\Isis\\Head", new Vector2(105, 52), -5);
            headPuppetTexture.SortDepth = 0.3f;
            headPuppetSegment.PuppetTextures.Add(headPuppetTexture);
            // The hair becomes the head segment's texture at index 1, drawn with sort depth 0.1
            // against the head's 0.3.
            headPuppetTexture = new PuppetTexture(sceneManager, headPuppetSegment,
                new Vector2(51, 60), Vector2.Zero, "Content\\Textures\\Puppets\\Isis\\Hair");
            headPuppetTexture.SortDepth = 0.1f;
            headPuppetSegment.PuppetTextures.Add(headPuppetTexture);

            PuppetSegment torsoPuppetSegment = new PuppetSegment(sceneManager, isisPuppet, new Vector2(41, 105), new Vector2(80, 105));
            isisPuppet.PuppetSegments[SEGMENT_TORSO] = torsoPuppetSegment;
            PuppetTexture torsoPuppetTexture = new PuppetTexture(sceneManager, torsoPuppetSegment,
                new Vector2(0, 0), Vector2.Zero, "Content\\Textures\\Puppets\\Isis\\Torso");
            torsoPuppetTexture.SortDepth = 0.2f;
            torsoPuppetSegment.PuppetTextures.Add(torsoPuppetTexture);

            PuppetSegment leftArmPuppetSegment = new PuppetSegment(sceneManager, isisPuppet, new Vector2(15, 114), new Vector2(42, 115));
            isisPuppet.PuppetSegments[SEGMENT_LEFT_ARM] = leftArmPuppetSegment;
            PuppetTexture leftArmPuppetTexture = new WiredPuppetTexture(sceneManager, leftArmPuppetSegment,
                new Vector2(0, 0), Vector2.Zero, "Content\\Textures\\Puppets\\Isis\\LeftArm", new Vector2(3, 180), 10);
            leftArmPuppetTexture.SortDepth = 0.1f;
            leftArmPuppetSegment.PuppetTextures.Add(leftArmPuppetTexture);

            // Added after the arm, so it is PuppetTextures[1], which the walking and happy motions
            // rotate on its own.
            PuppetTexture ankhPuppetTexture = new PuppetTexture(sceneManager, leftArmPuppetSegment,
                new Vector2(-15, 181), new Vector2(21, 5), "Content\\Textures\\Puppets\\Isis\\Ankh");
            ankhPuppetTexture.SortDepth = 0.1f;
            leftArmPuppetSegment.PuppetTextures.Add(ankhPuppetTexture);

            PuppetSegment rightArmPuppetSegment = new PuppetSegment(sceneManager, isisPuppet, new Vector2(115, 109), new Vector2(125, 113));
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_ARM] = rightArmPuppetSegment;
            PuppetTexture rightArmPuppetTexture = new WiredPuppetTexture(sceneManager, rightArmPuppetSegment,
                new Vector2(0, 0), Vector2.Zero, "Content\\Textures\\Puppets\\Isis\\RightArm", new Vector2(81, 173), 10);
            rightArmPuppetTexture.SortDepth = 0.1f;
            rightArmPuppetSegment.PuppetTextures.Add(rightArmPuppetTexture);

            // Added second on the right arm, at index 1. Only StartHappyMotion animates it, but
            // StopWalkingMotion still clears it.
            PuppetTexture staffPuppetTexture = new PuppetTexture(sceneManager, rightArmPuppetSegment,
                new Vector2(75, -31), new Vector2(12, 205), "Content\\Textures\\Puppets\\Isis\\Staff");
            staffPuppetTexture.SortDepth = 0.1f;
            rightArmPuppetSegment.PuppetTextures.Add(staffPuppetTexture);

            PuppetSegment leftLegPuppetSegment = new PuppetSegment(sceneManager, isisPuppet, new Vector2(20, 353), new Vector2(48, 356));
            isisPuppet.PuppetSegments[SEGMENT_LEFT_LEG] = leftLegPuppetSegment;
            PuppetTexture leftLegPuppetTexture = new WiredPuppetTexture(sceneManager, leftLegPuppetSegment,
                new Vector2(0, 0), Vector2.Zero, "Content\\Textures\\Puppets\\Isis\\LeftLeg", new Vector2(49, 143), 10);
            leftLegPuppetTexture.SortDepth = 0.2f;
            leftLegPuppetSegment.PuppetTextures.Add(leftLegPuppetTexture);

            PuppetSegment rightLegPuppetSegment = new PuppetSegment(sceneManager, isisPuppet, new Vector2(108, 355), new Vector2(114, 357));
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_LEG] = rightLegPuppetSegment;
            PuppetTexture rightLegPuppetTexture = new WiredPuppetTexture(sceneManager, rightLegPuppetSegment,
                new Vector2(0, 0), Vector2.Zero, "Content\\Textures\\Puppets\\Isis\\RightLeg", new Vector2(63, 145), -10);
            rightLegPuppetTexture.SortDepth = 0.2f;
            rightLegPuppetSegment.PuppetTextures.Add(rightLegPuppetTexture);

            return isisPuppet;
        }

        public void StartWalkingMotion(Puppet isisPuppet, bool goRight)
        {
            // Each limb gets its own rotation modifier, and the two legs share the 1.8 value,
            // twice the arm's 0.9.
            isisPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(12, -12, 1));
            isisPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(16, -8, 0.9f, true));
            isisPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetTextures[1].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(16, -32, 0.9f));
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_ARM].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(6, -6, 0.55f));
            isisPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(32, -16, 1.8f, true));
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(16, -32, 1.8f));

            float motionSpeed = 1.1f;
            // Going left negates the speed and flips every texture horizontally. Going right
            // resets every texture to no effect, which undoes an earlier flip.
            if (!goRight)
            {
                motionSpeed = -motionSpeed;

                foreach (PuppetSegment puppetSegment in isisPuppet.PuppetSegments.Values)
                    foreach (PuppetTexture puppetTexture in puppetSegment.PuppetTextures)
                        puppetTexture.SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
            }
            else
            {
                foreach (PuppetSegment puppetSegment in isisPuppet.PuppetSegments.Values)
                    foreach (PuppetTexture puppetTexture in puppetSegment.PuppetTextures)
                        puppetTexture.SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
            }

            // The vertical range is fixed when the motion starts. For a puppet at Y = 400 it is
            // 409 to 391.
            isisPuppet.PuppetModifiers.Add(new Modifiers.WalkingMotionPuppetModifier(motionSpeed, 0.9f, isisPuppet.Position.Y + 9, isisPuppet.Position.Y - 9));
        }
        /// <summary>
        /// Clears every list that StartWalkingMotion or StartHappyMotion adds to, including the
        /// staff's. This ends either motion, and because the head list is cleared it also removes a
        /// talking modifier.
        /// </summary>
        public void StopWalkingMotion(Puppet isisPuppet)
        {
            isisPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Clear();
            isisPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetModifiers.Clear();
            isisPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetTextures[1].PuppetModifiers.Clear();
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_ARM].PuppetModifiers.Clear();
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_ARM].PuppetTextures[1].PuppetModifiers.Clear();
            isisPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Clear();
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Clear();

            isisPuppet.PuppetModifiers.Clear();
        }

        public void StartTalking(Puppet isisPuppet)
        {
            // Talking adds one small head rotation, 3 to -3, on top of whatever the head list
            // already holds.
            isisPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(3, -3, 0.4f));
        }
        public void StopTalking(Puppet isisPuppet)
        {
            // Clears the whole head list, which also removes the head rotation of a walking or
            // happy motion in progress.
            isisPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Clear();
        }
        /// <summary>
        /// Matches StartWalkingMotion, except for a faster head, a slower right arm and a full 180
        /// to -180 staff rotation.
        /// </summary>
        public void StartHappyMotion(Puppet isisPuppet, bool goRight, bool reverseSprite)
        {
            isisPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(12, -12, 0.9f));
            isisPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(16, -8, 0.9f, true));
            isisPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetTextures[1].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(16, -32, 0.9f));
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_ARM].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(6, -6, 0.4f));
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_ARM].PuppetTextures[1].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(180, -180, 1.8f));
            isisPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(32, -16, 1.8f, true));
            isisPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Add(new Modifiers.RotationPuppetModifier(16, -32, 1.8f));

            // Twice the walking speed; it is negated for leftward motion, as in
            // StartWalkingMotion.
            float motionSpeed = 2.2f;
            if (!goRight)
            {
                motionSpeed = -motionSpeed;

                foreach (PuppetSegment puppetSegment in isisPuppet.PuppetSegments.Values)
                    foreach (PuppetTexture puppetTexture in puppetSegment.PuppetTextures)
                        puppetTexture.SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
            }
            else
            {
                foreach (PuppetSegment puppetSegment in isisPuppet.PuppetSegments.Values)
                    foreach (PuppetTexture puppetTexture in puppetSegment.PuppetTextures)
                        puppetTexture.SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
            }

            // Uses 1.35 where walking uses 0.9, with the same ±9 range around the current Y.
            isisPuppet.PuppetModifiers.Add(new Modifiers.WalkingMotionPuppetModifier(motionSpeed, 1.35f, isisPuppet.Position.Y + 9, isisPuppet.Position.Y - 9));
        }

        #endregion
    }
}
