#region File Description
//-----------------------------------------------------------------------------
// This contains the code for the intro sequence
//-----------------------------------------------------------------------------
#endregion

#region Using directives
using System;
using System.Collections.Generic;
using BennuGameObjects.GUI;
using BennuGameObjects.Modifiers;
using BennuGameObjects.Menu;
using BennuGameObjects.PuppetTheatre;
using BennuGameObjects.PuppetTheatre.FX;
using BennuGameObjects.PuppetTheatre.Modifiers;
using BennuGameObjects.PuppetTheatre.Factories;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Scene;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectGlobals;
#endregion

namespace BennuGameObjects.CutSequences
{
    /// <summary>
    /// This scene manager handles the introduction to the game
    /// </summary>
    public class IntroSequenceSceneManager : SceneManager
    {
        #region Fields

        /// <summary>
        /// A key to retrieve the fire image strip
        /// </summary>
        public const string FIRE_IMAGE_STRIP_KEY = "IntroFire";

        /// <summary>
        /// The factory to create bennu puppets
        /// </summary>
        BennuPuppetFactory bennuPuppetFactory;

        /// <summary>
        /// The factory to create set puppets
        /// </summary>
        SetPuppetFactory setPuppetFactory;
        
        /// <summary>
        /// The introduction's Bennu puppet
        /// </summary>
        Puppet bennuPuppet;

        /// <summary>
        /// The introduction's Set puppet
        /// </summary>
        Puppet setPuppet;

        /// <summary>
        /// Holds a reference to the currently active puppet
        /// </summary>
        PuppetSceneObject currentPuppetSceneObject;

        /// <summary>
        /// The modifier that allows the Set puppet make its staff rotate
        /// </summary>
        RotationPuppetModifier setStaffModifier;

        /// <summary>
        /// The scene object that represents the title screen
        /// </summary>
        DrawingSceneObject titleScreenSceneObject;

        /// <summary>
        /// The particle FX displayed while Bennu is falling
        /// </summary>
        WindParticleFX windParticleFX;

        /// <summary>
        /// The particle FX that represents the feather trail left behind Bennu
        /// </summary>
        BirdTailParticleFX birdTailParticleFX;

        /// <summary>
        /// The particle FX that represents the particle trails that leave Set's staff
        /// </summary>
        StaffParticleFX staffParticleFX;

        /// <summary>
        /// The particle emitter that creates the sun in the middle of the intro
        /// </summary>
        Emitter sunEmitter;

        /// <summary>
        /// The text frame sequence for the intro sequence
        /// </summary>
        TextFrameSequence textFrameSequence;

        /// <summary>
        /// The text frame displayin while the intro screen is scrolling down
        /// </summary>
        TextFrame initialTextFrame;

        /// <summary>
        /// The text frame with Bennu's line at the beginning of the intro
        /// </summary>
        TextFrame bennuTextFrame;

        /// <summary>
        /// The text frame that informs the player about the "skip text" keys
        /// </summary>
        TextFrame keysTextFrame;

        /// <summary>
        /// Keeps track of whether the "skip text" text frame has been displayed
        /// </summary>
        bool skipTextDisplayed;

        /// <summary>
        /// Keeps track of the time when the Set puppet hits Bennu
        /// </summary>
        DateTime explosionStartTime;

        /// <summary>
        /// Keeps track of what event the scene manager is suppose to handle next
        /// </summary>
        enum TimelineEvent
        {
            /// <summary>
            /// The order is significant because AdvanceToNextEvent steps to the next member.
            /// InitialText, BennuHeadLanded and SetStopped have no case in Update, so the timeline
            /// leaves them only through the event handlers StartScrollingDown, ScrollUp and
            /// ExplodeBennu.
            /// </summary>
            InitialText,
            ScrollingDown,
            EmptyScene,
            BennuFlying,
            BennuLanding,
            BennuLanded,
            BennuResting,
            BennuTalking,
            SetWalking,
            SetStopping,
            SetStopped,
            BennuExploding,
            BennuHeadLanded,
            ScrollingUp,
            BennuTitleScreen,
        }
        TimelineEvent timelineEvent;
        #endregion

        #region Construction and Initialization

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="game"></param>
        /// <param name="newPhysicsSimulator"></param>
        /// <param name="newSoundManagerComponent"></param>
        /// <param name="newKeyboardInputComponent"></param>
        /// <param name="newMouseInputComponent"></param>
        /// <param name="newGameEditMode"></param>
        public IntroSequenceSceneManager(Game game,
            PhysicsSimulator newPhysicsSimulator,
            SoundManagerComponent newSoundManagerComponent,
            FarseerXNAGame.Components.Input.GamepadInputComponent newGamepadInputComponent,
            KeyboardInputComponent newKeyboardInputComponent,
            MouseInputComponent newMouseInputComponent,
            GameEditMode newGameEditMode)
            : base(game, newPhysicsSimulator, newSoundManagerComponent, newGamepadInputComponent, newKeyboardInputComponent, newMouseInputComponent, Vector2.Zero, newGameEditMode)
        {
            // Start with some layer configuration
            middleScreenLayer.SpriteSortMode = SpriteSortMode.BackToFront;
            // With BackToFront, sprites with a larger SortDepth are drawn first and end up behind,
            // so the background's depth of 1 keeps it under everything else in its layer.
            frontScreenLayer.SpriteSortMode = SpriteSortMode.BackToFront;

            // Create the Set puppet
            setPuppetFactory = new SetPuppetFactory();
            setPuppet = setPuppetFactory.CreatePuppet(this);
            setPuppetFactory.SetTextureProperties(setPuppet, ScreenLayer.Middle, ScreenLayer.Middle, 0.5f, false);
            setPuppet.Position = new Vector2(-180, 784);
            setPuppet.Resize(-0.2f);
            sceneObjects.Add(setPuppet);

            // Start the set staff modifier
            setStaffModifier = new RotationPuppetModifier(20, -20, 1.5f, true);

            // Create the Bennu puppet
            bennuPuppetFactory = new BennuPuppetFactory();
            bennuPuppet = bennuPuppetFactory.CreatePuppet(this);
            bennuPuppetFactory.SetTextureProperties(bennuPuppet, ScreenLayer.Middle, ScreenLayer.Middle, 0.5f, false);
            bennuPuppet.Position = new Vector2(-100, 500);
            bennuPuppet.Resize(-0.3f);
            sceneObjects.Add(bennuPuppet);
            // Only the Move helpers use this field. Index 3 requires the head segment to hold at
            // least four textures.
            currentPuppetSceneObject = bennuPuppet.PuppetSegments["Head"].PuppetTextures[3];

            // Add the dunes
            DrawingSceneObject dune = new DrawingSceneObject(this, "Obstacles\\LeftDune", Vector2.Zero, false, Vector2.Zero);
            dune.Position = new Vector2(0, 760);
            dune.IsFixed = false;
            sceneObjects.Add(dune);

            dune = new DrawingSceneObject(this, "Obstacles\\RightDune", Vector2.Zero, false, Vector2.Zero);
            dune.Position = new Vector2(0, 913);
            dune.IsFixed = false;
            sceneObjects.Add(dune);

            // Add the title screen scene object (the scene is placed right under the intro screen)
            titleScreenSceneObject = new DrawingSceneObject(this, "IntroSequence\\TitleScreen", Vector2.Zero, false, Vector2.Zero);
            titleScreenSceneObject.Position = new Vector2(0, 78);
            titleScreenSceneObject.TintColor = Color.White;
            titleScreenSceneObject.ScreenLayer = ScreenLayer.Back;
            titleScreenSceneObject.IsFixed = false;

            // Create the text frame that is displayed while the screen is scrolling down
            initialTextFrame = new TextFrame(this, new Vector2(50, 220),
                new string[] {"Before the first Pharaoh ruled over Egypt,",
                              "even before the arrival of the Gods,",
                              "the Bennu bird watched over the earth's infant skies.",
                              "",
                              "Every 500 years Bennu travelled to Heliopolis",
                              "to die and be born again. With his death came",
                              "a new era of fertility and prosperity for Egypt."}, 0, 20000);
            initialTextFrame.FontScale = 1.4f;
            initialTextFrame.FontSpacingY = 25;
            initialTextFrame.TextColor = new Color(132, 84, 38);
            initialTextFrame.FadeTimeOut = 3000;
            initialTextFrame.FadeSpeedOut = 2;
            // When this frame fades out, the song and the scroll begin. The timeline waits on
            // InitialText until then.
            initialTextFrame.OnFadeOut += StartScrollingDown;

            // Create Bennu's introduction line but don't start it yet
            bennuTextFrame = CreateTextFrame(new Vector2(340, 155), 21, 7, new string[] 
            {
                "I'm making good time.",
                "Tomorrow evening",
                "I should reach Heliopolis.",
            }, 100, 6000, true);
            sceneObjects.Add(bennuTextFrame);

            // Create the text frame that displays the skip text keys
            DrawingSceneObject[] buttonScenes = new DrawingSceneObject[2];
            dune = new DrawingSceneObject(this, "GUI\\Gamepad\\xboxControllerButtonASmall", Vector2.Zero, false, Vector2.Zero);
            dune.Position = new Vector2(180, 558);
            dune.IsFixed = true;
            buttonScenes[0] = dune;
            dune = new DrawingSceneObject(this, "GUI\\Gamepad\\xboxControllerStartSmall", Vector2.Zero, false, Vector2.Zero);
            dune.Position = new Vector2(383, 558);
            dune.IsFixed = true;
            buttonScenes[1] = dune;

            keysTextFrame = new TextFrame(this, new Vector2(105, 550), 33, 9,
                new string[] { "Press \"Enter\" to skip text or \"Escape\" to skip the entire sequence." }, 100, 5000);
            keysTextFrame.DisplayFrame = false;
            keysTextFrame.ScreenLayer = ScreenLayer.Top;
            keysTextFrame.SortDepth = 0.9f;
            sceneObjects.Add(keysTextFrame);

            InitializeBennuAndSetDialog();
            InitializeParticleSystemAssets();
            // This is created after InitializeParticleSystemAssets so the fire image strip is
            // registered in middleParticleSystem before any FX refers to it.
            birdTailParticleFX = new BirdTailParticleFX(middleParticleSystem, bennuPuppet);

            // Create the background
            dune = new DrawingSceneObject(this, "Backgrounds\\IntroSequenceBackground", Vector2.Zero, false, Vector2.Zero);
            dune.SortDepth = 1;
            dune.IsFixed = false;
            // The background is inserted at index 0 so it comes before every object already in the
            // list. SortDepth 1 puts it furthest back under BackToFront sorting.
            sceneObjects.Insert(0, dune);

            windParticleFX = new WindParticleFX(this, middleParticleSystem, backParticleSystem, 300, soundManagerComponent);

            // This is started here, so the intro opens on this text before any timeline step runs.
            initialTextFrame.Start();
            sceneObjects.Add(initialTextFrame);

            // This must follow InitializeParticleSystemAssets, because the sun emitter names the
            // fire strip by its key.
            CreateSunParticleEmitter();

            // Start with the initial text
            timelineEvent = TimelineEvent.InitialText;
            // Space, Enter and a left click skip the current text, while Escape ends the whole
            // intro.
            keyboardInputComponent.AddKeyAction(new KeyUpAction(Keys.Space, SkipText));
            keyboardInputComponent.AddKeyAction(new KeyUpAction(Keys.Enter, SkipText));
            keyboardInputComponent.AddKeyAction(new KeyUpAction(Keys.Escape, SkipIntro));
            mouseInputComponent.AddButtonAction(new ButtonDownAction(MouseButtons.Left, SkipText));
        }

        /// <summary>
        /// Helper method that creates Set and Bennu's dialogs
        /// </summary>
        private void InitializeBennuAndSetDialog()
        {
            // Bennu and Set will talk to each other
            textFrameSequence = new TextFrameSequence(this, Vector2.Zero);

            // The dialog after the intro: "Hello! My name is Set and I'm evil."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(190, 175), 15, 6, 
                new string[] { "Hello. My name is Set ", "   and I'm evil." }, 0, 3500, false));
            // "Hello, Set. Long time no see. So, what have you been up to?"
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(340, 155), 21, 7, 
                new string[] { "Hello, Set. Long time", "no see. So, what", "have you been up to?" }, 100, 5000, true));
            // "I've been... You know, to alleviate the boredom of eternity."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(190, 175), 25, 9, new string[] 
                {"I've been plotting the death of Ra", 
                "  and my takeover of Egypt.", 
                "           You know, to alleviate", 
                "           the boredom of eternity."
                }, 100, 5000, false));
            // "To do that, I'm going to tear you apart and spread your pieces across Egypt. ..."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(190, 175), 25, 12, new string[] 
                {"To do that, I'm going to tear you", 
                "  apart and spread your pieces", 
                "           across Egypt. You won't", 
                "           reach Heliopolis in time", 
                "           for your rebirth. Since",
                "           you embody Ra's soul,",
                "           he will die too."
                }, 100, 8000, false));
            // "Oh."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(530, 155), 7, 4,
                new string[] { "Oh." }, 100, 2000, true));
            // "I will."
            TextFrame bennuFrame = CreateTextFrame(new Vector2(190, 175), 7, 4,
                new string[] { "I will." }, 100, 1000, false);
            bennuFrame.OnHide += UpdateStaffParticleFX;
            textFrameSequence.AddTextFrame(bennuFrame);
            // "No you won't."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(440, 155), 11, 4,
                new string[] { "No you won't." }, 100, 1000, true));
            // "Yes I... Mmmmmph."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(190, 175), 13, 4,
                new string[] { "Yes I... Mmmph." }, 100, 1500, false));
            // "I spent years on this spell. Die."
            TextFrame setFrame = CreateTextFrame(new Vector2(180, 145), 19, 7, new string[] 
                { "I spent years preparing", 
                "         this spell. Die."
                }, 100, 3500, false);
            // Handlers run in subscription order, so StopSetTalking, added in CreateTextFrame,
            // runs before StaffParticleFXHitTarget.
            setFrame.OnHide += StaffParticleFXHitTarget;
            textFrameSequence.AddTextFrame(setFrame);
            // "Ha! It worked!"
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(190, 175), 11, 4,
                new string[] { "Ha! It worked!" }, 2000, 1500, false));
            // "No it didn't."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(440, 405), 11, 4,
                new string[] { "No it didn't." }, 0, 1500, true));
            // "Yes it did."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(190, 175), 9, 4,
                new string[] { "Yes it did." }, 100, 1000, false));
            // "No it didn't."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(440, 405), 11, 4,
                new string[] { "No it didn't." }, 100, 1000, true));
            // "Yes it did. ..."
            textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(190, 165), 25, 10, new string[] 
                {"Yes it... Well, it will soon.",
                "  And when Ra dies, I will be the",
                "             rightful ruler of the Gods",
                "             and Egypt. I'll see you around."
                }, 100, 6000, false));
            // "Oh, I guess I won't. BWAHAHAHA"
            setFrame = CreateTextFrame(new Vector2(190, 175), 21, 4,
                new string[] { "Oh, I guess I won't. BWAHAHA!" }, 100, 1500, false);
            // This is subscribed after StopSetTalking, so Set's talking motion stops before he
            // walks off. StartWalkingMotion gets false here and true when Set enters.
            setFrame.OnHide += ExitStageLeftSet;
            textFrameSequence.AddTextFrame(setFrame);

            // "So this is the end. All those moments will be lost in time, like tears in rain. Time to die."
            TextFrame bennuLastFrame = CreateTextFrame(new Vector2(340, 380), 21, 10, new string[] 
                {"So this is the end.",
                "All those moments",
                "will be lost in time,",
                "like tears in rain.",
                "Time to die."
                }, 3000, 8000, true);
            // ScrollUp stops the explosion and starts the title scroll, so this must stay the last
            // frame of the sequence.
            bennuLastFrame.OnHide += ScrollUp;
            textFrameSequence.AddTextFrame(bennuLastFrame);

            sceneObjects.Add(textFrameSequence);
        }

        /// <summary>
        /// An event handler for 'OnFadeOut' event - it start the scrolling down motion
        /// </summary>
        private void StartScrollingDown()
        {
            soundManagerComponent.PlaySong("IntroSong");
            // Event handlers get no GameTime, so a new one is passed. This steps from InitialText
            // to ScrollingDown, and the downward scroll begins on the next update.
            AdvanceToNextEvent(new GameTime());
        }

        /// <summary>
        /// An event handler for "OnDisplay" event - it starts Bennu's speaking motion
        /// </summary>
        private void StartBennuTalking()
        {
            bennuPuppetFactory.StartTalking(bennuPuppet);
        }

        /// <summary>
        /// An event handler for "OnHide" event - it stops Bennu's speaking motion
        /// </summary>
        private void StopBennuTalking()
        {
            bennuPuppetFactory.StopTalking(bennuPuppet);
        }

        /// <summary>
        /// An event handler for "OnDisplay" event - it starts Set's speaking motion
        /// </summary>
        private void StartSetTalking()
        {
            setPuppetFactory.StartTalking(setPuppet);
        }

        /// <summary>
        /// An event handler for "OnHide" event - it stops Set's speaking motion
        /// </summary>
        private void StopSetTalking()
        {
            setPuppetFactory.StopTalking(setPuppet);
        }

        /// <summary>
        /// An event handler which updates the state of the StaffParticleFX class
        /// </summary>
        private void UpdateStaffParticleFX()
        {
            staffParticleFX = new StaffParticleFX(middleParticleSystem, backParticleSystem, setPuppet, true);
            // ExplodeBennu is reached only through this explosion event, never through the
            // timeline switch.
            staffParticleFX.StaffModifier.OnExplosion += ExplodeBennu;
        }

        /// <summary>
        /// As the staff particle FX hits the target, Set starts waving his arms up and down.
        /// </summary>
        private void StaffParticleFXHitTarget()
        {
            // The same modifier instance is removed again in ExplodeBennu; adding a different
            // instance here would leave the arm rotating.
            setPuppet.PuppetSegments["RightArm"].PuppetTextures[1].PuppetModifiers.Add(setStaffModifier);
            // Now create an ecplosion at Bennu's torso's position
            PuppetSegment puppetSegment = bennuPuppet.PuppetSegments["Torso"];
            PuppetTexture torsoTexture = puppetSegment.PuppetTextures[0];
            // This converts the torso's position to screen coordinates: texture position plus
            // segment origin, minus the current scroll offset.
            Vector2 explosionPosition = torsoTexture.AbsolutePosition + puppetSegment.Origin - setPuppet.SceneManager.ScreenOffset;
            staffParticleFX.StaffModifier.HitTarget(explosionPosition);
        }

        /// <summary>
        /// Explodes Bennu in a spectacular mix of fire and feathers
        /// </summary>
        private void ExplodeBennu()
        {
            bennuPuppetFactory.StartExploding(bennuPuppet);
            // This is assigned directly instead of through AdvanceToNextEvent, so it jumps from
            // wherever the dialog left the timeline. The BennuExploding case therefore measures
            // its delay from explosionStartTime rather than with TimeSinceLastEvent.
            timelineEvent = TimelineEvent.BennuExploding;
            
            // Make the Set puppet not move its hand anymore
            setPuppet.PuppetSegments["RightArm"].PuppetTextures[1].PuppetModifiers.Remove(setStaffModifier);
            // This is the start point for the 1200 ms delay in the BennuExploding case.
            explosionStartTime = DateTime.Now;
        }

        /// <summary>
        /// Makes Set move away from the screen
        /// </summary>
        private void ExitStageLeftSet()
        {
            
            setPuppetFactory.StartWalkingMotion(setPuppet, false);
        }

        /// <summary>
        /// Event handler that scrolls the screen up
        /// </summary>
        private void ScrollUp()
        {

            bennuPuppetFactory.StopExploding(bennuPuppet);
            bennuPuppetFactory.MoveHeadAway(bennuPuppet);
            // As the screen scrolls uo, the title screen scene object will go into picture
            sceneObjects.Add(titleScreenSceneObject);
            // ScrollUp steps the timeline by one, so it expects to find it on BennuHeadLanded.
            // From there the increment lands on ScrollingUp.
            AdvanceToNextEvent(new GameTime());
        }

        /// <summary>
        /// Returns a basic text frame
        /// </summary>
        /// <param name="position"></param>
        /// <param name="sizeX"></param>
        /// <param name="sizeY"></param>
        /// <param name="textLines"></param>
        /// <param name="waitingTime"></param>
        /// <param name="displayTime"></param>
        /// <returns></returns>
        private TextFrame CreateTextFrame(Vector2 position, int sizeX, int sizeY, string[] textLines, float waitingTime, float displayTime, bool isBennuTalking)
        {
            TextFrame textFrame = new TextFrame(this, position, sizeX, sizeY, textLines, waitingTime, displayTime);
            textFrame.DisplayFrame = false;
            if (isBennuTalking)
            {
                textFrame.OnDisplay += StartBennuTalking;
                textFrame.OnHide += StopBennuTalking;
            }
            else
            {
                textFrame.OnDisplay += StartSetTalking;
                textFrame.OnHide += StopSetTalking;
            }
            return textFrame;
        }


        /// <summary>
        /// Helper method for the scene asset initialization
        /// </summary>
        private void InitializeParticleSystemAssets()
        {
            // Sun and Feather trails
            ImageStrip fire = new ImageStrip(FIRE_IMAGE_STRIP_KEY);
            fire.Asset = "Content\\Textures\\Particles\\fire";
            fire.FrameHeight = 64;
            fire.FrameWidth = 64;
            fire.Frames = 4;
            // The strip is registered under FIRE_IMAGE_STRIP_KEY, and emitters refer to it by this
            // key in this particle system only.
            middleParticleSystem.ImageStrips.Add(FIRE_IMAGE_STRIP_KEY, fire);
        }
        #endregion

        #region Particle Emitters

        /// <summary>
        /// Helper method that creates the sun particle emitter in the corner of the screen
        /// </summary>
        private void CreateSunParticleEmitter()
        {
            sunEmitter = new Emitter(1000);
            sunEmitter.DischargeQuantity = 4;
            // Trigger runs on every update. At 60 updates per second, with four particles each and
            // a 3000 ms lifespan, about 720 particles are alive at once.
            sunEmitter.ParticleLifespan = 3000;
            sunEmitter.ParticleSpeed = 20;
            sunEmitter.ParticleSpeedRange = 5;

            Vector2 position = new Vector2(468, 98);
            sunEmitter.ApplyModifier(new FixedOffsetModifier(this, position));
            sunEmitter.ApplyModifier(new Opacity3Modifier(0, 0.5f, 0.25f, 0, 32));
            sunEmitter.ApplyModifier(new Scale2Modifier(2, 0.3f));
            sunEmitter.ImageStrip = FIRE_IMAGE_STRIP_KEY;
            sunEmitter.Frame = 4;

            // The emitter is added to middleParticleSystem because that is where the fire strip is
            // registered.
            middleParticleSystem.AddEmitter(sunEmitter);
        }
        #endregion

        /// <summary>
        /// Moves the timeline on to the next event
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void AdvanceToNextEvent(GameTime gameTime)
        {
            base.AdvanceToNextEvent(gameTime);
            // The timeline moves by incrementing the enum, so it depends on the declaration order
            // of TimelineEvent. Inserting, removing or reordering a member shifts every later
            // step.
            timelineEvent++;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // While the scene is inactive, neither the timeline nor the particle FX advance.
            if (!IsActive)
            {
                return;
            }
            
            base.Update(gameTime);

            // Update the FX classes
            if (sunEmitter != null)
            {
                sunEmitter.Trigger();
            }
            if (windParticleFX != null)
            {
                windParticleFX.Update(gameTime);
            }
            // No null check is needed here, because this FX is created unconditionally in the
            // constructor.
            birdTailParticleFX.Update();
            if (staffParticleFX != null)
            {
                staffParticleFX.Update();
            }

            // Now check the timeline events
            switch (timelineEvent)
            {
                // Scroll the screen down
                case TimelineEvent.ScrollingDown:
                    // The screen scrolls 3 units per update until the offset passes half the scene
                    // height. Starting from 0 with a height of 1200, Y is exactly 600 after 200
                    // updates, which does not pass the test, so it stops at 603 after 201 updates.
                    if (screenOffset.Y > physicsSimulator.SceneHeight/2)
                    {
                        AdvanceToNextEvent(gameTime);
                    }
                    else
                    {
                        screenOffset.Y += 3;
                    }
                    break;
                 // Stay on the empty scene for a while...
                case TimelineEvent.EmptyScene:
                    // Any elapsed time passes this test, so the flight starts on the first update
                    // after the scroll ends.
                    if (TimeSinceLastEvent(gameTime) > 0)
                    {
                        bennuPuppetFactory.StartFlightMotion(bennuPuppet);
                        bennuPuppetFactory.StartFeathersMotion(bennuPuppet);
                        bennuPuppetFactory.StartHeadMotion(bennuPuppet);
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                // Bennu will fall for a while
                case TimelineEvent.BennuFlying:
                    if (TimeSinceLastEvent(gameTime) > 3000)
                    {
                        bennuPuppetFactory.StartLandingMotion(bennuPuppet);
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                // Bennu will lose velocity (simulating air resistence)
                case TimelineEvent.BennuLanding:
                    if (TimeSinceLastEvent(gameTime) > 1800)
                    {
                        bennuPuppetFactory.StopLandingMotion(bennuPuppet);
                        bennuPuppetFactory.StopHeadMotion(bennuPuppet);
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                // Bennu will dilsplay a "hunger" motion, indicating that he will rest for a little while
                case TimelineEvent.BennuLanded:
                    if (TimeSinceLastEvent(gameTime) > 1200)
                    {
                        bennuPuppetFactory.StartResting(bennuPuppet);
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                // When he gets back up, he will talk
                case TimelineEvent.BennuResting:
                    if (TimeSinceLastEvent(gameTime) > 1200)
                    {
                        bennuPuppetFactory.StopResting(bennuPuppet);
                        bennuTextFrame.Start();
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                // After Bennu talks, Set will enter the screen
                case TimelineEvent.BennuTalking:
                    // 2800 ms is shorter than the 100 ms wait plus 6000 ms display of Bennu's
                    // opening line, so Set starts walking in while Bennu is still talking.
                    if (TimeSinceLastEvent(gameTime) > 2800)
                    {
                        setPuppetFactory.StartWalkingMotion(setPuppet, true);
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                // After Set stops walking, they will talk
                case TimelineEvent.SetWalking:
                    if (TimeSinceLastEvent(gameTime) > 4630)
                    {
                        setPuppetFactory.StopWalkingMotion(setPuppet);
                        // The dialog sequence starts only here, after Set has walked for 4630 ms.
                        textFrameSequence.State = TextFrameSequence.CurrentState.Showing;
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                // Set will stop
                case TimelineEvent.SetStopping:
                    // This waits another 4630 ms measured from the previous step. ExplodeBennu may
                    // replace the state before this fires.
                    if (TimeSinceLastEvent(gameTime) > 4630)
                    {
                        setPuppetFactory.StopWalkingMotion(setPuppet);
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                // Bennu will be killed and will explode...
                case TimelineEvent.BennuExploding:
                    // This uses wall-clock time since ExplodeBennu, because that handler does not
                    // go through AdvanceToNextEvent. After 1200 ms the timeline rests on
                    // BennuHeadLanded until the last dialog frame's OnHide calls ScrollUp.
                    if ((DateTime.Now - explosionStartTime).TotalMilliseconds > 1200)
                    {
                        bennuPuppetFactory.StopHeadFall(bennuPuppet);
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                // Scroll the screen up
                case TimelineEvent.ScrollingUp:
                    // Steps of 3 can pass below zero, so the offset is clamped to exactly 0 before
                    // moving on.
                    if (screenOffset.Y <= 0)
                    {
                        screenOffset.Y = 0;
                        AdvanceToNextEvent(gameTime);
                    }
                    else
                    {
                        screenOffset.Y -= 3;
                    }
                    break;
                // Finally display the title screen image
                case TimelineEvent.BennuTitleScreen:
                    if (TimeSinceLastEvent(gameTime) > 5000)
                    {
                        // The wind FX is stopped before leaving, as SkipIntro also does.
                        windParticleFX.Stop(false);
                        SwitchGameStateTo(GameState.MainMenu);
                    }
                    break;
            }
        }

        /// <summary>
        /// A temporary method that will allow me to position the puppet correclty
        /// </summary>
        public void MoveLeft()
        {
            // This nudges the selected head texture by one unit; MoveUp, MoveRight and MoveDown do
            // the same in the other directions.
            currentPuppetSceneObject.Position += new Vector2(-1, 0);
        }

        public void MoveUp()
        {
            currentPuppetSceneObject.Position += new Vector2(0, -1);
        }
        public void MoveRight()
        {
            currentPuppetSceneObject.Position += new Vector2(1, 0);
        }
        public void MoveDown()
        {
            currentPuppetSceneObject.Position += new Vector2(0, 1);
        }

        /// <summary>
        /// Skips the current text frame
        /// </summary>
        public void SkipText()
        {
            // Initial text
            if (initialTextFrame.State == TextFrame.CurrentState.FadingIn ||
                initialTextFrame.State == TextFrame.CurrentState.Displaying)
            {
                initialTextFrame.StartFading();
            }
            // Bennu's first line of dialog
            if (bennuTextFrame.State == TextFrame.CurrentState.FadingIn ||
                bennuTextFrame.State == TextFrame.CurrentState.Displaying)
            {
                bennuTextFrame.StartFading();
            }
            // Multiple line dialog
            if (textFrameSequence.TextFrames.Count > 0)
            {
                // Only the frame at index 0 of the sequence is faded.
                TextFrame firstTextFrame = textFrameSequence.TextFrames[0];
                if (firstTextFrame.State == TextFrame.CurrentState.FadingIn ||
                    firstTextFrame.State == TextFrame.CurrentState.Displaying)
                {
                    firstTextFrame.StartFading();
                }
            }
            // After one time the text is skipped, display the skip text keys and never do it again
            if (!skipTextDisplayed && keysTextFrame.State == TextFrame.CurrentState.Hidden)
            {
                 keysTextFrame.Start();
                 skipTextDisplayed = true;
            }
        }

        /// <summary>
        /// Skips the current introduction
        /// </summary>
        public void SkipIntro()
        {
            // Turn the hurricane sound off
            soundManagerComponent.StopSong();

            if (windParticleFX != null)
            {
                windParticleFX.Stop(false);
            }

            // Switch to the main menu
            SwitchGameStateTo(GameState.MainMenu);
        }

        /// <summary>
        /// A method that should be overriden to do something with the gamepad or to override
        /// the default behavior of the gamepad
        /// </summary>
        /// <param name="gamePadState">The last state</param>
        /// <param name="playerIndex">The player index</param>
        /// <param name="stateChanged">Indicated whether the GamePadState has changed from the 
        /// last state</param>
        public override void OnGamepadStateChange(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged)
        {
            if (!isActive)
            {
                return;
            }

            // If the gamePad state has changed, we'll check which button the user pressed just now
            if (stateChanged == true)
            {
                // Gets a reference to the first pressed button in this state change
                Buttons? pressedButton = FarseerXNAGame.Components.Input.GamepadInputComponent.GetPressedButton(gamePadState);
                // This is null when the state change pressed no button, such as a release.
                if (pressedButton != null)
                {
                    // Back or Start skips the intro, and any other newly pressed button skips the
                    // current text.
                    if (pressedButton.Value == Buttons.Back || pressedButton.Value == Buttons.Start)
                    {
                        SkipIntro();
                    }
                    else
                    {
                        SkipText();
                    }
                }
            }
        }

    }
}
