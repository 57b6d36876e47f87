/*
 * Drives the keyboard, mouse and gamepad components with hand-built input states, and checks the
 * Illustrator outline loader and the volume fader. The input components are built with a null
 * game, and each Update call stands for one frame. The log field records, in order, what the
 * events and actions fire. xUnit makes a new instance of the class for each test, so the log
 * starts empty every time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Utilities;
using FarseerXNAGame.Components.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectGlobals;
using Xunit;

namespace Bennu.Tests
{
    public class InputSoundTests
    {
        /// <summary>
        /// Filled by handlers in the order they fire, so the assertions compare whole sequences.
        /// </summary>
        private List<string> log = new List<string>();

        [Fact]
        public void KeysReachTheirActionsAndAnyKeyEventsUntilTheOwnerTakesThemOff()
        {
            var keyboard = new KeyboardInputComponent(null);
            keyboard.AnyKeyDown += (s, e) => log.Add("down " + e.key);
            keyboard.AnyKeyUp += (s, e) => log.Add("up " + e.key);
            keyboard.AddKeyAction(new KeyPressedAction(Keys.Left, () => log.Add("held")));
            keyboard.AddKeyAction(new KeyUpAction(Keys.Enter, () => log.Add("enter")));

            // Frame by frame: Left goes down; Enter goes down while Left is held; Enter comes up
            // and fires its KeyUpAction after the held action; then Left comes up. In each frame
            // the any-key events come before the actions.
            keyboard.Update(new KeyboardState(Keys.Left));
            keyboard.Update(new KeyboardState(Keys.Left, Keys.Enter));
            keyboard.Update(new KeyboardState(Keys.Left));
            keyboard.Update(new KeyboardState());
            Assert.Equal(new[] { "down Left", "held", "down Enter", "held", "up Enter", "held", "enter", "up Left" }, log);

            // The lambdas above use the log field, so their target is this instance. Removing
            // handlers by owner drops them and the key actions, and the log must stay at its eight
            // entries.
            keyboard.RemoveHandlers(this);
            keyboard.Update(new KeyboardState(Keys.Left, Keys.Enter));
            keyboard.Update(new KeyboardState());
            Assert.Equal(8, log.Count);
        }

        [Fact]
        public void AClickReachesTheButtonActionsAndMovesComeInSceneCoordinates()
        {
            var mouse = new MouseInputComponent(null);
            Vector2 moved = Vector2.Zero;
            mouse.AddButtonAction(new ButtonDownAction(MouseButtons.Left, () => log.Add("down")));
            mouse.AddButtonAction(new ButtonUpAction(MouseButtons.LeftButton, () => log.Add("up")));
            mouse.AddMouseMoveAction(new MouseMoveAction((x, y, scroll) => moved = new Vector2(x, y)));

            // Pressed, pressed, released: the first frame fires the down action, the second
            // changes nothing, and the third fires the up action.
            foreach (ButtonState button in new[] { ButtonState.Pressed, ButtonState.Pressed, ButtonState.Released })
                mouse.Update(new MouseState(230, 130, 0, button, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));

            Assert.Equal(new[] { "down", "up" }, log);
            // The default screen scale (0.85) shrinks the scene around the screen centre.
            Vector2 onScreen = Vector2.Transform(moved, GlobalSettings.Instance.ScreenMatrix);
            // The move reaches the action in scene coordinates, so the screen matrix has to map it
            // back to the pixel the mouse was on.
            Assert.NotEqual(new Vector2(230, 130), moved);
            Assert.Equal(230f, onScreen.X, 3);
            Assert.Equal(130f, onScreen.Y, 3);
        }

        [Fact]
        public void ConnectedGamepadsReachTheHandlerAndOnlyButtonsCountAsPresses()
        {
            var gamepads = new GamepadInputComponent(null);
            gamepads.GamepadStateChange += (state, index, changed) => log.Add(index + " " + changed);
            var pressA = new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, new[] { Buttons.A });

            // An empty state on pad One reports nothing; the first A press on Two reports a
            // change, and the same state again reports none.
            gamepads.Update(PlayerIndex.One, new GamePadState());
            gamepads.Update(PlayerIndex.Two, pressA);
            gamepads.Update(PlayerIndex.Two, pressA);

            Assert.Equal(new[] { "Two True", "Two False" }, log);
            Assert.Equal(PlayerIndex.Two, gamepads.LastPressedPlayerIndex);
            Assert.Equal(Buttons.A, GamepadInputComponent.GetPressedButton(pressA));
            // A left stick pushed with no buttons held gives no pressed button.
            Assert.Null(GamepadInputComponent.GetPressedButton(new GamePadState(new Vector2(-1, 0), Vector2.Zero, 0f, 0f, new Buttons[0])));
        }

        [Fact]
        public void AnIllustratorOutlineIsReadFlippedAndCentred()
        {
            // The first path (0,30) -> (30,0) -> curve to (0,0) -> back to the start; Illustrator's y points up.
            string path = AppContext.BaseDirectory + "Data\\Outline.ai";

            // The bounds are 30 by 30, so after y is flipped the points are shifted by the centre
            // (15, -15). For example, (0,30) becomes (0,-30) and then (-15,-15). The closing point
            // back to the start is not repeated.
            Assert.Equal(new[] { new Vector2(-15, -15), new Vector2(15, 15), new Vector2(-15, 15) },
                FarseerGeometryFactory.LoadVerticesFromIllustratorFile(path, false));
            Assert.Equal(new[] { new Vector2(-5, -5), new Vector2(25, 25), new Vector2(-5, 25) },
                FarseerGeometryFactory.LoadVerticesFromIllustratorFile(path, new Vector2(5, 5), false));
            Assert.Equal(new[] { new Vector2(-10, -20), new Vector2(20, 10), new Vector2(-10, 10) },
                FarseerGeometryFactory.LoadVerticesFromIllustratorFile(path, true));
        }

        [Fact]
        public void TheFaderReachesItsTargetWithinZeroAndOne()
        {
            var fader = new Fader();
            // With the long duration, a read just after the start is still close to 0.5 and not
            // above it.
            fader.Fade(0.5f, 0f, 10000);
            Assert.InRange(fader.UpdateVolume(), 0.45f, 0.5f);
            fader.Fade(0.5f, 0f, 40);
            Thread.Sleep(60);
            // Once the short duration has passed, the volume is exactly the target.
            Assert.Equal(0f, fader.UpdateVolume());

            // A target of 4 lies above the range, so the volume is held at 1.
            fader.Fade(0.2f, 4f, 40);
            Thread.Sleep(60);
            Assert.Equal(1f, fader.UpdateVolume());
        }
    }
}
