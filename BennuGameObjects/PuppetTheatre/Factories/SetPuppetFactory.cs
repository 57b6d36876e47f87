/*
 * Builds a six-segment puppet out of textured parts, then animates it by adding modifiers to lists
 * and clearing those lists again. CreatePuppet makes a Puppet and stores one PuppetSegment under
 * each SEGMENT_* key. It gives each segment one or two textures with a sort depth, and five of the
 * six segments get a WiredPuppetTexture as their first texture. The Start methods append
 * RotationPuppetModifier objects to segment and texture lists, and the walking and happy ones also
 * add a WalkingMotionPuppetModifier to the puppet itself; the Stop methods clear those lists. The
 * motion methods rely on the keys and texture order set up in CreatePuppet, so they expect a
 * puppet built here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.PuppetTheatre.Modifiers;

namespace BennuGameObjects.PuppetTheatre.Factories
{
    /// <summary>
    /// Represents Seth's character.
    /// </summary>
    public class SetPuppetFactory : PuppetFactory
    {
        #region Constants
        /// <summary>
        /// Keys into Puppet.PuppetSegments. CreatePuppet stores each segment under one of these
        /// strings, and every motion method looks segments up by the same constant, so the two
        /// sides stay matched only through these values.
        /// </summary>
        public const string SEGMENT_HEAD = "Head";
        public const string SEGMENT_TORSO = "Torso";
        public const string SEGMENT_LEFT_ARM = "LeftArm";
        public const string SEGMENT_RIGHT_ARM = "RightArm";
        public const string SEGMENT_LEFT_LEG = "LeftLeg";
        public const string SEGMENT_RIGHT_LEG = "RightLeg";
        #endregion

        /// <summary>
        /// Creates the puppet.
        /// </summary>
        public override Puppet CreatePuppet(SceneManager sceneManager)
        {
            // Overrides the base factory entry point and always passes true for startOnCreate.
            return CreatePuppet(sceneManager, true);
        }

        /// <summary>
        /// Creates the puppet.
        /// </summary>
        /// <param name="sceneManager">The scene manager.</param>
        /// <param name="startOnCreate">Should the puppet start its physics simulation on creation.</param>
        public Puppet CreatePuppet(SceneManager sceneManager, bool startOnCreate)
        {
            #region Main Puppet
            // Root object for the character; each segment below is built with this puppet as its
            // parent, and each texture with its segment.
            Puppet puppet = new Puppet(sceneManager, new Vector2(0, 0), new Vector2(85, 210));
            #endregion

            #region Head
            PuppetSegment head = new PuppetSegment(sceneManager, puppet, new Vector2(12, 0), new Vector2(79, 110));
            // Registering under SEGMENT_HEAD is how StartTalking, StopTalking and the motion
            // methods find this segment later.
            puppet.PuppetSegments[SEGMENT_HEAD] = head;

            // Added first, so this is PuppetTextures[0] of the head and the hair below is [1]; the
            // extra Vector2 and float arguments exist only on the WiredPuppetTexture constructor.
            PuppetTexture headTexture = new WiredPuppetTexture(sceneManager, head,  new Vector2(0, 0), 
                Vector2.Zero, "Content\\Textures\\Puppets\\Set\\Head", new Vector2(127, 92), -5.0f);
            // The head gets 0.3 and the hair 0.1, so the two textures of one segment carry
            // different depths; keep their relative values when changing either.
            headTexture.SortDepth = 0.3f;
            head.PuppetTextures.Add(headTexture);

            headTexture = new PuppetTexture(sceneManager, head, new Vector2(60, 107), 
                Vector2.Zero, "Content\\Textures\\Puppets\\Set\\Hair");
            headTexture.SortDepth = 0.1f;
            head.PuppetTextures.Add(headTexture);
            #endregion

            #region Torso
            // The torso is the only segment without a WiredPuppetTexture, and no method in this
            // class ever adds a modifier to it.
            PuppetSegment torso = new PuppetSegment(sceneManager, puppet, new Vector2(41, 105), new Vector2(80, 105));
            puppet.PuppetSegments[SEGMENT_TORSO] = torso;

            PuppetTexture torsoTexture = new PuppetTexture(sceneManager, torso, new Vector2(0, 0), 
                Vector2.Zero, "Content\\Textures\\Puppets\\Set\\Torso");
            torsoTexture.SortDepth = 0.2f;
            torso.PuppetTextures.Add(torsoTexture);
            #endregion

            #region Left Arm
            PuppetSegment leftArm = new PuppetSegment(sceneManager, puppet, new Vector2(15, 114), new Vector2(42, 115));
            puppet.PuppetSegments[SEGMENT_LEFT_ARM] = leftArm;

            // Order matters here: this wired arm texture goes in first, so the ankh texture added
            // next sits at index 1. StartWalkingMotion, StartHappyMotion and StopWalkingMotion all
            // address that texture as PuppetTextures[1], so inserting another texture before the
            // ankh would make them act on the wrong one.
            PuppetTexture leftArmTexture = new WiredPuppetTexture(sceneManager, leftArm, new Vector2(0, 0), 
                Vector2.Zero, "Content\\Textures\\Puppets\\Set\\LeftArm", new Vector2(3, 180), 10.0f);
            leftArmTexture.SortDepth = 0.1f;
            leftArm.PuppetTextures.Add(leftArmTexture);

            // ANKH PUPPET TEXTURE
            leftArmTexture = new PuppetTexture(sceneManager, leftArm, new Vector2(-15, 181), 
                new Vector2(21, 5), "Content\\Textures\\Puppets\\Set\\Ankh");
            leftArmTexture.SortDepth = 0.1f;
            leftArm.PuppetTextures.Add(leftArmTexture);
            #endregion

            #region Right Arm
            PuppetSegment rightArm = new PuppetSegment(sceneManager, puppet, new Vector2(123, 111), new Vector2(125, 113));
            puppet.PuppetSegments[SEGMENT_RIGHT_ARM] = rightArm;

            // Unlike the left arm, no method indexes this segment's textures, so the staff never
            // gets a modifier of its own; only the right arm segment does.
            PuppetTexture rightArmTexture = new WiredPuppetTexture(sceneManager, rightArm, new Vector2(0, 0), 
                Vector2.Zero, "Content\\Textures\\Puppets\\Set\\RightArm", new Vector2(81, 173), 10.0f);
            rightArmTexture.SortDepth = 0.1f;
            rightArm.PuppetTextures.Add(rightArmTexture);

            // STAFF
            rightArmTexture = new PuppetTexture(sceneManager, rightArm, new Vector2(68, -31), 
                new Vector2(12, 205), "Content\\Textures\\Puppets\\Set\\Staff");
            rightArmTexture.SortDepth = 0.1f;
            rightArm.PuppetTextures.Add(rightArmTexture);
            #endregion

            #region Left Leg
            PuppetSegment leftLeg = new PuppetSegment(sceneManager, puppet, new Vector2(24, 353), new Vector2(48, 356));
            puppet.PuppetSegments[SEGMENT_LEFT_LEG] = leftLeg;

            // The legs take 0.2 like the torso, while the arms and their held items take 0.1.
            PuppetTexture leftLegTexture = new WiredPuppetTexture(sceneManager, leftLeg, new Vector2(0, 0), 
                Vector2.Zero, "Content\\Textures\\Puppets\\Set\\LeftLeg", new Vector2(49, 143), 10.0f);
            leftLegTexture.SortDepth = 0.2f;
            leftLeg.PuppetTextures.Add(leftLegTexture);
            #endregion

            #region Right Leg
            PuppetSegment rightLeg = new PuppetSegment(sceneManager, puppet, new Vector2(112, 355), new Vector2(114, 357));
            puppet.PuppetSegments[SEGMENT_RIGHT_LEG] = rightLeg;

            PuppetTexture rightLegTexture = new WiredPuppetTexture(sceneManager, rightLeg, new Vector2(0, 0), 
                Vector2.Zero, "Content\\Textures\\Puppets\\Set\\RightLeg", new Vector2(63, 145), -10.0f);
            rightLegTexture.SortDepth = 0.2f;
            rightLeg.PuppetTextures.Add(rightLegTexture);
            #endregion

            // This method adds no modifiers, so nothing is animated until one of the Start methods
            // is called on the result.
            return puppet;
        }

        /// <summary>
        /// Starts the walking motion.
        /// </summary>
        public void StartWalkingMotion(Puppet setPuppet, bool goRight)
        {
            // Rotational simulation
            setPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(
                new RotationPuppetModifier(12, -12, 1.0f, false));
            // Each call appends to these lists rather than replacing what is there. Calling
            // StartWalkingMotion twice without StopWalkingMotion therefore leaves two modifiers on
            // every list it touches.
            setPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetModifiers.Add(
                new RotationPuppetModifier(16, -8, 0.9f, true));
            // Index 1 is the ankh texture from CreatePuppet, so it gets a modifier of its own in
            // addition to the one on the left arm segment.
            setPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetTextures[1].PuppetModifiers.Add(
                new RotationPuppetModifier(16, -32, 0.9f, false));
            setPuppet.PuppetSegments[SEGMENT_RIGHT_ARM].PuppetModifiers.Add(
                new RotationPuppetModifier(6, -6, 0.55f, false));
            setPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Add(
                new RotationPuppetModifier(32, -16, 1.8f, true));
            setPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Add(
                new RotationPuppetModifier(16, -32, 1.8f, false));
            
            // Walk simulation
            float xSpeed =  1.1f;

            // Reverse movement
            if (!goRight)
            {
                // With goRight false the speed becomes -1.1 instead of 1.1, and every texture on
                // every segment is mirrored to match the direction.
                xSpeed = -xSpeed;

                // Flip the clip
                foreach (PuppetSegment segment in setPuppet.PuppetSegments.Values)
                {
                     foreach (PuppetTexture puppetTexture in segment.PuppetTextures)
                     {
                        puppetTexture.SpriteEffects = SpriteEffects.FlipHorizontally;
                     }
                }
            }
            else
            {
                // Force the sprite to flip correctly
                foreach (PuppetSegment segment in setPuppet.PuppetSegments.Values)
                {
                     foreach (PuppetTexture puppetTexture in segment.PuppetTextures)
                     {
                        // Setting None explicitly undoes a FlipHorizontally left by an earlier
                        // leftward call, since nothing else in this class resets SpriteEffects.
                        puppetTexture.SpriteEffects = SpriteEffects.None;
                     }
                }
            }

            // The two Y arguments are computed from the puppet's position at the moment of the
            // call. For example, a Position.Y of 300 passes 309 and 291, and later moves of the
            // puppet do not change those numbers.
            setPuppet.PuppetModifiers.Add(new WalkingMotionPuppetModifier(xSpeed,
                0.9f, setPuppet.Position.Y + 9, setPuppet.Position.Y - 9, true));
        }

        /// <summary>
        /// Stops the walking motion.
        /// </summary>
        public void StopWalkingMotion(Puppet setPuppet)
        {
            // Clears everything on these lists, not only what StartWalkingMotion added. A talking
            // modifier on the head goes as well, and so does everything from StartHappyMotion,
            // which fills the same seven lists.
            setPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Clear();
            setPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetModifiers.Clear();
            setPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetTextures[1].PuppetModifiers.Clear();
            setPuppet.PuppetSegments[SEGMENT_RIGHT_ARM].PuppetModifiers.Clear();
            setPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Clear();
            setPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Clear();

            // Removes the puppet-level WalkingMotionPuppetModifier; the SpriteEffects set by the
            // Start method are left as they were.
            setPuppet.PuppetModifiers.Clear();
        }

        /// <summary>
        /// Starts the talking motion.
        /// </summary>
        public void StartTalking(Puppet setPuppet)
        {
            // Rotational simulation
            setPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(
                new RotationPuppetModifier(3, -3, 0.2f, false));
        }

        /// <summary>
        /// Stops the talking motion.
        /// </summary>
        public void StopTalking(Puppet setPuppet)
        {
            // Clears the whole head list, so while walking or happy motion runs, the head loses
            // that motion's rotation modifier too, and the other segments keep theirs.
            setPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Clear();
        }

        /// <summary>
        /// Starts the happy motion.
        /// </summary>
        public void StartHappyMotion(Puppet setPuppet, bool goRight, bool reverseSprite)
        {
            // Rotational simulation
            setPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(
                new RotationPuppetModifier(12, -12, 0.9f, false));
            // Fills the same lists as StartWalkingMotion with the same arguments, except 0.9
            // instead of 1.0 for the head and 0.6 instead of 0.55 for the right arm.
            setPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetModifiers.Add(
                new RotationPuppetModifier(16, -8, 0.9f, true));
            setPuppet.PuppetSegments[SEGMENT_LEFT_ARM].PuppetTextures[1].PuppetModifiers.Add(
                new RotationPuppetModifier(16, -32, 0.9f, false));
            setPuppet.PuppetSegments[SEGMENT_RIGHT_ARM].PuppetModifiers.Add(
                new RotationPuppetModifier(6, -6, 0.6f, false));
            setPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Add(
                new RotationPuppetModifier(32, -16, 1.8f, true));
            setPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Add(
                new RotationPuppetModifier(16, -32, 1.8f, false));
            
            // Walk simulation
            float xSpeed = 2.2f;

            // Reverse movement
            if (!goRight)
            {
                // Speed here is 2.2, twice the walking value, and becomes -2.2 when goRight is
                // false.
                xSpeed = -xSpeed;

                // Flip the clip
                foreach (PuppetSegment segment in setPuppet.PuppetSegments.Values)
                {
                     foreach (PuppetTexture puppetTexture in segment.PuppetTextures)
                     {
                        puppetTexture.SpriteEffects = SpriteEffects.FlipHorizontally;
                     }
                }
            }
            else
            {
                // Force the sprite to flip correctly
                foreach (PuppetSegment segment in setPuppet.PuppetSegments.Values)
                {
                     foreach (PuppetTexture puppetTexture in segment.PuppetTextures)
                     {
                        puppetTexture.SpriteEffects = SpriteEffects.None;
                     }
                }
            }

            // Passes 1.35 where StartWalkingMotion passes 0.9. There is no separate stop for this
            // motion: StopWalkingMotion clears this modifier and all the rotations above.
            setPuppet.PuppetModifiers.Add(new WalkingMotionPuppetModifier(xSpeed,
                1.35f, setPuppet.Position.Y + 9, setPuppet.Position.Y - 9, true));
        }
    }
}
