/*
 * Shows one selectable player name in the main menu's player selection panel and records the
 * choice in the shared GameData.CurrentPlayers list. Setting Selected to true puts this label's
 * player into that list. In single-player mode it replaces the list outright; otherwise the list
 * keeps at most two entries. The label sits under a static physics body centred on it, draws its
 * background only while selected and a pointer while hovered, and reports neighbour ids through
 * GetIdForDirection so directional input can move between labels and nearby menu buttons.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.Data;
using FarseerGames.FarseerXNAGame;
using FarseerXNAGame.Scene;



namespace BennuGameObjects.Menu
{
    public class PlayerSelectionLabel : TexturedEditableSceneObject, DirectionGuiSceneObject
    {
        private PlayerSelectionPanel playerSelectionPanel;
        
        private Color fontColor;
        private GamePlayer player;
        private Vector2 position;

        /// <summary>
        /// Where the hover pointer is drawn relative to the label's top-left corner: 16 pixels past
        /// the right edge and half the texture height up, so a 100x40 texture gives (116, -20).
        /// </summary>
        private Vector2 selectionTextureOffset;

        /// <summary>
        /// Matched in GetIdOwner; GetIdForDirection assumes the neighbouring labels in the panel
        /// use id - 1 and id + 1.
        /// </summary>
        private int id;

        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set
            {
                // Setting false only clears the flag; the player stays in CurrentPlayers.
                selected = value;

                if (selected)
                {
                    if (GameData.GameplayMode == GameplayMode.SinglePlayer)
                    {
                        // Single player takes the pad index from the current first player, so the
                        // list must already hold one entry, then makes this label's player the
                        // only one.
                        player.GamepadData.PlayerIndex = GameData.CurrentPlayers[0].GamepadData.PlayerIndex;
                        GameData.CurrentPlayers.Clear();
                        GameData.CurrentPlayers.Add(player);
                    }
                    else
                    {
                        // In other modes, re-selecting a listed player changes nothing, and a
                        // third choice drops the oldest entry, so [A, B] plus C becomes [B, C].
                        if (GameData.CurrentPlayers.Contains(player))
                            return;

                        if (GameData.CurrentPlayers.Count == 2)
                            GameData.CurrentPlayers.RemoveAt(0);

                        GameData.CurrentPlayers.Add(player);
                    }
                }
            }
        }

        public PlayerSelectionLabel(SceneManager newSceneManager, PlayerSelectionPanel newPlayerSelectionPanel, GamePlayer newPlayer, Vector2 newPosition, int newId)
            : base(newSceneManager, "Content\\Textures\\MainMenu\\PlayerSelectionLabelBackground", ScreenLayer.Overlay)
        {
            playerSelectionPanel = newPlayerSelectionPanel;
            player = newPlayer;
            position = newPosition;
            id = newId;

            fontColor = new Color(93, 43, 0);
            selected = false;

            selectionTextureOffset = new Vector2(Texture.Width + 16, -Texture.Height / 2f);
            // The body is centred on the label, while position stays the top-left corner used when
            // drawing.
            FinalizeBody(newPosition + new Vector2(Texture.Width / 2f, Texture.Height / 2f));
        }

        #region Physics create body

        protected override FarseerGames.FarseerPhysics.Dynamics.Body CreateBody()
        {
            FarseerGames.FarseerPhysics.Dynamics.Body body = FarseerGames.FarseerPhysics.Dynamics.BodyFactory.Instance.CreateRectangleBody(Texture.Width, Texture.Height, 1.0f);
            // Static, so the physics step leaves the label in place; the geometry matches the
            // texture bounds.
            body.IsStatic = true;

            FarseerGames.FarseerPhysics.Collisions.GeomFactory.Instance.CreateRectangleGeom(
                body,
                Texture.Width,
                Texture.Height);

            return body;
        }

        #endregion

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // The background texture is drawn only for the selected label, while the name is drawn
            // every frame.
            if (selected)
                spriteBatch.Draw(Texture, (position - sceneManager.ScreenOffset).ToIntVector(), Color.White);

            spriteBatch.DrawString(GameData.Fonts["Canaith"], player.Name, (position + new Vector2(3, -2) - sceneManager.ScreenOffset).ToIntVector(), fontColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);

            // The pointer is rotated by -PiOver2 around its bottom-right corner, so its final
            // place depends on that origin as well as on selectionTextureOffset.
            if (hovering)
                spriteBatch.Draw(sceneManager.TextureCache["Selection"],
                    (position + selectionTextureOffset - sceneManager.ScreenOffset).ToIntVector(), null, Color.White, -MathHelper.PiOver2,
                    new Vector2(sceneManager.TextureCache["Selection"].Width, sceneManager.TextureCache["Selection"].Height),
                    1f, SpriteEffects.None, 0f);
        }

        //Begin implementation of DirectionGuiSceneObject
        public int GetIdForDirection(Direction direction)
        {
            // Up always leads to the start button. Left and Right step to the adjacent label by
            // list position and fall through to the back button at the first label or the
            // change-controls button at the last. With three labels, Right from the middle one
            // returns id + 1 and Right from the last returns the change-controls id. Any other
            // direction returns -1.
            switch (direction)
            {
                case Direction.Up:
                    return (int)MainMenuSelectables.StartGameButton;
                case Direction.Left:
                    if (playerSelectionPanel.PlayerLabels.IndexOf(this) > 0)
                        return id - 1;
                    else
                        return (int)MainMenuSelectables.BackButton;
                case Direction.Right:
                    if (playerSelectionPanel.PlayerLabels.IndexOf(this) < (playerSelectionPanel.PlayerLabels.Count - 1))
                        return id + 1;
                    else
                        return (int)MainMenuSelectables.ChangeControlsButton;
                default:
                    return -1;
            }
        }

        public SceneObject GetIdOwner(int idToSearch)
        {
            // Only this label answers to its own id; any other id gives null.
            if (idToSearch == id)
                return this;
            else return null;
        }
    }
}
