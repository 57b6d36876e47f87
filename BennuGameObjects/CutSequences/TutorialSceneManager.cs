/*
 * Plays a scripted intro cut sequence and then runs an interactive tutorial level inside the same
 * scene. Update drives a state machine over TimelineEvent: it waits on the title, scrolls the view
 * down, walks Isis in and starts the dialog, waits for a staff particle explosion to swap Bennu's
 * head puppet for the playable bird, and then adds the tutorial level objects. Dialog frames make
 * the puppets talk through their OnDisplay and OnHide events, and the last frame's OnHide starts
 * the staff effect whose explosion calls ReplaceBennu. Once the tutorial runs, bird events
 * complete the action frames. Enter, Escape, the mouse and the gamepad skip text, the intro or the
 * tutorial.
 */
using System;
using System.Collections.Generic;
using BennuGameObjects.Data;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Components.Input;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BennuGameObjects.PuppetTheatre.Factories;
using BennuGameObjects.Modifiers;
using BennuGameObjects.PuppetTheatre;
using BennuGameObjects.Menu;
using BennuGameObjects.PuppetTheatre.FX;
using BennuGameObjects.PuppetTheatre.Modifiers;
using ProjectGlobals;
using BennuGameObjects.GUI;
using MercuryParticleEngine.Emitters;
using BennuGameObjects.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using BennuGameObjects.Scene.Blocks;
using BennuGameObjects.Scene.Colors;
using BennuGameObjects.PlayerBirdObjects;
using MercuryParticleEngine.Modifiers;

namespace BennuGameObjects.CutSequences
{
    /// <summary>
    /// Scene manager for the intro and tutorial; it turns off the base level-end check and ends the
    /// level itself once every block in the scene is gone.
    /// </summary>
    public class TutorialSceneManager : BennuSceneManager
    {
        /// <summary>
        /// Key under which the fire image strip is registered in middleParticleSystem and then
        /// named as the sun emitter's ImageStrip, so both places must use the same key.
        /// </summary>
        public const string FIRE_IMAGE_STRIP_KEY = "IntroFire";

        #region fields
        /// <summary>
        /// Steps of the intro and tutorial timeline. AdvanceToNextEvent moves by incrementing the
        /// value, so the order of members here is the order the sequence plays in; inserting or
        /// reordering members changes the sequence.
        /// </summary>
        private enum TimelineEvent
        {
            BennuTitle,
            ScrollingDown,
            EmptyScene,
            IsisWalking,
            IsisStopping,
            /// <summary>
            /// Update has no case for IsisStopping or IsisStopped, so after IsisWalking the
            /// timeline waits in IsisStopping until ReplaceBennu sets BennuChanging directly.
            /// </summary>
            IsisStopped,
            BennuChanging,            
            StartingTutorial,
            Tutorial
        }

        /// <summary>
        /// The factories create the puppets and later drive their animations, so each puppet is
        /// passed back to the factory that built it.
        /// </summary>
        private BennuPuppetFactory bennuPuppetFactory;
        private IsisPuppetFactory isisPuppetFactory;

        private Puppet bennuPuppet;
        private Puppet isisPuppet;

        /// <summary>
        /// Texture moved one pixel at a time by the arrow-key handlers MoveLeft, MoveUp, MoveRight
        /// and MoveDown.
        /// </summary>
        private PuppetSceneObject currentPuppetSceneObject;
        
        /// <summary>
        /// Added to Isis's right arm texture 1 when the staff effect starts and removed again in
        /// ReplaceBennu.
        /// </summary>
        private RotationPuppetModifier isisStaffModifier;

        private WindParticleFX windParticleFX;
        private StaffParticleFX staffParticleFX;
        private Emitter sunEmitter;

        private TextFrameSequence dialogFrameSequence;
        private TextFrameSequence tutorialFrameSequence;
        private TextFrame keysTextFrame;
        /// <summary>
        /// Wall-clock time at which ReplaceBennu ran; the BennuChanging step measures its 1200 ms
        /// wait from this with DateTime.Now, not from game time.
        /// </summary>
        private DateTime explosionStartTime;

        /// <summary>
        /// Makes the keys hint start at most once, on the first skip.
        /// </summary>
        private bool skipTextDisplayed;
        /// <summary>
        /// Both direction flags must be true before a rotation tutorial frame completes; they are
        /// cleared by a rotation event while frame 1 is shown.
        /// </summary>
        private bool rotatedClockwise;
        private bool rotatedAntiClockwise;

        private TimelineEvent timelineEvent;

        //the model for the bennu that will show after the intro
        private PlayerBird playerBird;

        /// <summary>
        /// Loaded from the "Tutorial" level file during construction but kept out of sceneObjects
        /// until the StartingTutorial step adds them.
        /// </summary>
        private List<SceneObject> tutorialSceneObjects;
        #endregion

        #region initialization
        /// <summary>
        /// Builds everything for both phases up front: puppets, scenery, dialog and tutorial
        /// frames, particles, the hidden player bird, the tutorial objects and the key bindings.
        /// The order of steps matters: the bird's position is derived from bennuPuppet.Position,
        /// and the sun emitter refers to the fire image strip registered just before it.
        /// </summary>
        public TutorialSceneManager(Game game, PhysicsSimulator newPhysicsSimulator, SoundManagerComponent soundManagerComponent,
            FarseerXNAGame.Components.Input.GamepadInputComponent newGamepadInputComponent, KeyboardInputComponent newKeyboardInputComponent,
            MouseInputComponent newMouseInputComponent, GameEditMode newGameEditMode)
            :
            base(game, newPhysicsSimulator, soundManagerComponent, newGamepadInputComponent, newKeyboardInputComponent, 
            newMouseInputComponent, TimeSpan.Zero, -1, true, GameEditMode.StartLocation, false, false, null)
        {
            //load and set up the puppets and modifiers for the animation
            middleScreenLayer.SpriteSortMode = SpriteSortMode.BackToFront;
            // With BackToFront sorting, SortDepth decides the draw order, and a larger depth is
            // drawn further back. Here the background at 0.950 sits behind the left dune at 0.940
            // and the right dune at 0.930.
            backScreenLayer.SpriteSortMode = SpriteSortMode.BackToFront;
            isisPuppetFactory = new IsisPuppetFactory();
            isisPuppet = isisPuppetFactory.CreatePuppet(this);
            isisPuppetFactory.SetTextureProperties(isisPuppet, ScreenLayer.Back, ScreenLayer.Back, 0.5f, false);
            // Isis starts off screen to the left at x = -180 and walks in during EmptyScene and
            // IsisWalking.
            isisPuppet.Position = new Vector2(-180, 830);
            isisPuppet.Resize(-0.3f);
            isisPuppet.ScreenLayer = ScreenLayer.Back;
            sceneObjects.Add(isisPuppet);
            isisStaffModifier = new RotationPuppetModifier(20, -20, 1.5f, true);
            
            bennuPuppetFactory = new BennuPuppetFactory();
            bennuPuppet = bennuPuppetFactory.CreateHeadPuppet(this);
            bennuPuppetFactory.SetTextureProperties(bennuPuppet, ScreenLayer.Middle, ScreenLayer.Middle, 0.5f, false);
            bennuPuppet.Position = new Vector2(525, 1024);
            bennuPuppet.Resize(-0.3f);
            bennuPuppet.Rotate(25.0f);
            // Head texture 1 stays hidden until Isis stops walking, when the IsisWalking step
            // turns it back on.
            bennuPuppet.PuppetSegments["Head"].PuppetTextures[1].Display = false;
            sceneObjects.Add(bennuPuppet);

            //set the current puppet
            currentPuppetSceneObject = bennuPuppet.PuppetSegments["Head"].PuppetTextures[3];

            // Updated every frame in Update and stopped when SkipTutorial leaves the tutorial.
            windParticleFX = new WindParticleFX(this, middleParticleSystem, backParticleSystem, 300, soundManagerComponent);

            //add the static stuff
            Obstacle leftDune = new Obstacle(this, "LeftDune");
            leftDune.Position = new Vector2(400, 978);
            leftDune.ScreenLayer = ScreenLayer.Back;
            leftDune.SortDepth = 0.940f;
            sceneObjects.Add(leftDune);

            Obstacle rightDune = new Obstacle(this, "RightDune");
            rightDune.Position = new Vector2(400, 1060);
            rightDune.ScreenLayer = ScreenLayer.Back;
            rightDune.SortDepth = 0.930f;
            sceneObjects.Add(rightDune);

            DrawingSceneObject background = new DrawingSceneObject(this, "Backgrounds\\IntroSequenceBackground", Vector2.Zero, false, new Vector2(0, 0));
            background.SortDepth = 0.950f;
            background.IsFixed = false;
            background.ScreenLayer = ScreenLayer.Back;
            sceneObjects.Add(background);

            // Must run after the puppets exist, because each frame's talking events call into the
            // puppet factories with these puppets.
            InitializeBennuAndIsisDialog();

            // Registers the fire strip before CreateSunParticleEmitter refers to it by key.
            InitializeParticleSystemAssets();
            CreateSunParticleEmitter();

            //create the player bird but don't show it yet
            playerBird = new PlayerBird(this, new Vector2(bennuPuppet.Position.X + 65, bennuPuppet.Position.Y + 5), PlayerBirdObjects.BirdHead.ColorSwitchMode.OnCollision, GameColor.Yellow, 0, true);
            // Depth 0 puts the bird at the very front under BackToFront sorting.
            playerBird.SortDepth = 0.0f;
            playerBird.UpdateMe = false;
            GameData.CurrentPlayers[0].PlayerBird = playerBird;

            // Hint about the skip keys; it is hidden here, started by the first SkipText call, and
            // removed at StartingTutorial.
            keysTextFrame = new TextFrame(this, new Vector2(105, 550), 33, 9, new string[] { "Press \"Enter\" to skip text or \"Escape\" to skip the entire sequence." }, 100, 5000);
            keysTextFrame.DisplayFrame = false;
            keysTextFrame.ScreenLayer = ScreenLayer.Top;
            keysTextFrame.SortDepth = 0.900f;
            sceneObjects.Add(keysTextFrame);

            LoadTutorialObjects();
            
            // Timeline starts on the title; Update moves it forward from here.
            timelineEvent = TimelineEvent.BennuTitle;

            //don't end the level when the blocks are all destroyed, this level is a little different
            checkLevelEndConditions = false;

            #region key and mouse actions
            // Arrow keys nudge currentPuppetSceneObject one pixel per call. Enter and Escape act
            // on key release, and the left mouse button skips text on press.
            keyboardInputComponent.AddKeyAction(new KeyPressedAction(Keys.Left, MoveLeft));
            keyboardInputComponent.AddKeyAction(new KeyPressedAction(Keys.Up, MoveUp));
            keyboardInputComponent.AddKeyAction(new KeyPressedAction(Keys.Right, MoveRight));
            keyboardInputComponent.AddKeyAction(new KeyPressedAction(Keys.Down, MoveDown));
            keyboardInputComponent.AddKeyAction(new KeyUpAction(Keys.Enter, SkipText));
            keyboardInputComponent.AddKeyAction(new KeyUpAction(Keys.Escape, SkipTutorial));
            mouseInputComponent.AddButtonAction(new ButtonDownAction(MouseButtons.LeftButton, SkipText));
            #endregion

            //remove the bottom bar, since it's showing in the background
            RemoveSceneObject(bottomBar);
        }
        #endregion

        #region setup
        /// <summary>
        /// Loads the objects of the tutorial level. The color dispensers are kept still until the tutorial starts.
        /// </summary>
        private void LoadTutorialObjects()
        {
            // Reads the tutorial level's objects without adding them to the scene. Color
            // dispensers are frozen here, and the StartingTutorial step sets UpdateMe back to true
            // when it adds the objects.
            BennuSceneManagerFactory sceneManagerFactory = new BennuSceneManagerFactory();
            tutorialSceneObjects = sceneManagerFactory.LoadSceneObjectsFromLevelFile(this, "Tutorial");
            foreach (SceneObject so in tutorialSceneObjects)
            {
                if (so is ColorDispenser)
                {
                    ((ColorDispenser)so).UpdateMe = false;
                }
            }
        }

        /// <summary>
        /// Builds two frame sequences. The dialog sequence plays in the order frames are added, and
        /// it starts when IsisWalking sets its State to Showing. The tutorial sequence starts at
        /// StartingTutorial. Keyboard texts use the key names from player 0's KeyboardData, and
        /// each tutorial text is chosen by the selected control device.
        /// </summary>
        private void InitializeBennuAndIsisDialog()
        {
            //add bennu-isis dialog frame
            KeyboardData kd = GameData.Players[0].KeyboardData;
            dialogFrameSequence = new TextFrameSequence(this, Vector2.Zero);
            dialogFrameSequence.ScreenLayer = ScreenLayer.Back;

            // The isBennuTalking argument picks which puppet animates while the frame is shown;
            // false makes Isis talk.
            dialogFrameSequence.AddTextFrame(
                CreateTextFrame(new Vector2(80, 775), 17, 6, new string[] { "Bennu! I don't believe it,", "the spell worked!" }, null, 0, 3500, false));

            dialogFrameSequence.AddTextFrame(
                CreateTextFrame(new Vector2(340, 995), 19, 6, new string[] { "Isis! Set did this!", "You have to help me..." }, null, 100, 3500, true));

            dialogFrameSequence.AddTextFrame(
                CreateTextFrame(new Vector2(360, 995), 17, 6, new string[] { "...How did you know" , "about the spell?" }, null, 100, 3500, true));

            dialogFrameSequence.AddTextFrame(
                CreateTextFrame(new Vector2(70, 775), 19, 6, new string[] { "Well... Hum... You see, I", "told Set how to do it." }, null, 100, 3500, false));

            dialogFrameSequence.AddTextFrame(
                CreateTextFrame(new Vector2(360, 995), 17, 6, new string[] { "...Are you a part", "of his plan?" }, null, 100, 2500, true));

            dialogFrameSequence.AddTextFrame(
                CreateTextFrame(new Vector2(70, 775), 29, 9, new string[] { "...No. I only gave him hints to keep him", "from his favorite passtime, killing pyramid",
                    "workers. I never thought he would", "actually finish it by himself." }, null, 100, 9000, false));

            dialogFrameSequence.AddTextFrame(
                CreateTextFrame(new Vector2(310, 955), 19, 12, new string[] { "That worked out fine." }, null, 100, 2000, true));

            //We create this frame separately since we want to hook StaffParticleFXHitTarget on its end
            TextFrame frameToScrollUp = CreateTextFrame(new Vector2(90, 775), 29, 11, new string[] { "Don't worry, I have a contrived plot device.", 
                "I'm giving you the sphere of Ra", "and the chains of Osiris. The sphere", "will attach to your head and contain",
                "         your soul and the chains will enable", "         you to move around." }, null, 100, 11000, false);
            // Hiding this last dialog frame starts the staff effect, which leads through its
            // explosion to ReplaceBennu.
            frameToScrollUp.OnHide += StaffParticleFXHitTarget;
            dialogFrameSequence.AddTextFrame(frameToScrollUp);


            // Adding the sequence does not show it yet; IsisWalking sets its State to Showing.
            sceneObjects.Add(dialogFrameSequence);
                        
            //add the tutorial frame sequence
            tutorialFrameSequence = new TextFrameSequence(this, Vector2.Zero);
            tutorialFrameSequence.ScreenLayer = ScreenLayer.Overlay;

            string[] t1 = GameData.CurrentPlayers[0].SelectedControlDevice == GamePlayer.ControlDevice.Gamepad ?
                new string[]{"Use left and right on the thumbstick to point Bennu's beak.", "Left rotates him clockwise, Right counterclockwise."}
                : new string[]{"Use \"" + kd.LeftKey + "\" and \"" + kd.RightKey + "\" to point Bennu's beak.",
                                   "\"" + kd.LeftKey + "\" rotates him clockwise, \"" + kd.RightKey + "\" counterclockwise."};
            // A display time of -1 marks a frame that waits for a player action. OnRotationEvent,
            // OnTailToggleEvent and OnRollEvent look for -1 on the current frame, replace it with
            // 4000 and fade the frame. Frames 0, 1, 2 and 4 wait this way, for rotating, attaching
            // a chain, swinging and rolling.
            tutorialFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(90, 5), 39, 6, t1, null, 100, -1, false, true));

            string[] t2 = GameData.CurrentPlayers[0].SelectedControlDevice == GamePlayer.ControlDevice.Gamepad ?
                new string[] {"Hold \"A\" to create a chain to swing Bennu from.", "The chain starts from Bennu's beak.", "Try and attach the chain to the blocks above Bennu."}
                : new string[] {"Hold \"" + kd.ChainKey + "\" to create a chain to swing Bennu from.",
                                   "The chain starts from Bennu's beak. Try and attach", "the chain to the brown blocks above Bennu." };
            tutorialFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(90, 5), 39, 7, t2, null, 100, -1, false, true));

            string[] t3 = GameData.CurrentPlayers[0].SelectedControlDevice == GamePlayer.ControlDevice.Gamepad ?
                new string[] {"Once you attach a chain, use left", "and right on the thumbstick to swing Bennu.", "Left swings clockwise, right counterclockwise."}
                : new string[] {"Once you attach a chain, use \"" + kd.LeftKey + "\"", "and \"" + kd.RightKey + "\" to swing Bennu.", 
                                               "\"" + kd.LeftKey + "\" swings clockwise, \"" + kd.RightKey + "\" counterclockwise." };
            tutorialFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(90, 5), 39, 7, t3, null, 100, -1, false, true));

            // Frame 3 has a fixed time of 4000, so no action handler waits on it.
            tutorialFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(90, 5), 39, 6,
                new string[] {"The chain can only have a certain length so you won't", "be able to attach Bennu to far away objects."}
                , null, 100, 4000, false, true));

            string[] t4 = GameData.CurrentPlayers[0].SelectedControlDevice == GamePlayer.ControlDevice.Gamepad ?
                new string[] { "Hold \"B\" and point left or right", "on the thumbstick to roll Bennu on the ground when no chain", "is attached."}
                : new string[] { "Hold \"" + kd.RollKey + "\" and point \"" + kd.LeftKey + "\" or \"" + kd.RightKey + "\"", "to roll Bennu on the ground when no chain", "is attached." };
            tutorialFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(90, 5), 39, 7, t4
                , null, 100, -1, false, true));

            tutorialFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(90, 5), 39, 6,
                    new string[] { "To recover the pieces of Bennu's body, you'll have to", "destroy all the blocks on each level." }
                    , null, 100, 4000, false, true));

            tutorialFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(90, 5), 39, 6,
                    new string[] { "To destroy a block, touch it with Bennu, but only", "when his flame is the same color as the blocks." }
                    , null, 100, 4000, false, true));

            tutorialFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(90, 5), 39, 7,
                    new string[] { "To change the color of Bennu's flame, touch", "a color switcher with Bennu. There are two color",
                                           "switchers in this level, one yellow and one red." }
                    , null, 100, 6000, false, true));

            tutorialFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(90, 5), 39, 7,
                    new string[] {"While playing the game, watch out for the eclipse", "on the bottom bar. When it is complete, you're out", "of time."}
                    , null, 100, 5000, false, true));

            sceneObjects.Add(tutorialFrameSequence);
        }

        private void StartBennuTalking()
        {
            bennuPuppetFactory.StartTalking(bennuPuppet);
        }

        private void StopBennuTalking()
        {
            bennuPuppetFactory.StopTalking(bennuPuppet);
        }

        private void StartIsisTalking()
        {
            isisPuppetFactory.StartTalking(isisPuppet);
        }

        private void StopIsisTalking()
        {
            isisPuppetFactory.StopTalking(isisPuppet);
        }

        
        /// <summary>
        /// Runs when the last dialog frame hides. It makes Isis's staff rotate and aims the staff
        /// particles at Bennu's head. The target is the puppet position plus (85, 25) minus
        /// ScreenOffset, so at (525, 1024) it aims at (610, 1049) less the scroll offset.
        /// OnExplosion is subscribed before HitTarget is called, so the explosion's callback is in
        /// place.
        /// </summary>
        private void StaffParticleFXHitTarget()
        {
            //start rotating isis's staff
            isisPuppet.PuppetSegments["RightArm"].PuppetTextures[1].PuppetModifiers.Add(isisStaffModifier);

            PuppetSegment head = bennuPuppet.PuppetSegments["Head"];
            PuppetTexture bennuHead = head.PuppetTextures[0];

            //create the stuff from Isis' staff to hit Bennu
            staffParticleFX = new StaffParticleFX(middleParticleSystem, backParticleSystem, isisPuppet, false);
            staffParticleFX.StaffModifier.OnExplosion += ReplaceBennu;
            staffParticleFX.StaffModifier.HitTarget(bennuPuppet.Position + new Vector2(85, 25) - bennuPuppet.SceneManager.ScreenOffset);
        }

        /// <summary>
        /// Swaps the head puppet for the playable bird. Both the staff explosion and SkipTutorial
        /// call it, so the result of Remove acts as a once-only guard: after the first call the
        /// puppet is gone and later calls return here.
        /// </summary>
        private void ReplaceBennu()
        {
            //the explosion and skipping the sequence both replace bennu, only the first one does
            if (!sceneObjects.Remove(bennuPuppet))
            {
                return;
            }

            //show the new bennu!
            playerBird.UpdateMe = true;
            // The bird starts updating and joins the scene only now. Isis's staff stops rotating,
            // and the timeline jumps to BennuChanging.
            playerBird.StartUp();
            AddPlayerBird(playerBird);

            isisPuppet.PuppetSegments["RightArm"].PuppetTextures[1].PuppetModifiers.Remove(isisStaffModifier);

            timelineEvent = TimelineEvent.BennuChanging;
            // Starts the 1200 ms wall-clock wait that the BennuChanging step checks.
            explosionStartTime = DateTime.Now;
        }

        private void ExitStageLeftIsis()
        {
            isisPuppetFactory.StartWalkingMotion(isisPuppet, false);
        }

        private void ScrollUp()
        {
            bennuPuppetFactory.StopExploding(bennuPuppet);
            bennuPuppetFactory.MoveHeadAway(bennuPuppet);
            AdvanceToNextEvent(new GameTime());
        }

        /// <summary>
        /// Creates a text frame to show something from Bennu or Isis. The frame isn't show and has to call Start().
        /// </summary>
        private TextFrame CreateTextFrame(Vector2 position, int sizeX, int sizeY, string[] textLines, DrawingSceneObject[] images, float waitingTime, float displayTime, bool isBennuTalking)
        {
            return CreateTextFrame(position, sizeX, sizeY, textLines, images, waitingTime, displayTime, isBennuTalking, false);
        }

        /// <summary>
        /// Creates a text frame either for the dialog or the tutorial. The frame isn't show and has to call Start().
        /// </summary>
        private TextFrame CreateTextFrame(Vector2 position, int sizeX, int sizeY, string[] textLines, DrawingSceneObject[] images, 
            float waitingTime, float displayTime, bool isBennuTalking, bool isTutorial)
        {
            TextFrame tf;

            // A non-null images array gives an ImageTextFrame, and null gives a plain TextFrame.
            if (images != null)
            {
                tf = new ImageTextFrame(this, position, sizeX, sizeY, textLines, images, waitingTime, displayTime);
            }
            else
            {
                tf = new TextFrame(this, position, sizeX, sizeY, textLines, waitingTime, displayTime);
            }
            tf.DisplayFrame = false;
            
            // This depth is replaced in both branches below.
            tf.SortDepth = .800f;

            //if this is a the tutorial that goes after the cut sequence, put it on the screen instead of in a bennu scene object
            if (isTutorial)
            {
                tf.ScreenLayer = ScreenLayer.Overlay;
                tf.SortDepth = 0.1f;
                tf.IsFixed = true;
                tf.DisplayFrame = true;
                tf.FontName = "CanaithMid";
                tf.TextColor = Color.Yellow;
                tf.FontScale = 1.0f;
            }
            //if it's the dialogue, show it where bennu and isis are talking
            else
            {
                tf.ScreenLayer = ScreenLayer.Back;
                tf.SortDepth = 0.8f;
                tf.IsFixed = false;
            }
            
            //the event of starting the talking goes into the Start() event, so bennu or isis has to start 
            //talking before the frame starts
            if (isBennuTalking)
            {
                tf.OnDisplay += StartBennuTalking;
                tf.OnHide += StopBennuTalking;
            }
            else
            {
                tf.OnDisplay += StartIsisTalking;
                tf.OnHide += StopIsisTalking;
            }
            return tf;
        }
        #endregion

        #region particles
        private void InitializeParticleSystemAssets()
        {
            // Registers a 4-frame strip of 64 by 64 tiles under FIRE_IMAGE_STRIP_KEY.
            MercuryParticleEngine.ImageStrip fire = new MercuryParticleEngine.ImageStrip(FIRE_IMAGE_STRIP_KEY);
            fire.Asset = "Content\\Textures\\Particles\\fire";
            fire.FrameHeight = 64;
            fire.FrameWidth = 64;
            fire.Frames = 4;
            middleParticleSystem.ImageStrips.Add(FIRE_IMAGE_STRIP_KEY, fire);
        }

        /// <summary>
        /// Builds the sun glow emitter, with room for 1000 particles. Update calls Trigger on every
        /// frame, and each trigger discharges 4 particles placed at the fixed offset (468, 98).
        /// </summary>
        private void CreateSunParticleEmitter()
        {
            //initialize emitter
            sunEmitter = new Emitter(1000);
            sunEmitter.DischargeQuantity = 4;
            sunEmitter.ParticleLifespan = 3700;
            sunEmitter.ParticleSpeed = 20;
            sunEmitter.ParticleSpeedRange = 5;
            sunEmitter.ApplyModifier(new FixedOffsetModifier(this, new Vector2(468, 98)));
            sunEmitter.ApplyModifier(new Opacity3Modifier(0, .5f, .25f, 0, 32));
            sunEmitter.ApplyModifier(new Scale2Modifier(2, .3f));

            sunEmitter.ImageStrip = FIRE_IMAGE_STRIP_KEY;
            sunEmitter.Frame = 4;
            backParticleSystem.AddEmitter(sunEmitter);
        }
        #endregion

        /// <summary>
        /// Lets the base class record the event, since the waits in Update are measured with
        /// TimeSinceLastEvent, and then steps the timeline to the next enum member.
        /// </summary>
        protected override void AdvanceToNextEvent(GameTime gameTime)
        {
            base.AdvanceToNextEvent(gameTime);

            //I don't want to keep track of all the order dependencies in the enum, advancing from one state to the next
            //is what the enum was made for in the first place so just do it without thinking
            timelineEvent++;
        }

        #region updating
        /// <summary>
        /// Does nothing while the scene is inactive. Otherwise it runs the base update, keeps the
        /// sun emitter, wind and staff effects going on every frame, and then acts on the current
        /// timeline step.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!IsActive)
            {
                return;
            }

            base.Update(gameTime);
            sunEmitter.Trigger();            
            windParticleFX.Update(gameTime);
            if (staffParticleFX != null)
            {
                staffParticleFX.Update();
            }

            switch (timelineEvent)
            {
                case TimelineEvent.BennuTitle:
                    // Shows the title for just over 3000 ms before scrolling starts.
                    if (TimeSinceLastEvent(gameTime) > 3000)
                    {
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                case TimelineEvent.ScrollingDown:
                    // Scrolls 3 units per update until the offset passes half the scene height.
                    // With a scene height of 1200, the offset has to reach 603 from 0, which takes
                    // 201 updates.
                    if (screenOffset.Y > physicsSimulator.SceneHeight / 2)
                    {
                        AdvanceToNextEvent(gameTime);
                    }
                    else
                    {
                        screenOffset.Y += 3;
                    }
                    break;
                case TimelineEvent.EmptyScene:
                    // After 2000 ms of empty scene, Isis starts walking in.
                    if (TimeSinceLastEvent(gameTime) > 2000)
                    {
                        isisPuppetFactory.StartWalkingMotion(isisPuppet, true);
                        AdvanceToNextEvent(gameTime);
                    }                    
                    break;
                case TimelineEvent.IsisWalking:
                    // After 2770 ms of walking, Isis stops, the dialog sequence starts and the
                    // hidden head texture is shown. The timeline then moves into IsisStopping,
                    // which has no case and waits there.
                    if (TimeSinceLastEvent(gameTime) > 2770)
                    {
                        isisPuppetFactory.StopWalkingMotion(isisPuppet);
                        dialogFrameSequence.State = TextFrameSequence.CurrentState.Showing;
                        bennuPuppet.PuppetSegments["Head"].PuppetTextures[1].Display = true;
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                case TimelineEvent.BennuChanging:
                    // After 1200 ms of wall-clock time since the explosion, the head's fall is
                    // stopped and the tutorial setup runs on the next update.
                    if ((DateTime.Now - explosionStartTime).TotalMilliseconds > 1200)
                    {
                        bennuPuppetFactory.StopHeadFall(bennuPuppet);
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                case TimelineEvent.StartingTutorial:
                    // One-shot setup done in a single update, after which the timeline moves
                    // straight on to Tutorial. Because the step runs only once, the bird event
                    // handlers are subscribed only once. It starts play, drops the dialog, starts
                    // the tutorial text, adds the level objects and unfreezes the color
                    // dispensers.
                    levelState = LevelState.Playing;
                    sceneObjects.Remove(dialogFrameSequence);
                    tutorialFrameSequence.State = TextFrameSequence.CurrentState.Showing;

                    //let the color dispensers work
                    foreach (SceneObject so in tutorialSceneObjects)
                    {
                        if (so is ColorDispenser)
                        {
                            ((ColorDispenser)so).UpdateMe = true;
                        }
                        sceneObjects.Add(so);
                    }

                    // The keys hint is in the scene from construction, so this removes it.
                    if (sceneObjects.Contains(keysTextFrame))
                    {
                        sceneObjects.Remove(keysTextFrame);
                    }

                    playerBird.OnRotationEvent += OnRotationEvent;
                    playerBird.OnTailToggleEvent += OnTailToggleEvent;
                    playerBird.Head.OnRollEvent += OnRollEvent;

                    AdvanceToNextEvent(gameTime);
                    break;

                case TimelineEvent.Tutorial:

                    // Runs on every update for the rest of the tutorial.
                    SetScreenOffset(true, false);

                    // Isis, who started walking in from x = -180, is stopped once she is past x =
                    // 4.
                    if (isisPuppet.Position.X > 4)
                    {
                        isisPuppetFactory.StopWalkingMotion(isisPuppet);
                    }

                    int prevFrame = tutorialFrameSequence.FramesShown;                    
                    
                    //count blocks
                    int blockCounter = 0;
                    // Adds up the blocks still left in every Building in the scene.
                    foreach (SceneObject so in sceneObjects)
                    {
                        if (so is Building)
                        {
                            blockCounter += ((Building)so).Blocks.Count;
                        }
                    }

                    //if there are no more frames and player hasn't broken all the blocks, start showing frames
                    if (tutorialFrameSequence.TextFrames.Count == 0 && blockCounter > 0)
                    {
                        tutorialFrameSequence.State = TextFrameSequence.CurrentState.Showing;
                    }

                    //if player has broken all blocks, end tutorial
                    if (blockCounter == 0)
                    {
                        SkipTutorial(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Completes rotation frames. Frame 0 counts only rotations with no chain (tail Destroyed),
        /// and frame 2 counts only swings on an attached chain (tail Created). Both directions are
        /// needed. For example, rotating clockwise sets one flag and a later anticlockwise rotation
        /// sets the other, which then finishes the frame.
        /// </summary>
        private void OnRotationEvent(PlayerBirdObjects.BirdTail.State state, bool clockwise, float factor)
        {
            switch (tutorialFrameSequence.FramesShown)
            {
                case 0:
                case 2:
                    // A display time that is no longer -1 means this frame was already completed,
                    // so repeated events do nothing.
                    if (tutorialFrameSequence.TextFrames[0].DisplayTime != -1)
                        return;

                    if ((tutorialFrameSequence.FramesShown == 0 && state == BirdTail.State.Destroyed) || 
                        (tutorialFrameSequence.FramesShown == 2 && state == BirdTail.State.Created))
                    {
                        if (clockwise)
                            rotatedClockwise = true;
                        else
                            rotatedAntiClockwise = true;

                        if (rotatedClockwise && rotatedAntiClockwise)
                        {
                            tutorialFrameSequence.TextFrames[0].DisplayTime = 4000;
                            SkipText(true);
                        }
                    }
                    break;
                // While the chain frame is up, a rotation event clears the flags so the swing
                // frame needs both directions again.
                case 1:
                    rotatedClockwise = false;
                    rotatedAntiClockwise = false;
                    break;
            }            
        }

        /// <summary>
        /// Completes the chain frame (frame 1) only when a chain is created and attached to a Stone
        /// whose Position.Y is exactly 955.
        /// </summary>
        private void OnTailToggleEvent(PlayerBirdObjects.BirdTail.State state)
        {
            if (tutorialFrameSequence.FramesShown != 1)
                return;

            if (state != BirdTail.State.Created)
                return;

            if (!(playerBird.Tail.ConnectedSceneObject is Stone) || playerBird.Tail.ConnectedSceneObject.Position.Y != 955)
                return;

            if (tutorialFrameSequence.TextFrames[0].DisplayTime != -1)
                return;

            tutorialFrameSequence.TextFrames[0].DisplayTime = 4000;
            SkipText(true);
        }

        /// <summary>
        /// Completes the roll frame (frame 4) on a roll in either direction.
        /// </summary>
        private void OnRollEvent(bool toTheRight)
        {
            if (tutorialFrameSequence.FramesShown != 4)
                return;

            if (tutorialFrameSequence.TextFrames[0].DisplayTime != -1)
                return;

            tutorialFrameSequence.TextFrames[0].DisplayTime = 4000;
            SkipText(true);
        }

        public void MoveLeft()
        {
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
        /// Fades only the sequence's first frame, and only while it is fading in or displaying. An
        /// empty sequence is left alone.
        /// </summary>
        public void SkipCurrentFrame(TextFrameSequence textFrameSequence)
        {
            if (textFrameSequence.TextFrames.Count > 0)
            {
                TextFrame tf = textFrameSequence.TextFrames[0];

                if (tf.State == Frame.CurrentState.FadingIn || tf.State == Frame.CurrentState.Displaying)
                {
                    tf.StartFading();
                }
            }
        }
        #endregion

        #region player control
        /// <summary>
        /// Skip all text that hasn't been shown yet
        /// </summary>
        private void SkipText()
        {
            SkipText(false);
        }

        /// <summary>
        /// Skip all text that hasn't been shown yet
        /// </summary>
        private void SkipText(bool actionDone)
        {
            // Completed actions and the gamepad Y button pass true and get past this guard in
            // every step.
            if (!actionDone && (timelineEvent == TimelineEvent.StartingTutorial || timelineEvent == TimelineEvent.Tutorial)) return;

            //fade out the current text being shown
            SkipCurrentFrame(dialogFrameSequence);
            // Both sequences are faded because the same call serves the dialog and the tutorial.
            SkipCurrentFrame(tutorialFrameSequence);

            //show this text the first time this function is called
            if (!skipTextDisplayed && keysTextFrame.State == Frame.CurrentState.Hidden)
            {
                keysTextFrame.Start();
                skipTextDisplayed = true;
            }
        }

        /// <summary>
        /// If the tutorial is running, end the tutorial and go to the main menu.
        /// </summary>
        private void SkipTutorial()
        {
            SkipTutorial(false);
        }

        /// <summary>
        /// If the tutorial is running, end the tutorial and go to the main menu.
        /// </summary>
        /// <param name="tutorialIsOver">If the tutorial has finished normally set this to true. Otherwise the intro
        /// sequence will start.</param>
        private void SkipTutorial(bool tutorialIsOver)
        {
            // During the intro it jumps to the tutorial. The scroll jumps to half the scene height
            // and Isis walks again. ReplaceBennu does nothing if the explosion already ran. The
            // timeline then goes straight to StartingTutorial, skipping the BennuChanging wait.
            if (timelineEvent != TimelineEvent.StartingTutorial && timelineEvent != TimelineEvent.Tutorial)
            {
                screenOffset.Y = physicsSimulator.SceneHeight / 2;
                isisPuppetFactory.StartWalkingMotion(isisPuppet, true);
                ReplaceBennu();
                timelineEvent = TimelineEvent.StartingTutorial;
            }
            else
            {                
                // In the tutorial it leaves the scene. It stops the song and wind and resets
                // player 0 to map location 0 and level 0. It goes to the level only if the
                // tutorial finished normally and AdvanceToNextLevel(false) returns true, and to
                // the main menu otherwise.
                soundManagerComponent.StopSong();
                windParticleFX.Stop(true);
                GameData.CurrentPlayers[0].CurrentMapLocation = 0;
                GameData.CurrentPlayers[0].CurrentLevel = 0;
                if (tutorialIsOver && GameData.CurrentPlayers[0].AdvanceToNextLevel(false))
                {
                    SwitchGameStateTo(GameState.Level);
                }
                else
                {
                    SwitchGameStateTo(GameState.MainMenu);
                }
            }
        }

        /// <summary>
        /// Only a changed state with a pressed button acts. In Tutorial, Back or Start goes to the
        /// main menu, Y skips the current frame, and all other input goes to the base handler.
        /// Outside Tutorial the base handler is never called: Back or Start skips the intro and any
        /// other button skips text.
        /// </summary>
        public override void OnGamepadStateChange(GamePadState gamePadState,
                                                  PlayerIndex playerIndex, bool stateChanged)
        {
            if (!isActive)
            {
                return;
            }

            //if the player presses the Back or Start button skip the tutorial,
            //any other button skips the text
            Buttons? keyPressed = FarseerXNAGame.Components.Input.GamepadInputComponent.GetPressedButton(gamePadState);

            if (timelineEvent == TimelineEvent.Tutorial)
            {
                if ((stateChanged && keyPressed.HasValue) && (keyPressed.Value == Buttons.Back || keyPressed.Value == Buttons.Start))
                {
                    SkipTutorial();
                    return;
                }
                else if ((stateChanged && keyPressed.HasValue) && keyPressed.Value == Buttons.Y)
                {
                    SkipText(true);
                    return;
                }
                else
                {
                    base.OnGamepadStateChange(gamePadState, playerIndex, stateChanged);
                    return;
                }
            }
                

            if ((stateChanged && keyPressed.HasValue) && (keyPressed.Value == Buttons.Back || keyPressed.Value == Buttons.Start))
            {
                SkipTutorial();
            }
            else if (stateChanged && keyPressed.HasValue)
            {
                // In StartingTutorial this call is ignored by SkipText's guard.
                SkipText();
            }
        }

        #endregion
    }
}
