/*
 * Shows a splash sequence that fades in two images and then waits for player input before moving
 * on. Update drives a small timeline. Starting advances at once; FadingLogo and FadingEngines each
 * raise one image's alpha step by step and advance after a time threshold; Displaying waits; and
 * CheckSignIn hands control over. Key releases, left mouse presses and gamepad buttons all call
 * LoadGameData, which jumps straight to CheckSignIn from any stage, so input during a fade skips
 * the rest of it. SkipScreen then records the signed-in gamers as current players and switches to
 * the trailer intro state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame.Components.Sound;
using ProjectGlobals;

// Gamepad
using Microsoft.Xna.Framework.Input;

namespace BennuGameObjects.CutSequences
{
    /// <summary>
    /// Manages the Splash Screen before going to Main Menu
    /// </summary>
    public class SplashScreenSceneManager : SceneManager
    {
        #region Private Instance Attributes
        /// <summary>
        /// SceneObject for splash screen
        /// </summary>
        DrawingSceneObject splashScreenSceneObject;
        /// <summary>
        /// SceneObject for engines on splash screen
        /// </summary>
        DrawingSceneObject splashScreenEnginesSceneObject;

        /// <summary>
        /// Timeline for specific events
        /// </summary>
        enum TimelineEvent
        {
            /// <summary>
            /// The numeric order matters, because AdvanceToNextEvent moves to the next value by
            /// adding one.
            /// </summary>
            Starting = 0,
            FadingLogo = 1,
            FadingEngines = 2,
            Displaying = 3,
            CheckSignIn = 4,
        }
        
        TimelineEvent timelineEvent;
        #endregion Instance attributs

        #region Constructors
            public SplashScreenSceneManager(Microsoft.Xna.Framework.Game game, PhysicsSimulator newPhysicsSimulator, SoundManagerComponent newSoundManagerComponent, GamepadInputComponent newGamepadInputComponent, KeyboardInputComponent newKeyboardInputComponent, MouseInputComponent newMouseInputComponent, GameEditMode newGameEditMode)
                : base(game, newPhysicsSimulator, newSoundManagerComponent, newGamepadInputComponent, newKeyboardInputComponent, newMouseInputComponent, Vector2.Zero, newGameEditMode)
            {
                middleScreenLayer.SpriteSortMode = SpriteSortMode.Immediate;
                frontScreenLayer.SpriteSortMode = SpriteSortMode.Immediate;

                splashScreenSceneObject = new DrawingSceneObject(this, "SplashScreen\\SplashScreen", Vector2.Zero, false, Vector2.Zero);
                // Alpha starts at 0, so the logo is invisible until FadingLogo raises it.
                splashScreenSceneObject.TintColor = new Color(255, 255, 255, 0);
                splashScreenSceneObject.IsFixed = false;
                sceneObjects.Add(splashScreenSceneObject);

                splashScreenEnginesSceneObject = new DrawingSceneObject(this, "SplashScreen\\SplashScreenEngines", new Vector2(10f, 400f), false, Vector2.Zero);
                // The engines image also starts transparent and appears only during FadingEngines.
                splashScreenEnginesSceneObject.TintColor = new Color(255, 255, 255, 0);
                splashScreenEnginesSceneObject.IsFixed = false;
                sceneObjects.Add(splashScreenEnginesSceneObject);

                

                timelineEvent = TimelineEvent.Starting;

                // Both handlers end in LoadGameData, so these inputs can cut the sequence short at
                // any stage.
                keyboardInputComponent.AnyKeyUp += new EventHandler<KeyEventArgs>(OnAnyKeyUp);
                mouseInputComponent.AddButtonAction(new ButtonDownAction(MouseButtons.LeftButton, LoadGameData));
                
            }
        #endregion Constructors

        protected void OnAnyKeyUp(object sender, KeyEventArgs e)
        {
            LoadGameData();
        }


        //// Overriden methods ////

        protected override void AdvanceToNextEvent(GameTime gameTime)
        {
            base.AdvanceToNextEvent(gameTime);
            // Displaying never calls this method, so CheckSignIn is reached only through
            // LoadGameData.
            timelineEvent = (TimelineEvent)(((int)timelineEvent) + 1);
        }

        public override void Update(GameTime gameTime)
        {
            // While the manager is inactive, neither the base update nor the timeline runs, so
            // fades stop advancing.
            if (!IsActive)
                return;

            base.Update(gameTime);
            Color tintColor;
            switch (timelineEvent)
            {
                case TimelineEvent.Starting:
                    AdvanceToNextEvent(gameTime);
                    break;
                case TimelineEvent.FadingLogo:
                    // Fade the Logo in
                    tintColor = splashScreenSceneObject.TintColor;
                    // Alpha rises by 2 per update and is clamped: from 254, the sum 256 is cut to
                    // 255 before the byte cast, which would otherwise wrap it to 0. It takes 128
                    // updates to go from 0 to 255.
                    tintColor.A = (byte)MathHelper.Min(255, (splashScreenSceneObject.TintColor.A + 2));
                    splashScreenSceneObject.TintColor = tintColor;
                    // The stage ends once TimeSinceLastEvent exceeds 2500, whether or not the fade
                    // has reached full opacity.
                    if (TimeSinceLastEvent(gameTime) > 2500)
                    {
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                case TimelineEvent.FadingEngines:
                    // Fade the Engines in
                    tintColor = splashScreenEnginesSceneObject.TintColor;
                    tintColor.A = (byte)MathHelper.Min(255, (splashScreenEnginesSceneObject.TintColor.A + 2));
                    splashScreenEnginesSceneObject.TintColor = tintColor;
                    if (TimeSinceLastEvent(gameTime) > 2500)
                    {
                        AdvanceToNextEvent(gameTime);
                    }
                    break;
                case TimelineEvent.Displaying:
                    // Wait for the player's input
                    break;
                case TimelineEvent.CheckSignIn:
                    // Switch to Menu
                    SkipScreen();
                    break;
            }
        }

        public void LoadGameData()
        {
            // Marks the storage device state as Waiting; the screen switch itself happens on a
            // later Update through CheckSignIn.
            GlobalSettings.Instance.StorageDeviceState = StorageDeviceState.Waiting;
            timelineEvent = TimelineEvent.CheckSignIn;
        }
        /// <summary>
        /// Skip This Screen, change to menu
        /// </summary>
        public void SkipScreen()
        {
            // Each signed-in gamer becomes a current player with its gamertag and player index.
            // With no one signed in, no player is added, but the state still switches.
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers != null && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count > 0)
            {

                foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer in Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers)
                {
                    Data.GameData.AddCurrentPlayer(signedInGamer.Gamertag, signedInGamer.PlayerIndex);
                }

            }
            SwitchGameStateTo(GameState.TrailerIntroSequence);
        }

        public override void OnGamepadStateChange(GamePadState gamePadState, PlayerIndex playerIndex, Boolean stateChanged)
        {
            if (!isActive)
            {
                return;
            }
            // Only changes in button state count, so a held button does not trigger this again.
            if (stateChanged)
            {
                switch (playerIndex)
                {
                    default:
                        // The switch has only a default case, so any player's pad triggers this; a
                        // null from GetPressedButton means no button is pressed.
                        if (GamepadInputComponent.GetPressedButton(gamePadState) != null)
                        {
                            LoadGameData();
                        }
                        break;
                }
            }
        }
    }
}
