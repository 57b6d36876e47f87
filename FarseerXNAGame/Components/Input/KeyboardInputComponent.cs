using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FarseerGames.FarseerXNAGame.Components.Input
{
    /// <summary>
    /// A parameterless handler run by key and mouse button actions.
    /// </summary>
    public delegate void InputAction();

    /// <summary>
    /// Carries the key for AnyKeyDown and AnyKeyUp.
    /// </summary>
    public class KeyEventArgs : EventArgs
    {
        public Keys key;

        public KeyEventArgs(Keys key)
        {
            this.key = key;
        }
    }

    /// <summary>
    /// Pairs a key with an action. Subclasses decide which key transition runs it.
    /// </summary>
    public abstract class KeyAction
    {
        protected Keys key;
        protected InputAction action;

        protected KeyAction(Keys key, InputAction action)
        {
            this.key = key;
            this.action = action;
        }

        internal InputAction Action
        {
            get { return action; }
        }

        internal abstract void Check(KeyboardState state, KeyboardState previousState);
    }

    /// <summary>
    /// Runs its action on every update while the key is held down.
    /// </summary>
    public class KeyPressedAction : KeyAction
    {
        public KeyPressedAction(Keys key, InputAction action) : base(key, action) { }

        internal override void Check(KeyboardState state, KeyboardState previousState)
        {
            // Unlike KeyUpAction this has no edge check, so a held key runs the action every
            // update.
            if (state.IsKeyDown(key))
                action();
        }
    }

    /// <summary>
    /// Runs its action once when the key is released.
    /// </summary>
    public class KeyUpAction : KeyAction
    {
        public KeyUpAction(Keys key, InputAction action) : base(key, action) { }

        internal override void Check(KeyboardState state, KeyboardState previousState)
        {
            if (state.IsKeyUp(key) && previousState.IsKeyDown(key))
                action();
        }
    }

    /// <summary>
    /// Reads the keyboard each update, raises AnyKeyDown/AnyKeyUp for every key that changed
    /// and runs the key actions.
    /// </summary>
    public class KeyboardInputComponent : GameComponent
    {
        private List<KeyAction> keyActions = new List<KeyAction>();
        private KeyboardState previousState;

        public event EventHandler<KeyEventArgs> AnyKeyDown;
        public event EventHandler<KeyEventArgs> AnyKeyUp;

        public KeyboardInputComponent(Game game) : base(game) { }

        public void AddKeyAction(KeyAction keyAction)
        {
            keyActions.Add(keyAction);
        }

        /// <summary>
        /// Takes off every key action and AnyKeyDown/AnyKeyUp handler whose method belongs to the owner.
        /// </summary>
        public void RemoveHandlers(object owner)
        {
            // Matching is on the delegate's Target. An anonymous method that captures locals has a
            // different target and is not taken off, and a null owner matches static methods.
            keyActions.RemoveAll(delegate(KeyAction keyAction) { return keyAction.Action.Target == owner; });
            // GetInvocationList returns a separate array, so removing handlers while looping over
            // it is allowed.
            if (AnyKeyDown != null)
                foreach (Delegate handler in AnyKeyDown.GetInvocationList())
                    if (handler.Target == owner)
                        AnyKeyDown -= (EventHandler<KeyEventArgs>)handler;
            if (AnyKeyUp != null)
                foreach (Delegate handler in AnyKeyUp.GetInvocationList())
                    if (handler.Target == owner)
                        AnyKeyUp -= (EventHandler<KeyEventArgs>)handler;
        }

        public override void Update(GameTime gameTime)
        {
            Update(Keyboard.GetState());
            base.Update(gameTime);
        }

        public void Update(KeyboardState state)
        {
            // previousState is replaced before any handler runs, so a handler that throws does not
            // cause the same transition to be raised again next update.
            KeyboardState previous = previousState;
            previousState = state;

            // Before the first update the previous state has no keys down, so keys already held
            // then raise AnyKeyDown. Down events come first, then up events, then the actions.
            foreach (Keys key in state.GetPressedKeys())
                if (previous.IsKeyUp(key) && AnyKeyDown != null)
                    AnyKeyDown(this, new KeyEventArgs(key));
            foreach (Keys key in previous.GetPressedKeys())
                if (state.IsKeyUp(key) && AnyKeyUp != null)
                    AnyKeyUp(this, new KeyEventArgs(key));

            // A handler may add or take off actions (a scene switch), so run over a copy.
            foreach (KeyAction keyAction in keyActions.ToArray())
                keyAction.Check(state, previous);
        }
    }
}
