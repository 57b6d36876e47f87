using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.Modifiers;
using ProjectGlobals;

namespace BennuGameObjects.Menu
{
    /// <summary>
    /// A class that handles particle fx for cool wind effects
    /// </summary>
    public class WindParticleFX
    {
        #region Fields

        //Particle Systems
        private ParticleSystem frontParticleSystem;
        private ParticleSystem backParticleSystem;

        //Dust Emitters
        private LineEmitter backDustEmitter;
        private LineEmitter frontDustEmitter;
        private TimedTriggerController backDustController;
        private TimedTriggerController frontDustController;

        //The force in x 
        private Vector2 windForce;

        //Timer to detect when the wind will change
        private TimeSpan timeElapsed;

        //Max wind force
        private int maxWindForce;

        //Time before the wind will blow
        private int windChangeTime;

        //Whether the wind is blowing
        private bool isBlowing;

        //Whether the particles are showing
        private bool enabled;

        //Sound effects
        private SoundManagerComponent soundManagerComponent;
        private SoundEffectInstance windFX;
        private Fader fader;
        private float previousVolume;

        #endregion

        #region Properties

        public Vector2 WindForce
        {
            get { return windForce; }
        }

        public bool IsBlowing
        {
            get { return isBlowing; }
            set { isBlowing = value; }
        }

        /// <summary>
        /// Disabling slows dust to one trigger per 1000 ms. Enabling does not restore it; that
        /// happens the next time Update switches into blowing.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;

                //Dust less when disabled
                if (!enabled)
                    ToneDownDustEmitters();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new WindParticleFX object
        /// </summary>
        /// <param name="newSceneManager">The scene manager the dust is blown in</param>
        /// <param name="newFrontParticleSystem">The particle system to be used to draw in the front layer</param>
        /// <param name="newBackParticleSystem">The particle system to be used to draw in the back layer</param>
        /// <param name="newMaxWindForce">Max wind force</param>
        /// <param name="newSoundManagerComponent">The sound manager providing the wind sound</param>
        public WindParticleFX(SceneManager newSceneManager, ParticleSystem newFrontParticleSystem, ParticleSystem newBackParticleSystem, int newMaxWindForce, SoundManagerComponent newSoundManagerComponent)
        {
            frontParticleSystem = newFrontParticleSystem;
            backParticleSystem = newBackParticleSystem;
            maxWindForce = newMaxWindForce;

            windForce = Vector2.Zero;
            windChangeTime = 0;
            isBlowing = false;
            enabled = true;

            timeElapsed = TimeSpan.Zero;

            //Create dust emitters
            CreateDustEmitters(newSceneManager);

            //Sound effects
            soundManagerComponent = newSoundManagerComponent;

            // The loop starts at full volume as soon as the object is built, and Update fades it
            // from there.
            windFX = soundManagerComponent.GetSoundEffect("Wind").CreateInstance();
            windFX.Volume = 1;
            windFX.Pitch = 0;
            windFX.Pan = 0;
            windFX.IsLooped = true;
            windFX.Play();
            // previousVolume holds the target of the last fade so the next fade starts from it.
            fader = new Fader();
            previousVolume = 1;

            //Play looped wind
            if (windFX != null)
                windFX.Play();
        }

        private void CreateDustEmitters(SceneManager sceneManager)
        {
            //Create a line emitter for the angled dust on the back
            backDustEmitter = new LineEmitter(600, 600);
            backDustEmitter.Position = new Vector2(0, 300);
            backDustEmitter.Angle = MathHelper.ToRadians(-90);
            backDustEmitter.ParticleLifespan = 10000;
            backDustEmitter.ParticleScale = 0.05f;
            backDustEmitter.ParticleColor = Color.SandyBrown;
            backDustEmitter.ParticleOpacity = 0.8f;

            //Add to back particle system
            backParticleSystem.AddEmitter(backDustEmitter);

            //Create a line emitter for the angled dust on the front
            frontDustEmitter = new LineEmitter(400, 600);
            // The front emitter copies the back emitter's settings except opacity.
            frontDustEmitter.Position = backDustEmitter.Position;
            frontDustEmitter.Angle = backDustEmitter.Angle;
            frontDustEmitter.ParticleLifespan = backDustEmitter.ParticleLifespan;
            frontDustEmitter.ParticleScale = backDustEmitter.ParticleScale;
            frontDustEmitter.ParticleColor = backDustEmitter.ParticleColor;

            //Add to front particle system
            frontParticleSystem.AddEmitter(frontDustEmitter);			

            //Initially dust a lot of fast particles
            backDustController = new TimedTriggerController(50);
            backDustEmitter.ApplyModifier(backDustController);
            // Each emitter gets its own WindModifier on the same scene manager.
            backDustEmitter.ApplyModifier(new WindModifier(sceneManager));

            frontDustController = new TimedTriggerController(50);
            frontDustEmitter.ApplyModifier(frontDustController);
            frontDustEmitter.ApplyModifier(new WindModifier(sceneManager));
        }

        private void ToneDownDustEmitters()
        {
            frontDustController.Interval = 1000;
            backDustController.Interval = 1000;
        }

        public void Stop(bool immediate)
        {
            windFX.Stop(immediate);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the state of this object. Must be called every frame
        /// </summary>
        public void Update(GameTime gameTime)
        {
            //Add to the timeElapsed
            timeElapsed += gameTime.ElapsedGameTime;

            //We care only if we're enabled
            if (!enabled)
                return;

            //If it's time to change the wind blow
            if (timeElapsed.TotalMilliseconds > windChangeTime)
            {
                //Flip the current blowing state
                if (isBlowing)
                {
                    // Dust slows and the sound fades from the last target down to 0.2 over 2000.
                    ToneDownDustEmitters();

                    fader.Fade(previousVolume, 0.2f, 2000);
                    previousVolume = 0.2f;
                }
                else
                {
                    //Dust more while blowing
                    frontDustController.Interval = 50;
                    backDustController.Interval = 50;


                    //Random new wind force
                    windForce = new Vector2((float)GlobalSettings.Instance.Random.Next(maxWindForce), 0);

                    //Parameter according wind force
                    float force = windForce.X / 800;

                    //Trigger particles with strength according to the wind blow
                    backDustEmitter.ParticleSpeed = 150 + 200 * force;
                    backDustEmitter.DischargeQuantity = (uint)(7 * force);

                    //Set front emitter too
                    frontDustEmitter.ParticleSpeed = 250 + 400 * force;
                    frontDustEmitter.DischargeQuantity = (uint)(5 * force);

                    // The target volume is four times the relative force. Example: max 1000 and
                    // force 300 give 1.2; the fader gets 1.2, but previousVolume and the applied
                    // volume are capped at 1.
                    fader.Fade(previousVolume, windForce.X * 4 / maxWindForce, 2000);
                    previousVolume = Math.Min(windForce.X * 4 / maxWindForce, 1);
                }

                //Now I'm blowing/not blowing
                isBlowing = !isBlowing;
                frontDustEmitter.Trigger();
                backDustEmitter.Trigger();

                //Random time before the next change
                windChangeTime = 5000 + GlobalSettings.Instance.Random.Next(5000);
                timeElapsed = TimeSpan.Zero;
            }
            else
                windFX.Volume = Math.Min(fader.UpdateVolume(), 1);
        }

        /// <summary>
        /// Releases the wind sound instance and the sound manager reference.
        /// </summary>
        public void DisposeReferences()
        {
            windFX.Dispose();
            soundManagerComponent = null;
        }
        #endregion
    }
}
