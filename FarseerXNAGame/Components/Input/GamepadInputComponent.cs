using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FarseerXNAGame.Components.Input
{
    /// <summary>
    /// Handles the state of a connected gamepad; stateChanged tells whether it differs from the last state.
    /// </summary>
    public delegate void GamepadStateChangeHandler(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged);

    /// <summary>
    /// Reads the four gamepads each update and hands the state of every connected one to
    /// GamepadStateChange (the scene managers' OnGamepadStateChange).
    /// </summary>
    public class GamepadInputComponent : GameComponent
    {
        // The buttons that count as a press; the DPad and thumbsticks are read as directions.
        private static readonly Buttons[] pressButtons = new Buttons[] {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick, Buttons.BigButton };

        /// <summary>
        /// Indexed by (int)PlayerIndex, one slot for each of the four players.
        /// </summary>
        private GamePadState[] states = new GamePadState[4];
        private PlayerIndex? lastPressedPlayerIndex;

        public event GamepadStateChangeHandler GamepadStateChange;

        public GamepadInputComponent(Game game) : base(game) { }

        /// <summary>
        /// The last gamepad on which a button was pressed, null until one is.
        /// </summary>
        public PlayerIndex? LastPressedPlayerIndex
        {
            get { return lastPressedPlayerIndex; }
        }

        public bool IsConnected(PlayerIndex playerIndex)
        {
            return states[(int)playerIndex].IsConnected;
        }

        /// <summary>
        /// Returns the lowest-numbered connected pad other than the given one.
        /// </summary>
        public PlayerIndex? GetOtherConnectedControllerIndex(PlayerIndex playerIndex)
        {
            for (int i = 0; i < states.Length; i++)
                if ((PlayerIndex)i != playerIndex && states[i].IsConnected)
                    return (PlayerIndex)i;
            return null;
        }

        /// <summary>
        /// Gets the first button down in the state, or null.
        /// </summary>
        public static Buttons? GetPressedButton(GamePadState gamePadState)
        {
            // The array order decides which button is reported when several are held.
            foreach (Buttons button in pressButtons)
                if (gamePadState.IsButtonDown(button))
                    return button;
            return null;
        }

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < states.Length; i++)
                Update((PlayerIndex)i, GamePad.GetState((PlayerIndex)i));
            base.Update(gameTime);
        }

        public void Update(PlayerIndex playerIndex, GamePadState state)
        {
            // Compared before storing. A disconnected state is still stored, so reconnecting
            // counts as a change, but a disconnected pad raises no event.
            bool stateChanged = state != states[(int)playerIndex];
            states[(int)playerIndex] = state;
            if (!state.IsConnected)
                return;

            // Any change while a press button is down counts, e.g. moving a stick while A is held.
            if (stateChanged && GetPressedButton(state).HasValue)
                lastPressedPlayerIndex = playerIndex;
            // Raised on every update for every connected pad, even when unchanged; stateChanged
            // tells the two cases apart.
            if (GamepadStateChange != null)
                GamepadStateChange(state, playerIndex, stateChanged);
        }
    }
}
