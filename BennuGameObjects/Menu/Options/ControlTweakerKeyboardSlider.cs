/*
 * A keyboard slider in the options menu that, once extended, walks the user through rebinding four
 * keys for one player: Left, Right, Chain and Roll. ChangePlayer copies that player's bindings
 * into a KeyInfo array and builds two summary lines from it. OnSliderStateChange starts the cycle
 * by setting KeyIndex to 0 and disabling the mouse. KeyDown then fills the array one slot per key
 * press; after the last slot it writes all four keys back to the player, ends the cycle and
 * re-enables the mouse. Draw shows the summary lines on the Front layer and, on the Top layer, an
 * overlay plus the prompt for the key being set.
 */
using System;
using System.Collections.Generic;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerXNAGame.Scene;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;


namespace BennuGameObjects.Menu.Options
{
    /// <summary>
    /// Pairs a bound key with the label shown next to it in the prompt and in the summary lines.
    /// </summary>
    public struct KeyInfo
    {
        public Keys key;
        public string description;

        public KeyInfo(Keys key, string description)
        {
            this.key = key;
            this.description = description;
        }
    }

    /// <summary>
    /// Keys listed in forbiddenKeys are swallowed by KeyDown without being bound and without
    /// advancing the cycle.
    /// </summary>
    public class ControlTweakerKeyboardSlider : ControlTweakerSlider, DirectionGuiSceneObject
    {
        // Backspace, Enter and NumPad0 are special keys needed for other things
        // the Function keys are reserved by the system.
        static Keys[] forbiddenKeys = { Keys.Back, Keys.Enter, Keys.NumPad0, Keys.F1, Keys.F2, Keys.F3, Keys.F4, 
                                        Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12 };

        #region Member variables

        /// <summary>
        /// -1 means no key is being set; 0 to 3 picks the slot that KeyDown fills next.
        /// </summary>
        public int KeyIndex;
        /// <summary>
        /// If this is false at the moment the slider finishes extending, the key cycle is skipped
        /// that one time and ShowKeys is switched back on.
        /// </summary>
        public bool ShowKeys;

        Color bgColor;
        /// <summary>
        /// Alpha of the overlay. It is copied into bgColor only at the end of Draw, so the overlay
        /// drawn in one call uses the value left by the previous call.
        /// </summary>
        float alpha;

        /// <summary>
        /// Working copy of the player's bindings in Left, Right, Chain, Roll order;
        /// UpdateKeysDescription and KeyDown rely on slots 0 to 3. Edits here reach the player only
        /// when the last slot is done.
        /// </summary>
        KeyInfo[] keys;
        string keysLeftRightDesc;
        string keysChainRollDesc;

        Data.GamePlayer player;

        #endregion

        #region Constructors

        public ControlTweakerKeyboardSlider(SceneManager newSceneManager, Vector2 newPosition,
                                            SliderState newSliderState) :
            base(newSceneManager, newPosition, "Keyboard", new Vector2(132f, -8f), newSliderState)        
        {
            bgColor = Color.White;
            // Starts on the first player. ChangePlayer has to run before any Draw, because it
            // fills keys and the summary strings.
            ChangePlayer(Data.GameData.Players[0]);
            KeyIndex = -1;
            ShowKeys = true;
        }

        #endregion        

        #region Keys methods

        // The keys are actually temporary control modes, stored in the current player,
        // Until Return is pressed.
        public void ChangePlayer(Data.GamePlayer player)
        {
            // Rebuilding the array from the player throws away any edits from an unfinished cycle.
            this.player = player;

            List<KeyInfo> info = new List<KeyInfo>();
            info.Add(new KeyInfo(player.KeyboardData.LeftKey, "Left"));
            info.Add(new KeyInfo(player.KeyboardData.RightKey, "Right"));
            info.Add(new KeyInfo(player.KeyboardData.ChainKey, "Chain"));
            info.Add(new KeyInfo(player.KeyboardData.RollKey, "Roll"));

            keys = info.ToArray();
            UpdateKeysDescription();
        }

        void UpdateKeysDescription()
        {
            // Each summary line joins two labels with their key names and is cut to 38 characters
            // plus "...", so a 45-character line becomes 41 characters.
            keysLeftRightDesc = keys[0].description + ": " + keys[0].key + " " + keys[1].description + ": " + keys[1].key;
            if (keysLeftRightDesc.Length > 38)
                keysLeftRightDesc = keysLeftRightDesc.Substring(0, 38) + "...";

            keysChainRollDesc = keys[2].description + ": " + keys[2].key + " " + keys[3].description + ": " + keys[3].key;
            if (keysChainRollDesc.Length > 38)
                keysChainRollDesc = keysChainRollDesc.Substring(0, 38) + "...";
        }

        #endregion

        #region ControlTweakerSlider methods

        protected override void OnSliderStateChange()
        {
            // Only the change into Extended starts or skips the key cycle; other states do nothing
            // here.
            if (currentState == SliderState.Extended)
            {
                if (ShowKeys)
                {
                    KeyIndex = 0;
                    // The mouse stays disabled until KeyDown saves the last key.
                    sceneManager.MouseDisabled = true;
                }
                else
                {
                    KeyIndex = -1;
                    ShowKeys = true;
                }
            }
        }
        
        #endregion

        #region SceneObject interface

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            base.Draw(spriteBatch, currentScreenLayer, gameTime);

            if (currentScreenLayer == ScreenLayer.Top)
            {
                // The overlay is drawn on every Top-layer pass, using the alpha stored by the
                // previous call.
                spriteBatch.Draw(sceneManager.TextureCache["Fade"], Vector2.Zero, null, bgColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                
                // Alpha rises by 1.5 per call only while extending and holds while a key is being
                // set on the extended slider. Otherwise it falls by 1.5 while above 0; moving in
                // steps of 1.5 from 0, it lands on 0 exactly.
                if (ShowKeys &&
                    (currentState == SliderState.Extending ||
                     (currentState == SliderState.Extended && KeyIndex >= 0)))
                {   
                    if (currentState == SliderState.Extending)
                        alpha += 1.5f;
                }                    
                else
                    if(alpha > 0)                        
                        alpha -= 1.5f;

                if (KeyIndex >= 0)
                {
                    // The prompt says Player 1 only when the tweaked player is the same object as
                    // Players[0]; any other player shows Player 2.
                    spriteBatch.DrawString(BennuGameObjects.Data.GameData.Fonts["Canaith"], ((player == Data.GameData.Players[0]) ? "Player 1" : "Player 2") + ", please select control keys. Press Esc to skip current key.", new Vector2(120, 30), new Color(255, 224, 208), 0f,
                                    Vector2.Zero, 1,
                                    SpriteEffects.None, 1.0f);                
                    
                    // Lists the slots already set plus the current one, 30 pixels apart. The
                    // current slot is red and gets an underscore cursor placed just after its
                    // label text.
                    for (int i = 0; i <= KeyIndex; i++)
                    {                        
                        spriteBatch.DrawString(Data.GameData.Fonts["Canaith"], keys[i].description + ": " + keys[i].key.ToString(), 
                                               new Vector2(220, 110 + i * 30), i == KeyIndex ? Color.Red : new Color(255, 224, 208), 0f, 
                                               Vector2.Zero, 1,
                                               SpriteEffects.None, 1.0f);

                        if(i == KeyIndex)
                            spriteBatch.DrawString(Data.GameData.Fonts["Canaith"], "_", 
                                                   new Vector2(221 + BennuGameObjects.Data.GameData.Fonts["Canaith"].MeasureString(keys[i].description + ": ").X,
                                                               115 + i * 30), Color.Red, 0f,
                                                   Vector2.Zero, 1,
                                                   SpriteEffects.None, 1.0f);
                    }
                }
            }
            else if (currentScreenLayer == ScreenLayer.Front)
            {
                // Both summary lines are placed relative to the selection body, minus the screen
                // offset, so they move with the slider.
                spriteBatch.DrawString(Data.GameData.Fonts["Canaith"], keysLeftRightDesc, 
                                (selectionBody.Position - new Vector2(333, 16) - sceneManager.ScreenOffset).ToIntVector(), 
                                new Color(62, 20, 0), 0f, Vector2.Zero, 0.8f,
                                SpriteEffects.None, 1.0f);

                spriteBatch.DrawString(Data.GameData.Fonts["Canaith"], keysChainRollDesc,
                                (selectionBody.Position - new Vector2(333, -6) - sceneManager.ScreenOffset).ToIntVector(), 
                                new Color(62, 20, 0), 0f, Vector2.Zero, .8f,
                                SpriteEffects.None, 1.0f);
            }            

            bgColor.A = (byte)alpha;
        }                
        
        public override SceneObject ContainsBody(Body body)
        {
            SceneObject owner;
            if ((owner = base.ContainsBody(body)) != null)
                return owner;

            return null;
        }

        public override void AddToScene()
        {
            base.AddToScene();

            // Each time the slider enters the scene, the overlay alpha restarts at 0.
            alpha = 0f;
        }

        #endregion        

        #region KeyboardSceneObject methods
        
        /// <summary>
        /// Returns true when the key is consumed by the cycle, and false when no cycle is active so
        /// the caller can handle it.
        /// </summary>
        public override bool KeyDown(Keys key)
        {
            // If currently setting a key, no need for the smart key logic, just set it.
            if (KeyIndex >= 0)
            {                
                // A forbidden key is swallowed: the slot is neither changed nor advanced.
                if (Array.IndexOf(forbiddenKeys, key) >= 0)
                    return true;

                MainMenuSceneManager mainMenu;
                // Escape leaves the current slot's key unchanged and just advances, so skipping
                // every slot saves the old bindings again.
                if (key != Keys.Escape)
                {
                    // A key already bound to another slot is rejected without advancing. Pressing
                    // the key the current slot already holds is allowed.
                    for (int i = 0; i < keys.Length; i++)
                        if (keys[i].key == key && i != KeyIndex)
                        {
                            // Simply reject.
                            return true;
                        }

                    keys[KeyIndex].key = key;                    
                }

                // Completing slot 3 writes all four keys to the player and ends the cycle. It then
                // moves hover to the object the clicked menu button reports for Up, re-enables the
                // mouse and refreshes the summary lines.
                if (KeyIndex == keys.Length - 1)
                {
                    // Save to current player
                    player.KeyboardData.LeftKey = keys[0].key;
                    player.KeyboardData.RightKey = keys[1].key;
                    player.KeyboardData.ChainKey = keys[2].key;
                    player.KeyboardData.RollKey = keys[3].key;

                    // Deactivate cycle mode
                    KeyIndex = -1;
                    mainMenu = (MainMenuSceneManager)sceneManager;
                    mainMenu.ChangeHoveredSceneObject(mainMenu.GetSceneObjectByID(mainMenu.ClickedButton.GetIdForDirection(Direction.Up)));
                    sceneManager.MouseDisabled = false;


                    // New keys update
                    UpdateKeysDescription();
                }
                else
                    KeyIndex++;

                return true;
            }
            
            return false;  
        }

        #endregion

        #region DirectionGuiSceneObject methods

        /// <summary>
        /// Navigation targets while no key is being set. During the cycle, and for Left at any
        /// time, it returns -1.
        /// </summary>
        public int GetIdForDirection(Direction direction)
        {
            if (KeyIndex < 0) // Not cycling
                switch (direction)
                {
                    case Direction.Up:
                        return 9;
                    case Direction.Down:
                        return 4;
                    case Direction.Right:
                        return 7;
                }

            return -1;
        }

        #endregion        

        #region DirectionGuiSceneObject methods

        /// <summary>
        /// Only id 6 resolves to this slider.
        /// </summary>
        public SceneObject GetIdOwner(int id)
        {            
            if (id == 6) return this;
            return null;
        }

        #endregion        
    }
}
