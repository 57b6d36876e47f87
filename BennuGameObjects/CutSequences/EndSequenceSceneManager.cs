/*
 * Plays the game's closing cut scene as a timeline of scripted steps, then hands control back to
 * the main menu. The constructor builds every puppet, text frame, background, bird and particle
 * emitter up front, and the private enum fixes the order of the steps. On each Update the current
 * step is checked, usually against TimeSinceLastEvent or a scroll offset, and the step then acts
 * and calls AdvanceToNextEvent to move one step on. Some steps are reached from text-frame
 * callbacks (display, hide, fade-out) instead, so the dialog and the timeline drive each other.
 * Mouse, keyboard and gamepad input can fade the current text or jump straight to the menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame.Components.Sound;
using BennuGameObjects.Scene;
using ProjectGlobals;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerXNAGame.Components;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerPhysics;
using BennuGameObjects.PlayerBirdObjects;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using MercuryParticleEngine.Sources;
using MercuryParticleEngine;
using BennuGameObjects.PuppetTheatre.Factories;
using BennuGameObjects.PuppetTheatre;
using BennuGameObjects.PuppetTheatre.Modifiers;
using BennuGameObjects.PuppetTheatre.FX;
using BennuGameObjects.GUI;
using BennuGameObjects.Modifiers;
using BennuGameObjects.Data;

namespace BennuGameObjects.CutSequences
{
	/// <summary>
	/// Cut sequence played at the end of the game.
	/// </summary>
    public class EndSequenceSceneManager: SceneManager
	{
		/// <summary>
		/// Sequence of events on screen, with absolute unit - based timings.
		/// </summary>
		private enum TimelineEvent
		{
			// Called on start. Shows the initial text.
			InitialText = 0,
			// Scene is scrolling down
			ScrollingDown,
			// Empty scene for 2000 units
			EmptyScene,
			// Isis walks in from the left side, takes 5470 units
			IsisWalking,
			// Isis stops, takes 4630 units.
			IsisStopping,
			// Waits for the dialog
			IsisStopped,
			// Passes straight on to the kick
			BeforeKick,
			// Isis kicks once the dialog is over, or after 2000 units
			StartKick,
			// Bennu falls from kick, takes 600 units
			IsisKicking,
			// Flies for 1200 units
			BennuFlying,
			// Bennu head burning
			BennuHeadLanded,
			// Bennu torso burning
			BennuBurning,
			// Buildup for fireworks. Starts when Isis leaves, 10000 units.
			BeforeFireworks,
			// Fireworks. 5000 units.
			Fireworks,
			// Bennu rises again. 5000 units.
			BennuRising,
			// Scrolling up. Scroll speed 1.8.
			ScrollingUp,
			// Bennu at the finish. At the same time, THE END starts
			// coming up. 5000 units.
			BennuEndScreen,
			// THE END fades out. 2000 units.
			BennuTitleFading,
			// Credits screen. Until they end or the player skips them.
			BennuCredits
		}

		#region Properties and atributes

		/// <summary>
		/// The factories build the puppets and also drive their talking, walking and flight
		/// animations, so they stay referenced for the whole scene.
		/// </summary>
		BennuPuppetFactory bennuPuppetFactory;
		IsisPuppetFactory isisPuppetFactory;

		/// <summary>
		/// The puppet that represents Bennu since he was a kid.
		/// </summary>
		Puppet bennuPuppet;
		/// <summary>
		/// The puppet that represents Isis.
		/// </summary>
		Puppet isisPuppet;

		/// <summary>
		/// Puppet of the scene object we are currently moving with the arrow keys.
		/// </summary>
		PuppetSceneObject currentPuppetSceneObject;

		/// <summary>
		/// "THE END" art. It is built in the constructor but only added to the scene by ScrollUp,
		/// and its alpha is lowered during BennuTitleFading.
		/// </summary>
		DrawingSceneObject theEndSceneObject;

		/// <summary>
		/// The bird that will fall.
		/// </summary>
		PlayerBird playerBird;
		/// <summary>
		/// The bird that will stay in the sky (only useful for coop).
		/// </summary>
		PlayerBird playerBird2;

		BirdTailParticleFX birdTailParticleFX;

		/// <summary>
		/// Fire spray at the stone. It is triggered on every Update, strengthened at
		/// BeforeFireworks and silenced by setting DischargeQuantity to 0 at the end of Fireworks.
		/// </summary>
		SprayEmitter benBenEmitter;

		/// <summary>
		/// Current dialog sequence. Update swaps it for the second sequence after BennuFlying and
		/// for the credits sequence during BennuTitleFading, and SkipText always acts on whichever
		/// one it holds.
		/// </summary>
		TextFrameSequence textFrameSequence;
		TextFrameSequence secondTextFrameSequence;
		TextFrameSequence creditsTextFrameSequence;

		/// <summary>
		/// Opening narration. Its fade-out is what starts the timeline moving.
		/// </summary>
		TextFrame initialTextFrame;
		TextFrame bennuTextFrame;

		/// <summary>
		/// Current timeline step. AdvanceToNextEvent moves it on, and KickBennu and
		/// ExitStageLeftIsis set it directly to jump steps.
		/// </summary>
		TimelineEvent timelineEvent;

		/// <summary>
		/// Shared key: InitializeParticleSystemAssets registers the fire strip under it, and
		/// benBenEmitter looks the strip up by the same value.
		/// </summary>
		public const string FIRE_IMAGE_STRIP_KEY = "EndFire";

		#endregion // Properties and atributes

		#region Constructor and Initialization

		/// <summary>
		/// Initialize anything here that you don't want to be garbage collected.
		/// MPF components should be initialized here.
		/// </summary>
		public EndSequenceSceneManager(Game game, PhysicsSimulator newPhysicsSimulator, SoundManagerComponent newSoundManagerComponent, FarseerXNAGame.Components.Input.GamepadInputComponent newGamepadInputComponent, KeyboardInputComponent newKeyboardInputComponent, MouseInputComponent newMouseInputComponent, GameEditMode newGameEditMode) : base(game, newPhysicsSimulator, newSoundManagerComponent, newGamepadInputComponent, newKeyboardInputComponent, newMouseInputComponent, Vector2.Zero, newGameEditMode)
		{
			// With back-to-front sorting, a higher SortDepth draws further back. In the Back layer
			// the depth-1 background sits behind the columns at 0.99, with one fog layer on each
			// side of them (0.995 and 0.985).
			backScreenLayer.SpriteSortMode = SpriteSortMode.BackToFront;
			frontScreenLayer.SpriteSortMode = SpriteSortMode.BackToFront;

			isisPuppetFactory = new IsisPuppetFactory();
			isisPuppet = isisPuppetFactory.CreatePuppet(this);
			isisPuppetFactory.SetTextureProperties(isisPuppet, ScreenLayer.Middle, ScreenLayer.Middle, 0.5f, false);
			// A negative x puts Isis left of the origin, which is where the EmptyScene step makes
			// her walk in from.
			isisPuppet.Position = new Vector2(-180, 744);
			isisPuppet.Resize(-0.2f);

			sceneObjects.Add(isisPuppet);

			bennuPuppetFactory = new BennuPuppetFactory();
			// Bennu's puppet is not added to sceneObjects here. It only enters the scene in the
			// Fireworks step, when it rises.
			bennuPuppet = bennuPuppetFactory.CreatePuppet(this);
			bennuPuppetFactory.SetTextureProperties(bennuPuppet, ScreenLayer.Middle, ScreenLayer.Middle, 0.5f, false);
			bennuPuppet.Position = new Vector2(550, 900);
			bennuPuppet.Rotate(-25);
			bennuPuppet.Resize(-0.5f);

			// We'll remove eyeballs from Bennu's head
			bennuPuppet.PuppetSegments["Head"].PuppetTextures.RemoveAt(4);

			// Lowering arms, so they don't get kicked
			bennuPuppet.PuppetSegments["Torso"].PuppetTextures[1].Rotate(-30);
			// Textures 1 to 5 of the torso all get the same -30 rotation. These indices belong to
			// the torso's own list, so the head removal above does not shift them.
			bennuPuppet.PuppetSegments["Torso"].PuppetTextures[2].Rotate(-30);
			bennuPuppet.PuppetSegments["Torso"].PuppetTextures[3].Rotate(-30);
			bennuPuppet.PuppetSegments["Torso"].PuppetTextures[4].Rotate(-30);
			bennuPuppet.PuppetSegments["Torso"].PuppetTextures[5].Rotate(-30);

			// In co-op a second head segment named "Head2" is built from the Bennu factory and
			// tilted 35 degrees.
			if (GameData.GameplayMode == GameplayMode.CoOp)
			{
				PuppetSegment headSegment =
					bennuPuppetFactory.CreateHeadSegment(this, bennuPuppet, "Head2");
				headSegment.Rotate(35);
			}

			// Texture 3 sits below the removed index 4, so the removal does not shift it. The
			// debug Move methods nudge this object.
			currentPuppetSceneObject = bennuPuppet.PuppetSegments["Head"].PuppetTextures[3];

			initialTextFrame = new TextFrame(this,
				new Vector2(55, 180), 
				new string[]{
					"And so, " + (GameData.GameplayMode == GameplayMode.CoOp ? "the Bennus" : "Bennu") + " reached the holy Heliopolis",
					"and stood next to the Benben stone, where " +
					(GameData.GameplayMode == GameplayMode.CoOp ? "they" : "he"),
					"had died and been born so many times before.",
					"",
					"The memories of this lifetime would soon vanish,",
					"scattered in time like his ashes by the night breeze.",
					"",
					"Or, like, tears in rain."},
				500,
				20000);
			initialTextFrame.FontScale = 1.4f;
			initialTextFrame.FontSpacingY = 25;
			initialTextFrame.TextColor = new Color(236, 184, 150);
			initialTextFrame.FadeTimeOut = 3000;
			initialTextFrame.FadeSpeedOut = 2;
			// Update has no case for the InitialText step, so the scene stands still until this
			// fade-out fires StartScrollingDown and moves the timeline to ScrollingDown.
			initialTextFrame.OnFadeOut += StartScrollingDown;

			// A Bennu-voiced frame, so showing it starts his talking animation. It is added to the
			// scene but not started here, and SkipText fades it whenever it is showing.
			bennuTextFrame = CreateTextFrame(new Vector2(340, 155),
				21,
				7, new string[]
				{
					"I'm making good time.",
					"Tomorrow evening",
					"I should reach Heliopolis."
				},
				100,
				6000,
				true);

			sceneObjects.Add(bennuTextFrame);

			// KickBennu, DestroyBennu, ExitStageLeftIsis and SkipEnd are all wired in through the
			// frames built here, so the later timeline jumps depend on this call.
			InitializeBennuAndIsisDialog();

			// Registers the fire strip before benBenEmitter sets its ImageStrip to the same key
			// further down.
			InitializeParticleSystemAssets();

			#region Background images

			DrawingSceneObject drawingSceneObject = new DrawingSceneObject(this,
				"Backgrounds\\EndSequenceBackground", Vector2.Zero, false, Vector2.Zero);
			drawingSceneObject.ScreenLayer = ScreenLayer.Back;
			drawingSceneObject.SortDepth = 1;
			drawingSceneObject.IsFixed = false;
			sceneObjects.Add(drawingSceneObject);

			drawingSceneObject = new DrawingSceneObject(this,
				"Backgrounds\\Fog", Vector2.Zero, true, Vector2.Zero);
			drawingSceneObject.SortDepth = 0.995f;
			drawingSceneObject.ScreenLayer = ScreenLayer.Back;
			drawingSceneObject.IsFixed = false;
			drawingSceneObject.SaveBeforeBirds = true;
			drawingSceneObject.FitLevel = true;
			drawingSceneObject.ScrollSpeed = new Vector2(0.25f, 0);
			drawingSceneObject.TintColor = new Color(164, 164, 255, 64);
			sceneObjects.Add(drawingSceneObject);

			drawingSceneObject = new DrawingSceneObject(this,
				"Backgrounds\\EndSequenceColumns", Vector2.Zero, false, Vector2.Zero);
			drawingSceneObject.SortDepth = 0.99f;
			drawingSceneObject.ScreenLayer = ScreenLayer.Back;
			// Moving columns down
			drawingSceneObject.Position = new Vector2(0, 538);
			drawingSceneObject.IsFixed = false;
			sceneObjects.Add(drawingSceneObject);

			drawingSceneObject = new DrawingSceneObject(this,
				"Backgrounds\\Fog", Vector2.Zero, true, Vector2.Zero);
			drawingSceneObject.SortDepth = 0.985f;
			drawingSceneObject.ScreenLayer = ScreenLayer.Back;
			drawingSceneObject.IsFixed = false;
			drawingSceneObject.SaveBeforeBirds = true;
			drawingSceneObject.FitLevel = true;
			drawingSceneObject.ScrollSpeed = new Vector2(0.35f, 0);
			drawingSceneObject.TintColor = new Color(164, 164, 255, 32);
			sceneObjects.Add(drawingSceneObject);

			theEndSceneObject = new DrawingSceneObject(this,
				"Backgrounds\\EndSequenceTheEnd", Vector2.Zero, false, Vector2.Zero);
			theEndSceneObject.Position = new Vector2(145, 217);
			theEndSceneObject.TintColor = Color.White;
			theEndSceneObject.ScreenLayer = ScreenLayer.Front;
			theEndSceneObject.IsFixed = false;
			// Started at once so the narration appears as the scene opens. Its timing comes from
			// the 500 and 20000 passed above.
			initialTextFrame.Start();
			sceneObjects.Add(initialTextFrame);

			#endregion // Background images

			#region Obstacles

			Obstacle obstacle;

			obstacle = new Obstacle(this,
				"EndSequenceBottom");
			obstacle.Position = new Vector2(400, 1056);
			obstacle.SortDepth = 0.1f;
			obstacle.ScreenLayer = ScreenLayer.Middle;
			sceneObjects.Add(obstacle);

			#endregion // Obstacles

			// The bird that gets kicked. Zero friction on its head geometry lets it slide once the
			// BennuFlying force is applied.
			playerBird = new PlayerBird(this,
				new Vector2(320, 1090),
				BirdHead.ColorSwitchMode.OnCollision,
				default(FarseerGames.FarseerXNAGame.GameColor),
				0,
				false);
			playerBird.Head.Rotate(-45);
			playerBird.Head.Body.Geometries[0].FrictionCoefficient = 0.0f;

			playerBird.StartUp();

			sceneObjects.Add(playerBird);

			// playerBird2 is only created in co-op. Every later use, in DestroyBennu and
			// Fireworks, sits behind the same mode check, so it is never touched while null.
			if (GameData.GameplayMode == GameplayMode.CoOp)
			{
				// Created here but not started or added. DestroyBennu does both once the first
				// bird's head is destroyed.
				playerBird2 = new PlayerBird(this,
					new Vector2(540, 340),
					BirdHead.ColorSwitchMode.OnCollision,
					default(FarseerGames.FarseerXNAGame.GameColor),
					1,
					false);
				playerBird2.Head.Rotate(-45);
				playerBird2.Head.Body.Geometries[0].FrictionCoefficient = 0.0f;
			}

			#region Particle systems

			benBenEmitter = new SprayEmitter(1600, 0, 3);
			benBenEmitter.ApplyModifier(new Scale2Modifier(0.1f, 0.05f));
			benBenEmitter.ParticleLifespan = 3600;
			benBenEmitter.ParticleColor = new Color(92, 64, 16, 220);
			benBenEmitter.ParticleSpeed = 40;
			benBenEmitter.ParticleSpeedRange = 20;
			benBenEmitter.DischargeQuantity = 20;
			// MathHelper.ToRadians turns -95 degrees into about -1.658 radians for the emitter
			// direction.
			benBenEmitter.Direction = MathHelper.ToRadians(-95);
			benBenEmitter.Position = new Vector2(538, 917);
			benBenEmitter.ImageStrip = FIRE_IMAGE_STRIP_KEY;
			// Picks frame 2 of the four 64 by 64 frames registered under the fire key.
			benBenEmitter.Frame = 2;

			FixedOffsetModifier fixedOffsetModifier = new FixedOffsetModifier(this,
				benBenEmitter.Position);
			benBenEmitter.ApplyModifier(fixedOffsetModifier);
			middleParticleSystem.AddEmitter(benBenEmitter);


			#endregion // // Particle systems	

			// Releasing the left mouse button only skips text. Ending the scene needs Escape or
			// the gamepad's Back or Start.
			mouseInputComponent.AddButtonAction(new ButtonUpAction(MouseButtons.LeftButton, this.OnMouseUp));
			
			keyboardInputComponent.AnyKeyUp += new EventHandler<KeyEventArgs>(OnKeyUp);

			// Sets the start step explicitly. InitialText has no case in Update, so the scene
			// waits for the narration to fade.
			timelineEvent = TimelineEvent.InitialText;

		}

		/// <summary>
		/// Builds three text-frame sequences in playback order: the Bennu and Isis conversation,
		/// the burning lines, and the credits. Several frames carry callbacks that move the
		/// timeline, so the contents of the sequences and the timeline steps depend on each other.
		/// </summary>
		private void InitializeBennuAndIsisDialog()
		{
			#region Scripted dialog
			// Dialog!
			textFrameSequence = new TextFrameSequence(this, Vector2.Zero);
			// Frames alternate between Bennu (true, lower position) and Isis (false, upper
			// position), so each one starts and stops the matching talking animation.
			textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(355, 440),
				21,
				7,
				new string[]
				{
					"So this is it.", "The end of my journey."
				},
				100,
				3000, true));
			
			textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(350, 175),
				25, 9, new string[]{"Yep."},
				100, 2000, false));

			textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(355, 440),
				21,
				6,
				new string[]
				{
					"I've watched countless sunsets,", "and now mine has come."
				},
				100,
				3500, true));

			textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(350, 175),
				25, 12, new string[]{"Huh-uh."},
				100, 2000, false));

			textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(355, 410),
				7,
				4,
				new string[]
				{
					"When I'm reborn my memories will be gone.",
					"Isis, I want you to remember me of what",
					"Set has done so I can have my revenge."
				},
				100,
				7000, true));

			textFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(350, 175),
				25, 12, new string[]{"Sure thing."},
				100, 2000, false));

			// The last line gets 30000 units of display, but BennuFlying calls SkipText to fade
			// it, so the kick cuts it short.
			TextFrame lastTextFrame = CreateTextFrame(new Vector2(350, 410),
				7,
				4,
				new string[]
				{
					"I remember when I was young and everything",
				    "was clearer. The sky was deep blue, the",
					"air ran crisp and cold in my lungs. The sand..."					
				},
				100,
				30000, true);
			// Showing this frame sets the timeline to BeforeKick, which is how the kick begins
			// from IsisStopped.
			lastTextFrame.OnDisplay += KickBennu;

			textFrameSequence.AddTextFrame(lastTextFrame);

			sceneObjects.Add(textFrameSequence);

			#endregion // Scripted dialog

			#region Second sequence dialog

			secondTextFrameSequence = new TextFrameSequence(this, Vector2.Zero);
			secondTextFrameSequence.AddTextFrame(CreateTextFrame(new Vector2(550, 225),
				11,
				4,
				new string[]
				{
					"HAAAAH! HAAAAH!",
					"IT BURNS!"
				},
				500,
				2000, true));
			
			// lastTextFrame is reassigned inside the call so that a handler can be attached to the
			// frame just added.
			secondTextFrameSequence.AddTextFrame(lastTextFrame = CreateTextFrame(new Vector2(550, 225),
				7,
				4,
				new string[]
				{
					"IT BUUUUuuurnnn..."
				},
				100,
				1500, true));
			// When the second burning line fades out, the bird head is destroyed, and in co-op the
			// second bird starts up.
			lastTextFrame.OnFadeOut += DestroyBennu;
			
			// Isis's reply depends on the mode: the single-player text addresses Bennu, and the
			// co-op text does not.
			secondTextFrameSequence.AddTextFrame(lastTextFrame = CreateTextFrame(new Vector2(350, 175),
				25, 10, GameData.GameplayMode != GameplayMode.CoOp ?
				new string[]{"Sorry Bennu, but I won't remind you.",
				             "The balance must be preserved."}
				:
				new string[]{"...What was that?",
				             "Oh, probably nothing."}, 
				100, 7000, false));
			// Hiding Isis's reply sends her walking off and jumps the timeline to BeforeFireworks.
			// This is the only way out of the BennuHeadLanded step that BennuFlying advances to.
			lastTextFrame.OnHide += ExitStageLeftIsis;

			#endregion // Second sequence dialog

			#region Credits!

			// Credits sequence, which Update shows during BennuTitleFading. Every frame uses the
			// simple factory, so none of them animates a puppet.
			creditsTextFrameSequence = new TextFrameSequence(this, Vector2.Zero);
			
			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(265, 250),
				10,
				10,
				new string[]
				{
					"A game by Tomas Halden"
				},
				100,
				5000));

			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(95, 250),
				10,
				10,
				new string[]
				{
					"  All music by Lena Marsh and Nora Quill of The Lantern Hours",
					"  For more info visit www.lanternhours.example"
				},
				100,
				12000));

			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(115, 250),
				10,
				10,
				new string[]
				{
					"Swamp and Underworld backgrounds/huge art improvements",
					"                    by Marco Halden"
				},
				100,
				6000));
			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(115, 250),
				10,
				10,
				new string[]
				{
					"         Endless complaining by Victor Halden"
				},
				100,
				5000));

			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(115, 180),
				10,
				10,
				new string[]
				{
					"            Farseer Physics Engine developed by:",
					"                       Carl Brenner",
					"                       Erik Lund",
					"                      Sam Porter",
					"",
					"            Mercury Particle Engine developed by:",
					"                      Owen Price",
					"                        Erik Lund",
					"                     Luc Fabre"
				},
				100,
				8000));

			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(80, 150),
				10,
				10,
				new string[]
				{
					"                      Sound effects by:",
					"listener01 (http://sounds.example/users/1001)",
					"listener02 (http://sounds.example/users/1002)",
					"listener03 (http://sounds.example/users/1003)",
					"listener04 (http://sounds.example/users/1004)",
					"listener05 (http://sounds.example/users/1005)",
					"listener06 (http://sounds.example/users/1006)",
					"listener07 (http://sounds.example/users/1007)",
					"listener08 (http://sounds.example/users/1008)",
					"listener09 (http://sounds.example/users/1009)",
					"listener10 (http://sounds.example/users/1010)",
					"listener11 (http://sounds.example/users/1011)"
				},
				100,
				12000));

			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(135, 180),
				10,
				10,
				new string[]
				{
					"                       Testers:",										
					"                     Marco Halden",										
					"                     Lena Marsh",										
					"                  Victor Halden",										
					"                     Irina Vasile",										
					"                  Rui & Hugo Santos",										
					"                 Adam \"Rookie\" Hale",										
					"                Neil \"Badger\" Wren",										
					"                     Bruno Lima",										
					"            Paul \"Wanderer\" Greer",										
					"",										
					"        Thanks to everyone at XNA Creators Club",										
					"                 who tested the game."										
				},
				100,
				8000));

			// This frame waits 2000 units before showing, instead of the 100 used by the other
			// frames.
			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(115, 250),
				10,
				10,
				new string[]
				{
					"                    You can go now."
				},
				2000,
				3000));											

			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(115, 250),
				10,
				10,
				new string[]
				{
					"             There aren't any cheat codes."
				},
				100,
				4000));


			creditsTextFrameSequence.AddTextFrame(CreateSimpleTextFrame(
				new Vector2(115, 250),
				10,
				10,
				new string[]
				{
					"      Don't try pressing Up, Up, Left, Up, Down, Y, A",
					"         during the game, it won't do anything."
				},
				100,
				7000));

			lastTextFrame = CreateSimpleTextFrame(
				new Vector2(145, 250),
				10,
				10,
				new string[]
				{
					"                      Bye now."
				},
				100,
				7000);
			// Fading out the final frame ends the scene the same way Escape does, returning to the
			// main menu.
			lastTextFrame.OnFadeOut += SkipEnd;
			creditsTextFrameSequence.AddTextFrame(lastTextFrame);

			#endregion // Credits!
		}
		
		#endregion // Constructor and Initialization

		#region SceneEvents

		private void StartScrollingDown()
		{
			// The music starts at the same moment as the downward scroll.
			soundManagerComponent.PlaySong("IntroSong");
			
			// Called from a fade-out callback that has no frame time to hand, so a fresh GameTime
			// is passed. The timeline moves from InitialText to ScrollingDown.
			AdvanceToNextEvent(new GameTime());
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

		private void KickBennu()
		{
			// This will make his right leg go forth into his head! Yiha!
			timelineEvent = TimelineEvent.BeforeKick;
		}

		private void StopKickingBennu()
		{
			// Removes the kick rotation added in StartKick. Called once the bird has flown for
			// 1200 units.
			isisPuppet.PuppetSegments["RightLeg"].PuppetTextures[0].PuppetModifiers.Clear();
		}

		private void DestroyBennu()
		{
			playerBird.Head.Destroy(true);

			if (GameData.GameplayMode == GameplayMode.CoOp)
			{
				// The second bird takes the place of the destroyed one, so in co-op one bird stays
				// on screen until Fireworks destroys it too.
				playerBird2.StartUp();
				sceneObjects.Add(playerBird2);
			}
		}

		private void ExitStageLeftIsis()
		{
			isisPuppetFactory.StartWalkingMotion(isisPuppet, false);
			// Jumps past BennuHeadLanded and BennuBurning, which have no cases in Update.
			timelineEvent = TimelineEvent.BeforeFireworks;
		}

		private void ScrollUp()
		{
			// Adds THE END, still at the full-alpha white tint set in the constructor. The advance
			// then moves the timeline from Fireworks to BennuRising.
			sceneObjects.Add(theEndSceneObject);
			
			AdvanceToNextEvent(new GameTime());
		}
		#endregion // SceneEvents

		#region Dialog that can be created on runtime

		/// <summary>
		/// Creates a text frame that is not linked to start/stop talking animations.
		/// </summary>
		/// <param name="position">Position of the frame.</param>
		/// <param name="sizeX">Width of the frame.</param>
		/// <param name="sizeY">Height of the frame.</param>
		/// <param name="textLines">Text held by the frame.</param>
		/// <param name="waitingTime">Waiting time.</param>
		/// <param name="displayTime">Display time.</param>
		/// <returns>TextFrame with common configurations set.</returns>
		private TextFrame CreateSimpleTextFrame(Vector2 position,
			int sizeX,
			int sizeY,
			string[] textLines,
			float waitingTime,
			float displayTime)		
		{
			// SortDepth 0.01 places text near the front of depth-sorted scene art. DisplayFrame is
			// turned off for every frame built here.
			TextFrame textFrame = new TextFrame(this, position, sizeX, sizeY, textLines, waitingTime, displayTime);
			textFrame.SortDepth = 0.01f;
			textFrame.DisplayFrame = false;

			return textFrame;
		}
		/// <summary>
		/// Creates a text frame pre-configured, that sets the bennu's or isis's puppets to start/stop talking.
		/// </summary>
		/// <param name="position">Position of the frame.</param>
		/// <param name="sizeX">Width of the frame.</param>
		/// <param name="sizeY">Height of the frame.</param>
		/// <param name="textLines">Text held by the frame.</param>
		/// <param name="waitingTime">Waiting time.</param>
		/// <param name="displayTime">Display time.</param>
		/// <param name="isBennuTalking">Is this Bennu talking?</param>
		/// <returns>TextFrame with common configurations set.</returns>
		private TextFrame CreateTextFrame(Vector2 position,
			int sizeX,
			int sizeY,
			string[] textLines,
			float waitingTime,
			float displayTime, 
			bool isBennuTalking)
		{
			// Builds the plain frame first, then ties the speaker's talking animation to the
			// frame's display and hide events.
			TextFrame textFrame = CreateSimpleTextFrame(position, sizeX, sizeY, textLines, waitingTime, displayTime);
			
			if (isBennuTalking)
			{
				textFrame.OnDisplay += StartBennuTalking;
				textFrame.OnHide += StopBennuTalking;
			}
			else
			{
				textFrame.OnDisplay += StartIsisTalking;
				textFrame.OnHide += StopIsisTalking;
			}

			return textFrame;
		}	
		#endregion // Dialog that can be created on runtime

		#region Particle systems

		private void InitializeParticleSystemAssets()
		{
			ImageStrip imageStrip;

			imageStrip = new ImageStrip(FIRE_IMAGE_STRIP_KEY);
			imageStrip.Asset = "Content\\Textures\\Particles\\fire";
			imageStrip.FrameHeight = 64;
			imageStrip.FrameWidth = 64;
			imageStrip.Frames= 4;
			// Registered in the middle particle system, the same system benBenEmitter is added to,
			// so the emitter's ImageStrip key resolves there.
			middleParticleSystem.ImageStrips.Add(FIRE_IMAGE_STRIP_KEY, imageStrip);
		}

		

		#endregion

		#region Timeline advancing methods and update

		/// <summary>
		/// Jumps to the next event.
		/// </summary>
		/// <param name="gameTime">Time elapsed so far.</param>
		protected override void AdvanceToNextEvent(GameTime gameTime)
		{
			// The base call runs before the step changes.
			base.AdvanceToNextEvent(gameTime);

			// The timeline follows the declaration order of TimelineEvent, so incrementing moves
			// exactly one member on. Inserting or reordering members changes what plays next.
			timelineEvent ++;
		}

		/// <summary>
		/// Called once each frame, analyzes the current state and advances the current
		/// event if needed.
		/// </summary>
		/// <param name="gameTime">Time elapsed in the simulation.</param>
		public override void Update(GameTime gameTime)
		{
			#region Framework updates

			// An inactive scene skips the framework update and every timeline check.
			if (!IsActive)
			{
				return;
			}

			base.Update(gameTime);

			#endregion // Framework updates

			#region Particle system updates

			// Triggered on every frame, whatever the step, at the emitter's current
			// DischargeQuantity.
			benBenEmitter.Trigger();

			#endregion // Particle systems

			#region Sequence event triggers

			// Steps without a case here (InitialText, BennuHeadLanded, BennuBurning, and the
			// waiting steps) only move on through callbacks or direct assignment.
			switch (timelineEvent)
			{
				#region Intro - Bennu goes to Heliopolis
				
				case TimelineEvent.ScrollingDown:

					// Keep shifting down until we reach the middle of the screen
					// (end of sequence is in the middle of the screen)
					if (screenOffset.Y > physicsSimulator.SceneHeight / 2)
					{
						// Example: starting from 0 with a scene height of 1200, Y grows by 3 each
						// update and first exceeds 600 at 603, after 201 updates.
						AdvanceToNextEvent(gameTime);
					}
					else
					{
						screenOffset.Y += 3;
					}
					break;
				case TimelineEvent.EmptyScene:
					// Wait 2 seconds to prepare to enter the screen
					if (TimeSinceLastEvent(gameTime) > 2000)
					{
						isisPuppetFactory.StartWalkingMotion(isisPuppet, true);
						AdvanceToNextEvent(gameTime);
					}
					break;
				case TimelineEvent.IsisWalking:
					// Wait while Isis walks
					if (TimeSinceLastEvent(gameTime) > 5470)
					{
						isisPuppetFactory.StopWalkingMotion(isisPuppet);
						// The dialog starts here, while the IsisStopping wait is still ahead, so
						// the first lines play as she slows.
						textFrameSequence.State = TextFrameSequence.CurrentState.Showing;
						AdvanceToNextEvent(gameTime);
					}
					break;					
				case TimelineEvent.IsisStopping:
					// Wait for her speed to go down to 0.
					if (TimeSinceLastEvent(gameTime) > 4630)
					{
						isisPuppetFactory.StopWalkingMotion(isisPuppet);
						AdvanceToNextEvent(gameTime);
					}
					break;
				case TimelineEvent.IsisStopped:
					// Nothing happens while the dialog is occurring
					break;
				case TimelineEvent.BeforeKick:
					// Advances on the first Update after KickBennu sets this step.
					AdvanceToNextEvent(gameTime);

					break;
				// Proceeds once more than 2000 units have passed or the sequence reports 8 frames
				// shown, whichever comes first.
				case TimelineEvent.StartKick:
					// Waits until the dialog is over or 2 seconds pass
					if (TimeSinceLastEvent(gameTime) > 2000 || textFrameSequence.FramesShown == 8)
					{
						// This will rotate his right leg to the kick position
						isisPuppet.PuppetSegments["RightLeg"].PuppetTextures[0].PuppetModifiers.Add(new RotationPuppetModifier(40, -70, 2.1f, true));						
						// The kick rotation stays on the leg until StopKickingBennu clears the
						// leg's modifiers at the end of BennuFlying.
						AdvanceToNextEvent(gameTime);
					}
					break;
				case TimelineEvent.IsisKicking:
					// Nothing happens for 600 milliseconds
					if (TimeSinceLastEvent(gameTime) > 600)
					{
						AdvanceToNextEvent(gameTime);
					}
					break;
				// The force (180, -470) is applied on every Update of this step, not once, for as
				// long as the 1200-unit wait lasts.
				case TimelineEvent.BennuFlying:
					// Bennu received two mighty kicks!
					playerBird.Head.Body.ApplyForce(new Vector2(180,-470));

					if (TimeSinceLastEvent(gameTime) > 1200)
					{
						// SkipText runs before the swap, so it fades the still-showing last line
						// of the first sequence and not a frame of the new one.
						SkipText();
						textFrameSequence = secondTextFrameSequence;
						textFrameSequence.State = TextFrameSequence.CurrentState.Showing;
						base.AddSceneObject(textFrameSequence);
						StopKickingBennu();
						AdvanceToNextEvent(gameTime);
					}
					break;
				#endregion // Intro - Bennu goes to Heliopolis
				#region Bennu burns, is reborn

				case TimelineEvent.BeforeFireworks:

					if (TimeSinceLastEvent(gameTime) > 10000)
					{
						// Once the bird is removed, the fire grows: speed goes from 40 to 60,
						// range from 20 to 60, and lifespan from 3600 to 3400.
						RemoveSceneObject(playerBird);

						benBenEmitter.ParticleSpeed += 20;
						benBenEmitter.ParticleSpeedRange += 40;
						benBenEmitter.ParticleLifespan -= 200;
						// Each color channel gains 10, capped by Math.Min at 255 so the byte cast
						// cannot wrap. The starting (92, 64, 16) becomes (102, 74, 26), with alpha
						// kept at 220.
						benBenEmitter.ParticleColor = new Color((byte)Math.Min(255, benBenEmitter.ParticleColor.R + 10),
							(byte)Math.Min(255, benBenEmitter.ParticleColor.G + 10),
							(byte)Math.Min(255, benBenEmitter.ParticleColor.B + 10),
							benBenEmitter.ParticleColor.A);

						AdvanceToNextEvent(gameTime);
					}
					break;
				case TimelineEvent.Fireworks:

					// It lasts 5 seconds
					if (TimeSinceLastEvent(gameTime) > 5000)
					{
						// Destroy other bird head for credits
						if (GameData.GameplayMode == GameplayMode.CoOp)
						{
							playerBird2.Head.Destroy(true);
						}
						// Stops new fire particles, then the Bennu puppet is added and begins its
						// upward flight.
						benBenEmitter.DischargeQuantity = 0;
						
						base.AddSceneObject(bennuPuppet);
						bennuPuppetFactory.StartUpwardsFlightMotion(bennuPuppet);
						// ScrollUp performs this step's advance itself, moving the timeline to
						// BennuRising.
						ScrollUp();
					}
					break;
				#endregion // Bennu burns, is reborn
				#region Bennu flies off to the happy sunset

				case TimelineEvent.BennuRising:

					if (TimeSinceLastEvent(gameTime) > 5000)
					{
						AdvanceToNextEvent(gameTime);
					}

					break;

				case TimelineEvent.ScrollingUp:
					// Will hit the top eventually
					if (screenOffset.Y <= 0)
					{
						// Clamps any overshoot. For example, Y at 0.6 drops to -1.2 after one step
						// and is reset to 0 here.
						screenOffset.Y = 0;
						
						AdvanceToNextEvent(gameTime);
					}
					else
					{
						// Moves 1.8 per update, matching the scroll speed in the enum comment.
						// From 603 this takes about 335 updates.
						screenOffset.Y -= 2f * 0.9f;
					}

					break;
				case TimelineEvent.BennuEndScreen:
					// Let's give it a few extra moments...
					if (TimeSinceLastEvent(gameTime) > 5000)
					{
						AdvanceToNextEvent(gameTime);
					}

					break;
				case TimelineEvent.BennuTitleFading:
					// The end fading out
					Color theEndColor = theEndSceneObject.TintColor;
					// Math.Max before the byte cast stops the alpha from wrapping below 0. From
					// 255, at 2 per update, it reaches 1 after 127 updates and 0 on the next.
					theEndColor.A = (byte)Math.Max(0, theEndColor.A - 2);
					theEndSceneObject.TintColor = theEndColor;

					if (TimeSinceLastEvent(gameTime) > 2000)
					{
						// The credits replace the dialog as the current sequence, so SkipText now
						// fades credit frames.
						textFrameSequence = creditsTextFrameSequence;
						textFrameSequence.State = TextFrameSequence.CurrentState.Showing;
						base.AddSceneObject(textFrameSequence);
						AdvanceToNextEvent(gameTime);
					}
					break;					

				// The credits end the scene through the last frame's SkipEnd, so this step only
				// waits.
				case TimelineEvent.BennuCredits:
					break;
				#endregion // Bennu flies off to the happy sunset
			}

			#endregion // Sequence event triggers
		}

		#endregion // Timeline advancing methods and update

		#region Factory - Debug

		/// <summary>
		/// Debug stuff
		/// </summary>
		public void MoveLeft()
		{			
			// Moves the head texture chosen in the constructor by one unit per call.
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

		#endregion // Factory - Debug

		#region Mouse/Keyboard/Gamepad events

		/// <summary>
		/// Skips a dialog.
		/// </summary>
		public void SkipText()
		{
			// Fades the narration, Bennu's solo line and the current sequence's frame at index 0,
			// each only while it is fading in or displaying. A frame that is already fading or
			// hidden is left alone.
			if (initialTextFrame.State == Frame.CurrentState.FadingIn ||
				initialTextFrame.State == Frame.CurrentState.Displaying)
			{
				initialTextFrame.StartFading();
			}

			if (bennuTextFrame.State == Frame.CurrentState.FadingIn ||
				bennuTextFrame.State == Frame.CurrentState.Displaying)
			{
				bennuTextFrame.StartFading();
			}

			// The count check keeps an empty sequence from being indexed.
			if (textFrameSequence.TextFrames.Count > 0)
			{
				TextFrame textFrame = textFrameSequence.TextFrames[0];

				if (textFrame.State == Frame.CurrentState.FadingIn ||
				textFrame.State == Frame.CurrentState.Displaying)
				{
					textFrame.StartFading();
				}
			}
		}

		/// <summary>
		/// Skips the end to the credits.
		/// </summary>
		public void SkipEnd()
		{
			// Stops the music, then switches to the main menu state. Reached from Escape, from the
			// gamepad's Back or Start, and from the last credits frame.
			soundManagerComponent.StopSong();
			
			SwitchGameStateTo(GameState.MainMenu);
		}

		public override void OnGamepadStateChange(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged)
		{
			if (!isActive)
			{
				return;
			}

			// Acts only when the pad state changed and GetPressedButton reports a button. Back or
			// Start ends the scene, and any other button skips text.
			if (stateChanged)
			{
				Buttons? button = FarseerXNAGame.Components.Input.GamepadInputComponent.GetPressedButton(gamePadState);

				if (button != null)
				{
					if (button == Buttons.Back || button == Buttons.Start)
					{
						SkipEnd();
					}
					else
					{
						SkipText();
					}
				}
			}
		}

		public void OnMouseUp()
		{
			SkipText();
		}

		public void OnKeyUp(object sender, KeyEventArgs e)
		{
			// Escape ends the scene at once. Any other released key only skips text.
			if (e.key == Keys.Escape)
			{
				SkipEnd();
				return;
			}
			
			SkipText();
		}
		#endregion // Mouse/Keyboard/Gamepad events
    }
}
