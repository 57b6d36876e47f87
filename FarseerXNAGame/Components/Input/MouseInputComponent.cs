using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectGlobals;

namespace FarseerGames.FarseerXNAGame.Components.Input
{
    /// <summary>
    /// Only the left button exists. LeftButton is the same value under another name.
    /// </summary>
    public enum MouseButtons
    {
        Left,
        LeftButton = Left
    }

    /// <summary>
    /// Handles a mouse move: the position on the screen (see MouseInputComponent) and the scroll wheel change.
    /// </summary>
    public delegate void MouseMoveHandler(float x, float y, float scroll);

    public abstract class ButtonAction
    {
        protected MouseButtons button;
        protected InputAction action;

        protected ButtonAction(MouseButtons button, InputAction action)
        {
            this.button = button;
            this.action = action;
        }

        internal InputAction Action
        {
            get { return action; }
        }

        internal abstract void Check(MouseState state, MouseState previousState);

        /// <summary>The game only uses the left button.</summary>
        protected ButtonState GetButtonState(MouseState state)
        {
            // The button field is never read here, so every action reacts to the left button.
            return state.LeftButton;
        }
    }

    /// <summary>
    /// Runs its action once when the button goes down.
    /// </summary>
    public class ButtonDownAction : ButtonAction
    {
        public ButtonDownAction(MouseButtons button, InputAction action) : base(button, action) { }

        internal override void Check(MouseState state, MouseState previousState)
        {
            if (GetButtonState(state) == ButtonState.Pressed && GetButtonState(previousState) == ButtonState.Released)
                action();
        }
    }

    /// <summary>
    /// Runs its action once when the button is released.
    /// </summary>
    public class ButtonUpAction : ButtonAction
    {
        public ButtonUpAction(MouseButtons button, InputAction action) : base(button, action) { }

        internal override void Check(MouseState state, MouseState previousState)
        {
            if (GetButtonState(state) == ButtonState.Released && GetButtonState(previousState) == ButtonState.Pressed)
                action();
        }
    }

    public class MouseMoveAction
    {
        private MouseMoveHandler action;

        public MouseMoveAction(MouseMoveHandler action)
        {
            this.action = action;
        }

        internal MouseMoveHandler Action
        {
            get { return action; }
        }
    }

    /// <summary>
    /// Reads the mouse each update and runs the button actions, and the move actions when
    /// the mouse moved or scrolled. Every mouse position handed to scene code is on the screen:
    /// the window position with the screen matrix undone, before the scene's screen offset
    /// (SoundLevelTweaker.MouseDrag adds the offset, GetSceneObjectAtMousePosition hits fixed objects there).
    /// </summary>
    public class MouseInputComponent : GameComponent
    {
        private List<ButtonAction> buttonActions = new List<ButtonAction>();
        private List<MouseMoveAction> mouseMoveActions = new List<MouseMoveAction>();
        private MouseState previousState;

        public MouseInputComponent(Game game) : base(game) { }

        public void AddButtonAction(ButtonAction buttonAction)
        {
            buttonActions.Add(buttonAction);
        }

        public void AddMouseMoveAction(MouseMoveAction mouseMoveAction)
        {
            mouseMoveActions.Add(mouseMoveAction);
        }

        /// <summary>
        /// Takes off every button and move action whose method belongs to the owner.
        /// </summary>
        public void RemoveHandlers(object owner)
        {
            // Matching is on the delegate's Target, as in KeyboardInputComponent.RemoveHandlers.
            buttonActions.RemoveAll(delegate(ButtonAction buttonAction) { return buttonAction.Action.Target == owner; });
            mouseMoveActions.RemoveAll(delegate(MouseMoveAction moveAction) { return moveAction.Action.Target == owner; });
        }

        /// <summary>
        /// The screen position of a mouse state read in window pixels.
        /// </summary>
        public static Vector2 GetScreenPosition(MouseState state)
        {
            // The matrix is inverted on every call. If it scales by 0.5, window (400, 300) becomes
            // screen (800, 600).
            return Vector2.Transform(new Vector2(state.X, state.Y), Matrix.Invert(GlobalSettings.Instance.ScreenMatrix));
        }

        public override void Update(GameTime gameTime)
        {
            Update(Mouse.GetState());
            base.Update(gameTime);
        }

        public void Update(MouseState state)
        {
            // Before the first update the previous state is all zero and released. A pointer away
            // from the origin therefore runs the move actions, and a button already held fires
            // ButtonDownAction.
            MouseState previous = previousState;
            previousState = state;

            // Move actions run only when the pointer or the wheel changed, never for a button
            // change alone. They run before the button actions.
            if (state.X != previous.X || state.Y != previous.Y || state.ScrollWheelValue != previous.ScrollWheelValue)
            {
                Vector2 position = GetScreenPosition(state);
                // The scroll argument is the change in the cumulative wheel value since the last
                // update, not the total.
                foreach (MouseMoveAction moveAction in mouseMoveActions.ToArray())
                    moveAction.Action(position.X, position.Y, state.ScrollWheelValue - previous.ScrollWheelValue);
            }

            // A handler may add or take off actions (a scene switch), so run over a copy.
            foreach (ButtonAction buttonAction in buttonActions.ToArray())
                buttonAction.Check(state, previous);
        }
    }
}
