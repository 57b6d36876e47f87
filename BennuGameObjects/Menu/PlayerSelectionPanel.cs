/*
 * Main-menu panel that lists saved players as selectable labels, with a pair of buttons below that
 * switches between New/Delete and Ok/Cancel. Click handlers and the keyboard-input callback only
 * set currentMode. Update then compares currentMode with previousMode and swaps which button pair
 * is in the scene on the next tick, while Draw picks the pair to draw straight from currentMode.
 * Changes to the player list go through GameData.Players and GameData.CurrentPlayers and are saved
 * to file, after which InitializePlayerLabels rebuilds every label. GetIdForDirection and
 * GetIdOwner map numeric ids to child objects for directional navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using BennuGameObjects.Data;

namespace BennuGameObjects.Menu
{
    public class PlayerSelectionPanel : SceneObject, DirectionGuiSceneObject
    {
        /// <summary>
        /// Layout offsets in pixels from the panel position: the first label is at (20,39) and each
        /// later label is 20 lower; the buttons sit at (40,290), and the second button of each pair
        /// is 92 further right.
        /// </summary>
        private const int PLAYER_DISPLAY_OFFSET_X = 20;
        private const int PLAYER_DISPLAY_OFFSET_Y = 39;
        private const int PLAYER_DISPLAY_INTERVAL_Y = 20;
        private const int BUTTON_DISPLAY_OFFSET_X = 40;
        private const int BUTTON_DISPLAY_OFFSET_Y = 290;

        private const int MAX_PLAYER_NAME_LENGTH = 10 ; 
        private const int MAX_PLAYERS = 10;

        /// <summary>
        /// Rebuilt from scratch by InitializePlayerLabels in the same order as GameData.Players, so
        /// index 0 is the label for Players[0].
        /// </summary>
        private List<PlayerSelectionLabel> playerLabels;
        public List<PlayerSelectionLabel> PlayerLabels
        {
            get { return playerLabels; }
        }

        /// <summary>
        /// New/Delete and Ok/Cancel share the same two positions; Update keeps only one pair in the
        /// scene at a time.
        /// </summary>
        private RectangularButton newButton;
        private RectangularButton deleteButton;
        private RectangularButton okButton;
        private RectangularButton cancelButton;

        private Texture2D texture;

        private Vector2 position;
        public override Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        private Color fontColor;

        /// <summary>
        /// Update puts New/Delete in the scene in Normal mode and Ok/Cancel in any other mode.
        /// </summary>
        public enum Mode { Normal, EnterNewPlayer, DeletePlayer }

        Mode currentMode;
        public Mode CurrentMode
        {
            get { return currentMode; }
            set { currentMode = value; }
        }

        /// <summary>
        /// The mode last applied to the buttons; Update compares it with currentMode to detect a
        /// change.
        /// </summary>
        Mode previousMode;

        public PlayerSelectionPanel(SceneManager newSceneManager, Vector2 newPosition)
            : base(newSceneManager)
        {
            texture = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\MainMenu\PlayerSelectionPanelBackground");

            newButton = new RectangularButton(sceneManager, newPosition + new Vector2(BUTTON_DISPLAY_OFFSET_X, BUTTON_DISPLAY_OFFSET_Y), @"MainMenu\NewButton", "New Player");
            newButton.OnMouseUp += new MouseEventHandler(OnNewButtonClick);

            deleteButton = new RectangularButton(sceneManager, newPosition + new Vector2(BUTTON_DISPLAY_OFFSET_X + 92, BUTTON_DISPLAY_OFFSET_Y), @"MainMenu\DeleteButton", "Delete Player");
            deleteButton.OnMouseUp += new MouseEventHandler(OnDeleteButtonClick);

            okButton = new RectangularButton(sceneManager, newPosition + new Vector2(BUTTON_DISPLAY_OFFSET_X, BUTTON_DISPLAY_OFFSET_Y), @"MainMenu\OkButton", "Ok Player");
            okButton.OnMouseUp += new MouseEventHandler(OnOkButtonClick);

            cancelButton = new RectangularButton(sceneManager, newPosition + new Vector2(BUTTON_DISPLAY_OFFSET_X + 92, BUTTON_DISPLAY_OFFSET_Y), @"MainMenu\CancelButton", "Cancel Player");
            cancelButton.OnMouseUp += new MouseEventHandler(OnCancelButtonClick);

            // Ok/Cancel start out of the scene; New/Delete are added by AddToScene, not by the
            // constructor.
            RemoveOkCancelButtons();

            // The buttons use newPosition directly, but InitializePlayerLabels reads the field, so
            // the field must be set before that call.
            position = newPosition;
            fontColor = new Color(93, 43, 0);

            InitializePlayerLabels();
            
            // Both modes start equal, so the first Update does not swap any buttons.
            previousMode = currentMode = Mode.Normal;
        }

        /// <summary>
        /// Callback for the keyboard-input dialog. A cancelled or blank entry returns to Normal
        /// with no change. Otherwise the name is trimmed and cut to 12 characters. A
        /// case-insensitive match selects the existing player instead of adding a duplicate. A new
        /// name creates a player that becomes the only current player and is saved to file.
        /// </summary>
        private void GetNewPlayerName(IAsyncResult result)
        {
            String gamerTag = Guide.EndShowKeyboardInput(result);
            // EndShowKeyboardInput gives null when the dialog is dismissed without input.
            if (gamerTag == null)
            {
                currentMode = Mode.Normal;
                return;
            }
            gamerTag = gamerTag.Trim();
            if (gamerTag.Length == 0)
            {
                currentMode = Mode.Normal;
                return;
            }
            // A 14-character entry keeps only its first 12 characters.
            if (gamerTag.Length > 12)
            {
                gamerTag = gamerTag.Substring(0, 12);
            }
            foreach (GamePlayer existingPlayer in GameData.Players)
            {
                // The comparison ignores case, so "bob" selects an existing "Bob".
                if (existingPlayer.Name.ToLower() == gamerTag.ToLower())
                {
                    // After a selection, CurrentPlayers holds exactly this one player.
                    GameData.CurrentPlayers.Clear();
                    GameData.CurrentPlayers.Add(existingPlayer);
                    InitializePlayerLabels();
                    currentMode = Mode.Normal;
                    return;
                }
            }
                // A new player gets the values passed here as given: the zeros and 1.0f values,
                // Left/Right/Enter/RightShift keys, gamepad one, keyboard control, empty
                // completed-level records, the default screen scale and Normal difficulty.
                GamePlayer gamePlayer = new GamePlayer(gamerTag, 0, 0, 0, 0, 0, 0, 1.0f, 1.0f,
                                                       new KeyboardData(Keys.Left, Keys.Right, Keys.Enter, Keys.RightShift),
                                                       new GamepadData(PlayerIndex.One),
                                                       GamePlayer.ControlDevice.Keyboard,
                                                       new SortedList<int, List<GamePlayerCompletedLevel>>(),
                                                       new Dictionary<string, SortedList<int, List<GamePlayerCompletedLevel>>>(),
                                                       ProjectGlobals.GlobalSettings.DEFAULT_SCREEN_SCALE,
                                                       Difficulty.Normal);
                GameData.Players.Add(gamePlayer);
                GameData.CurrentPlayers.Clear();
                GameData.CurrentPlayers.Add(gamePlayer);
                // The list is saved before the labels are rebuilt from it.
                GameData.SaveToFile();
                InitializePlayerLabels();
                currentMode = Mode.Normal;
        }

        private void OnNewButtonClick(SceneObject sceneObject, Vector2 mousePos)
        {
        }

        /// <summary>
        /// Entering DeletePlayer mode makes the next Update swap in Ok/Cancel, and hover moves to
        /// Cancel, which sits where Delete was.
        /// </summary>
        private void OnDeleteButtonClick(SceneObject sceneObject, Vector2 mousePos)
        {
            currentMode = Mode.DeletePlayer;
            ((MainMenuSceneManager)sceneManager).HoveredSceneObject = cancelButton;
            cancelButton.Hovering = true;
        }

        /// <summary>
        /// Ok confirms the deletion of the first current player.
        /// </summary>
        private void OnOkButtonClick(SceneObject sceneObject, Vector2 mousePos)
        {
            DeletePlayer();
        }

        /// <summary>
        /// Returns to Normal and moves hover back to Delete, which occupies Cancel's position.
        /// </summary>
        private void OnCancelButtonClick(SceneObject sceneObject, Vector2 mousePos)
        {
            currentMode = Mode.Normal;
            ((MainMenuSceneManager)sceneManager).HoveredSceneObject = deleteButton;
            deleteButton.Hovering = true;
        }

        /// <summary>
        /// Old labels are removed from the scene first, so labels from the previous list do not
        /// stay behind. One label is created per player, with id 21+i, and marked Selected if that
        /// player is in CurrentPlayers.
        /// </summary>
        private void InitializePlayerLabels()
        {
            if (playerLabels != null)
            {
                foreach (PlayerSelectionLabel playerLabel in playerLabels)
                {
                    playerLabel.RemoveFromScene();
                }
            }
            Vector2 positionPlayerLabel = position + new Vector2(PLAYER_DISPLAY_OFFSET_X, PLAYER_DISPLAY_OFFSET_Y);
            playerLabels = new List<PlayerSelectionLabel>();
            for (int i = 0; i < GameData.Players.Count; i++)
            {
                GamePlayer gamePlayer = GameData.Players[i];
                // For example, the third player (i=2) is placed at position+(20,79) and gets id
                // 23.
                PlayerSelectionLabel playerLabel = new PlayerSelectionLabel(sceneManager, this, GameData.Players[i], positionPlayerLabel + new Vector2(0, i * PLAYER_DISPLAY_INTERVAL_Y), 21 + i);
                playerLabel.OnMouseUp += new MouseEventHandler(OnPlayerLabelClick);
                if (GameData.CurrentPlayers.Contains(gamePlayer))
                {
                    playerLabel.Selected = true;
                }
                playerLabels.Add(playerLabel);
            }
        }

        /// <summary>
        /// Marks only the clicked label as Selected and clears every other label; it does not
        /// change GameData.CurrentPlayers. It also sets the mode to Normal, which abandons a
        /// pending delete confirmation.
        /// </summary>
        private void OnPlayerLabelClick(SceneObject sceneObject, Vector2 mousePos)
        {
            PlayerSelectionLabel playerSelectionLabel = (PlayerSelectionLabel)sceneObject;
            foreach (PlayerSelectionLabel playerLabel in playerLabels)
            {
                if (playerLabel == playerSelectionLabel)
                {
                    currentMode = Mode.Normal;
                    playerLabel.Selected = true;
                }
                else if (playerLabel.Selected)
                {
                    playerLabel.Selected = false;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Background is drawn at depth 0.9 and shifted by the scene's screen offset.
            spriteBatch.Draw(texture, position - sceneManager.ScreenOffset, null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.9f);
            foreach (PlayerSelectionLabel playerLabel in playerLabels)
            {
                playerLabel.Draw(spriteBatch, currentScreenLayer, gameTime);
            }

            // EnterNewPlayer also draws the New/Delete pair; only DeletePlayer draws Ok/Cancel.
            if (currentMode == Mode.Normal || currentMode == Mode.EnterNewPlayer)
            {
                newButton.Draw(spriteBatch, currentScreenLayer, gameTime);
                deleteButton.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
            else
            {
                okButton.Draw(spriteBatch, currentScreenLayer, gameTime);
                cancelButton.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
        }

        /// <summary>
        /// Hit test that checks labels first and then the four buttons in fixed order. For a label
        /// it returns the label itself, not the object that the label's ContainsBody found.
        /// </summary>
        public override SceneObject ContainsBody(Body bodyToCheck)
        {
            foreach (PlayerSelectionLabel playerLabel in playerLabels)
            {
                SceneObject containingBody = playerLabel.ContainsBody(bodyToCheck);
                if (containingBody != null)
                {
                    return playerLabel;
                }
            }
            if (newButton.ContainsBody(bodyToCheck) != null)
                return newButton;
            if (deleteButton.ContainsBody(bodyToCheck) != null)
                return deleteButton;
            if (okButton.ContainsBody(bodyToCheck) != null)
                return okButton;
            if (cancelButton.ContainsBody(bodyToCheck) != null)
                return cancelButton;
            return null;
        }

        private void AddNewDeleteButtons()
        {
            newButton.AddToScene();
            deleteButton.AddToScene();
        }

        private void RemoveNewDeleteButtons()
        {
            newButton.RemoveFromScene();
            deleteButton.RemoveFromScene();
        }

        private void AddOkCancelButtons()
        {
            okButton.AddToScene();
            cancelButton.AddToScene();
        }

        private void RemoveOkCancelButtons()
        {
            okButton.RemoveFromScene();
            cancelButton.RemoveFromScene();
        }

        /// <summary>
        /// Each Show method adds one pair and removes the other, so the two pairs swap places in
        /// the scene.
        /// </summary>
        private void ShowNewDeleteButtons()
        {
            AddNewDeleteButtons();
            RemoveOkCancelButtons();
        }

        private void ShowOkCancelButtons()
        {
            AddOkCancelButtons();
            RemoveNewDeleteButtons();
        }

        /// <summary>
        /// Resets to Normal, rebuilds labels from the current GameData, then shows New/Delete.
        /// </summary>
        public void AddToScene()
        {
            currentMode = Mode.Normal;
            InitializePlayerLabels();
            RemoveOkCancelButtons();
            AddNewDeleteButtons();
        }

        /// <summary>
        /// Removes the labels and the button pair that currentMode says is present.
        /// </summary>
        public void RemoveFromScene()
        {
            foreach (PlayerSelectionLabel playerLabel in playerLabels)
            {
                playerLabel.RemoveFromScene();
            }
            if (currentMode == Mode.Normal)
            {
                RemoveNewDeleteButtons();
            }
            else
            {
                RemoveOkCancelButtons();
            }
        }

        /// <summary>
        /// Deletes the first current player unless it is Players[0], then saves and falls back to
        /// Players[0] as the only current player. Mode returns to Normal either way, so confirming
        /// on the default player just leaves confirmation. CurrentPlayers must hold at least one
        /// player.
        /// </summary>
        private void DeletePlayer()
        {
            GamePlayer gamePlayer = GameData.CurrentPlayers[0];
            
            //Prevent from deleting default player
            if (gamePlayer != GameData.Players[0])
            {
                GameData.Players.Remove(gamePlayer);
                GameData.SaveToFile();
                GameData.CurrentPlayers.Clear();
                GameData.CurrentPlayers.Add(GameData.Players[0]);
                InitializePlayerLabels();
            }
                currentMode = Mode.Normal;
        }

        /// <summary>
        /// Applies each mode change to the scene exactly once; because handlers only set
        /// currentMode, the swap takes effect on the next tick.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (currentMode != previousMode)
            {
                if (currentMode == Mode.Normal)
                {
                    ShowNewDeleteButtons();
                }
                else
                {
                    ShowOkCancelButtons();
                }
                previousMode = currentMode;
            }
        }

        /// <summary>
        /// Entry ids for directional navigation: Up gives 1, Down gives 50, and any other direction
        /// gives -1.
        /// </summary>
        public int GetIdForDirection(FarseerXNAGame.Scene.Direction direction)
        {
            switch (direction)
            {
                case FarseerXNAGame.Scene.Direction.Up:
                    return 1;
                case FarseerXNAGame.Scene.Direction.Down:
                    return 50;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Ids 3 and 4 resolve to whichever button fills that slot in the current mode, and 2
        /// resolves to the first label. Any other id is looked up in each label's GetIdOwner in
        /// list order; the result is null if none matches.
        /// </summary>
        public SceneObject GetIdOwner(int id)
        {
            switch (id)
            {
                case 2:
                    return playerLabels[0];
                case 3: 
                    if (currentMode == Mode.Normal) return newButton;
                    else return okButton;
                case 4:
                    if (currentMode == Mode.Normal) return deleteButton;
                    else return cancelButton;
                default:
                    SceneObject sceneObject;
                    foreach (PlayerSelectionLabel button in playerLabels)
                    {
                        if ((sceneObject = button.GetIdOwner(id)) != null) return sceneObject;
                    }
                    return null;
            }
        }
    }
}
