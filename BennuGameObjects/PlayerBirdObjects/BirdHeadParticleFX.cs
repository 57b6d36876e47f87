/*
 * Drives a fire effect that follows a bird head, made of a circular ball emitter and a trail
 * emitter in one emitter group. The group starts in the back particle system and moves to the
 * front one when destruction begins. Colours come from a static palette blended between two game
 * colours, while opacity switches between a blue and a non-blue modifier set. StartFlaring, Update
 * and StopFlaring form a timed flare cycle on the head modifier. Update also settles the tail
 * modifier's block-burning and colour-transfer states once their target is gone, and it triggers
 * the group on every call, so particles are emitted only while it is called.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.Modifiers;
using BennuGameObjects.Scene.Blocks;

namespace BennuGameObjects.PlayerBirdObjects
{
    /// <summary>
    /// Owns one EmitterGroup per bird head, named from the head's Id, so BeginDestruction can find
    /// it by that same name and remove it from the back particle system.
    /// </summary>
    public class BirdHeadParticleFX
    {
        #region Fields

        //Color arrays
        static Color[] colors =
        {
            new Color(24,24,8),new Color(48,48,16),new Color(72,72,24),new Color(92, 92, 64),
            new Color(8,8,8),new Color(24,24,24),new Color(24,24,24),new Color(48,48,48),
            new Color(28,8,8),new Color(56,16,16),new Color(72,32,32),new Color(170,64,64)
        };

        //Other constants
        private const float FLARE_DURATION = 500f;

        //Bird Head
        private BirdHead birdHead;

        //Background particle system and fire emitter group
        private ParticleSystem frontParticleSystem;
        /// <summary>
        /// The constructor adds the group to this system; the front system only receives it in
        /// BeginDestruction.
        /// </summary>
        private ParticleSystem backParticleSystem;

        //Fire emitter group
        private EmitterGroup fireEmitterGroup;
        private Emitter ballEmitter;
        private Emitter trailEmitter;

        //Modifiers
        //For changing color
        private Color2Modifier ballColorModifier;
        private Color2Modifier trailColorModifier;

        //For changing opacity corresponding to different colors
        private Opacity3Modifier ballOpacityModifier;
        private Opacity3Modifier trailOpacityModifier;
        private Opacity3Modifier blueBallOpacityModifier;
        private Opacity3Modifier blueTrailOpacityModifier;
        /// <summary>
        /// Holds whichever of the plain or blue ball opacity modifier is presently applied;
        /// ChangeColor removes this exact instance before swapping, so it must always reference the
        /// applied one.
        /// </summary>
        private Opacity3Modifier currentBallOpacityModifier;
        private Opacity3Modifier currentTrailOpacityModifier;

        //Flames
        private BennuFireModifier headModifier;
        private BennuFireModifier tailModifier;
        /// <summary>
        /// Wall-clock start of the current flare, compared by Update against FLARE_DURATION (500
        /// ms); StartFlaring also resets it when a block is touched, which lengthens the flare.
        /// </summary>
        private DateTime flaringStartTime;

        #endregion

        #region Constructors

        public BirdHeadParticleFX(ParticleSystem newFrontParticleSystem, ParticleSystem newBackParticleSystem, BirdHead newBirdHead)
        {
            //Set local variables
            birdHead = newBirdHead;
            frontParticleSystem = newFrontParticleSystem;
            backParticleSystem = newBackParticleSystem;

            //Create particle effects
            CreateParticleFX(newBackParticleSystem);
        }

        #endregion

        #region Methods

        #region Color

        /// <summary>
        /// Picks four consecutive palette entries, in the order ball start, ball mid, trail start,
        /// trail mid: indices 0 to 3 for Yellow, 4 to 7 for Blue, and 8 to 11 for every other
        /// GameColor.
        /// </summary>
        private void GetParticleColors(GameColor color, out Color initialBallColor, out Color midBallColor, out Color initialTrailColor, out Color midTrailColor)
        {
            switch (color)
            {
                case GameColor.Yellow:
                    initialBallColor = colors[0];
                    midBallColor = colors[1];
                    initialTrailColor = colors[2];
                    midTrailColor = colors[3];
                    break;

                case GameColor.Blue:
                    initialBallColor = colors[4];
                    midBallColor = colors[5];
                    initialTrailColor = colors[6];
                    midTrailColor = colors[7];
                    break;

                default:
                    initialBallColor = colors[8];
                    midBallColor = colors[9];
                    initialTrailColor = colors[10];
                    midTrailColor = colors[11];
                    break;
            }
        }

        /// <summary>
        /// Blends each channel linearly as old*(1-p)+new*p and truncates to a byte, so p=0 keeps
        /// the previous palette and p=1 gives the new one; for example, the Yellow ball start red
        /// of 24 and the Blue one of 8 give 16 at p=0.5. The old colour modifiers are removed and
        /// fresh ones applied on every call, so it can be called repeatedly across a transition.
        /// </summary>
        public void ChangeColor(GameColor previousColor, GameColor newColor, float p)
        {
            //Get parameters
            Color initialBallColor, midBallColor, initialTrailColor, midTrailColor;
            GetParticleColors(previousColor, out initialBallColor, out midBallColor, out initialTrailColor, out midTrailColor);
            Color initialBallColor2, midBallColor2, initialTrailColor2, midTrailColor2;
            GetParticleColors(newColor, out initialBallColor2, out midBallColor2, out initialTrailColor2, out midTrailColor2);

            //Remove color modifiers
            ballEmitter.RemoveModifier(ballColorModifier);
            trailEmitter.RemoveModifier(trailColorModifier);

            //Build intermediate colors
            initialBallColor2 = new Color(
                (byte)(initialBallColor.R * (1 - p) + initialBallColor2.R * p),
                (byte)(initialBallColor.G * (1 - p) + initialBallColor2.G * p),
                (byte)(initialBallColor.B * (1 - p) + initialBallColor2.B * p));

            midBallColor2 = new Color(
                (byte)(midBallColor.R * (1 - p) + midBallColor2.R * p),
                (byte)(midBallColor.G * (1 - p) + midBallColor2.G * p),
                (byte)(midBallColor.B * (1 - p) + midBallColor2.B * p));

            initialTrailColor2 = new Color(
                (byte)(initialTrailColor.R * (1 - p) + initialTrailColor2.R * p),
                (byte)(initialTrailColor.G * (1 - p) + initialTrailColor2.G * p),
                (byte)(initialTrailColor.B * (1 - p) + initialTrailColor2.B * p));

            midTrailColor2 = new Color(
                (byte)(midTrailColor.R * (1 - p) + midTrailColor2.R * p),
                (byte)(midTrailColor.G * (1 - p) + midTrailColor2.G * p),
                (byte)(midTrailColor.B * (1 - p) + midTrailColor2.B * p));

            //Create and apply new color modifiers
            ballColorModifier = new Color2Modifier(ref initialBallColor2, ref midBallColor2, 32);
            trailColorModifier = new Color2Modifier(ref initialTrailColor2, ref midTrailColor2, 32);
            ballEmitter.ApplyModifier(ballColorModifier);
            trailEmitter.ApplyModifier(trailColorModifier);

            //If changing between blue and not blue
            if (newColor == GameColor.Blue || previousColor == GameColor.Blue)
            {
                //Remove old opacity modifier
                ballEmitter.RemoveModifier(currentBallOpacityModifier);
                trailEmitter.RemoveModifier(currentTrailOpacityModifier);

                //Choose according opacity modifier
                if (newColor == GameColor.Blue)
                {
                    // The swap only happens when Blue is involved, because every non-blue colour
                    // shares the same plain opacity modifiers.
                    currentBallOpacityModifier = blueBallOpacityModifier;
                    currentTrailOpacityModifier = blueTrailOpacityModifier;
                }
                else
                {
                    currentBallOpacityModifier = ballOpacityModifier;
                    currentTrailOpacityModifier = trailOpacityModifier;
                }

                //Apply new opacity modifer
                ballEmitter.ApplyModifier(currentBallOpacityModifier);
                trailEmitter.ApplyModifier(currentTrailOpacityModifier);
            }
        }

        #endregion

        #region Creating Particle Effects

        /// <summary>
        /// Builds both emitters and registers the group on the given system, which is the back one
        /// when called from the constructor.
        /// </summary>
        private void CreateParticleFX(ParticleSystem particleSystem)
        {
            //Create fire emitter group
            fireEmitterGroup = new EmitterGroup("BennuFire" + birdHead.Id, particleSystem.UseZoomMatrix);

            //Load fire image strip
            if (!particleSystem.ImageStrips.ContainsKey("fire"))
            {
                // The strip is stored on the particle system and shared by every bird head drawing
                // there, so it is added only when the system lacks it.
                ImageStrip fire = new ImageStrip("fire");
                fire.Asset = @"Content\Textures\Particles\fire";
                fire.FrameHeight = 64;
                fire.FrameWidth = 64;
                fire.Frames = 4;
                particleSystem.ImageStrips.Add("fire", fire);
            }

            //Create particle spark emitter
            ballEmitter = new CircleEmitter(400, 0, false, CircleEmitter.RadialSpread.Random);
            ballEmitter.DischargeQuantity = 2;
            ballEmitter.ParticleLifespan = 1400;
            ballEmitter.ParticleSpeed = 15;
            ballEmitter.ParticleSpeedRange = 2;
            // The head modifier is built with false and the tail modifier with true; Update and
            // StartFlaring read their flame states to run the flare and block-burning cycle.
            ballEmitter.Position = birdHead.Position;

            //Apply head and modifier
            headModifier = new BennuFireModifier(birdHead, false);
            ballEmitter.ApplyModifier(headModifier);

            //Choose according opacity modifier
            ballOpacityModifier = new Opacity3Modifier(0, 0.45f, 0.1f, 0, 32);
            // Blue gets its own opacity curve with a non-zero start and end. Both plain and blue
            // instances are kept so that ChangeColor can swap them without rebuilding.
            blueBallOpacityModifier = new Opacity3Modifier(0.4f, 0.75f, 0.5f, 0.4f, 32);

            if (birdHead.GameColor == GameColor.Blue)
                currentBallOpacityModifier = blueBallOpacityModifier;
            else
                currentBallOpacityModifier = ballOpacityModifier;

            //Apply modifiers
            ballEmitter.ApplyModifier(currentBallOpacityModifier);
            ballEmitter.ApplyModifier(new Scale2Modifier(0.45f, 0.35f));
            ballEmitter.ImageStrip = "fire";
            ballEmitter.Frame = 4;

            //Add to emitter group
            fireEmitterGroup.AddEmitter(ballEmitter);

            //Create gray emitter/
            trailEmitter = new Emitter(300);
            trailEmitter.DischargeQuantity = 2;
            trailEmitter.ParticleLifespan = 400;
            trailEmitter.ParticleSpeed = 75;
            trailEmitter.ParticleSpeedRange = 15;
            trailEmitter.Position = birdHead.Position;

            //Apply tail and modifier
            tailModifier = new BennuFireModifier(birdHead, true);
            trailEmitter.ApplyModifier(tailModifier);

            //Choose according opacity modifier
            trailOpacityModifier = new Opacity3Modifier(0, 0.5f, 0.25f, 0, 32);
            blueTrailOpacityModifier = new Opacity3Modifier(0.4f, 0.75f, 0.5f, 0.4f, 32);

            if (birdHead.GameColor == GameColor.Blue)
                currentTrailOpacityModifier = blueTrailOpacityModifier;
            else
                currentTrailOpacityModifier = trailOpacityModifier;

            trailEmitter.ApplyModifier(currentTrailOpacityModifier);
            trailEmitter.ApplyModifier(new Scale2Modifier(0.5f, 0.3f));
            trailEmitter.ImageStrip = "fire";
            trailEmitter.Frame = 4;

            //Add to emitter group
            fireEmitterGroup.AddEmitter(trailEmitter);

            //Add emitter group to particle system
            particleSystem.AddEmitterGroup(fireEmitterGroup);

            // Passing the head's colour twice with p=1 builds the colour modifiers from its own
            // palette. For Blue it also removes and re-applies the blue opacity modifiers added
            // above.
            ChangeColor(birdHead.GameColor, birdHead.GameColor, 1);
        }

        #endregion

        #region Destroying

        /// <summary>
        /// Moves the group from the back to the front particle system. The ContainsEmitterGroup
        /// check stops repeated calls from adding it twice, and the larger lifespan and speeds are
        /// assigned rather than added, so they don't accumulate.
        /// </summary>
        public void BeginDestruction()
        {
            //Remove and add the emitter group to front particle group
            //So that the flame will appear on the top of other sprites
            backParticleSystem.RemoveEmitterGroup("BennuFire" + birdHead.Id);

            //Check if fire emitter is previously added to front particle system and play flame emitter group if not
            if (!frontParticleSystem.ContainsEmitterGroup("BennuFire" + birdHead.Id))
            {
                //Change flame to a larger one
                ballEmitter.ParticleLifespan = 2800;
                ballEmitter.ParticleSpeed = 45;
                ballEmitter.ParticleSpeedRange = 15;

                frontParticleSystem.AddEmitterGroup(fireEmitterGroup);
            }
        }

        #endregion

        #region Updating

        /// <summary>
        /// Resolves the flame states in order. An expired flare is stopped, and if the tail is
        /// still burning a block the head is parked in TailIsAway. A tail whose block has become
        /// null returns to Normal and releases a waiting head. A tail moving back from a source
        /// that has become null also returns to Normal.
        /// </summary>
        public void Update()
        {
            //Trigger fire emitter group
            fireEmitterGroup.Trigger();

            //Check flame burning state and change when appropriate
            if (headModifier.CurrentFlameState == BennuFireModifier.FlameState.Flaring)
            {
                // Example: a flare started at time t ends on the first Update after t+500 ms;
                // because DateTime.Now is wall-clock time, the duration does not follow game time.
                if ((DateTime.Now - flaringStartTime).TotalMilliseconds > FLARE_DURATION)
                {
                    StopFlaring();

                    //If the tail is still burning a block then mark the head as waiting for the tail
                    if (tailModifier.CurrentFlameState == BennuFireModifier.FlameState.BurningBlock)
                        headModifier.CurrentFlameState = BennuFireModifier.FlameState.TailIsAway;
                }
            }

            // This check runs after the flare check, so a head set to TailIsAway above is released
            // in the same call if the block is already null.
            if (tailModifier.CurrentFlameState == BennuFireModifier.FlameState.BurningBlock &&
                tailModifier.Block == null)
            {
                tailModifier.CurrentFlameState = BennuFireModifier.FlameState.Normal;

                if (headModifier.CurrentFlameState == BennuFireModifier.FlameState.TailIsAway)
                    headModifier.CurrentFlameState = BennuFireModifier.FlameState.Normal;
            }

            //If the tail is moving back but has no source object anymore
            if (tailModifier.CurrentFlameState == BennuFireModifier.FlameState.MovingFromObject &&
                tailModifier.SourceSceneObject == null)
            {
                tailModifier.CurrentFlameState = BennuFireModifier.FlameState.Normal;
            }
        }

        #endregion

        #region Flares Flame

        /// <summary>
        /// The +55 speed and +10 range boost is applied only from the Normal state, so a second
        /// call while flaring does not stack it. A non-null block sends the tail to burn it
        /// whatever the head state, and restarts the 500 ms flare timer from this touch.
        /// </summary>
        public void StartFlaring(Block touchedBlock)
        {
            if (headModifier.CurrentFlameState == BennuFireModifier.FlameState.Normal)
            {
                //Decorate fire
                ballEmitter.ParticleSpeed += 55;
                ballEmitter.ParticleSpeedRange += 10;

                headModifier.CurrentFlameState = BennuFireModifier.FlameState.Flaring;
                flaringStartTime = DateTime.Now;
            }

            //If the head has a touch then change flame state of the tail
            if (touchedBlock != null)
            {
                //If the tail is presently attached to a block then set tail position to that block
                if (tailModifier.Block != null)
                    tailModifier.currentPosition = touchedBlock.Position;

                // The check above runs before this assignment, so only a tail that already had a
                // block has its position moved straight to the newly touched one.
                tailModifier.Block = touchedBlock;
                tailModifier.CurrentFlameState = BennuFireModifier.FlameState.BurningBlock;
                flaringStartTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Subtracts exactly the +55 speed and +10 range that StartFlaring adds, so one call per
        /// flare restores the values set before it, as Update does when the flare expires.
        /// </summary>
        public void StopFlaring()
        {
            //Decorate fire
            ballEmitter.ParticleSpeed -= 55;
            ballEmitter.ParticleSpeedRange -= 10;

            headModifier.CurrentFlameState = BennuFireModifier.FlameState.Normal;
        }

        #endregion

        #region Color Transferring

        /// <summary>
        /// Ignored while the tail is already MovingToObject, so the first source object is kept
        /// until the tail leaves that state.
        /// </summary>
        public void GetColorFromSceneObject(SceneObject sceneObject)
        {
            //Check flame burning state
            if (tailModifier.CurrentFlameState != BennuFireModifier.FlameState.MovingToObject)
            {
                tailModifier.SourceSceneObject = sceneObject;
                tailModifier.CurrentFlameState = BennuFireModifier.FlameState.MovingToObject;
            }
        }

        #endregion
        #endregion
    }
}
