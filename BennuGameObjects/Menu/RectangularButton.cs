/*
 * Static menu button built from a texture under Content\Textures, with a physics body whose
 * collision filter lets it touch only Cat1 geometry. GetIdForDirection turns this button's id and
 * a direction into a numeric target, and GetIdOwner lets a button say whether it answers to such a
 * number, so together they move focus between buttons. For example, Right from "Restart" gives 1,
 * which only "Main Menu" claims. Draw adds a Selection marker below the button while it is
 * hovered.
 */
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BennuGameObjects.Data;
using BennuGameObjects.Menu.Options;
using BennuGameObjects.Scene;

namespace BennuGameObjects.Menu {
    public class RectangularButton : TexturedEditableSceneObject, DirectionGuiSceneObject {
        private Vector2 previousScreenOffset;
        private string id;

        #region Properties
        public string ID {
            get { return id; }
        }
        #endregion

        public RectangularButton(SceneManager newSceneManager, Vector2 newPosition,
                                 string textureName, string newID)
            : base(newSceneManager, "Content\\Textures\\" + textureName, ScreenLayer.Overlay) {

            FinalizeBody(newPosition);
            body.Geometries[0].CollisionCategories = CollisionCategories.Cat2;
            body.Geometries[0].CollidesWith = CollisionCategories.Cat1;

            // The position is given in screen space; adding the current screen offset places the
            // body in world space, and Draw subtracts the offset again.
            body.Position += sceneManager.ScreenOffset;
            id = newID;
            previousScreenOffset = sceneManager.ScreenOffset;
            type = Type.ButtonSceneObject;
        }

        /// <summary>
        /// The body is static, so the simulation does not move it, and one rectangle geometry
        /// matching the texture size gives the hit area that the constructor then filters.
        /// </summary>
        protected override Body CreateBody() {
            Body body = FarseerGames.FarseerPhysics.Dynamics.BodyFactory.Instance.CreateRectangleBody(
                Texture.Width, Texture.Height, 1);

            //Make the button static
            body.IsStatic = true;
            GeomFactory.Instance.CreateRectangleGeom(sceneManager.PhysicsSimulator, body, Texture.Width, Texture.Height);

            return body;
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime) {
            // Base drawing runs first; the hover marker is then centered Texture.Height / 2 + 8
            // below the body center, but only on the matching screen layer.
            base.Draw(spriteBatch, currentScreenLayer, gameTime); //Just in case
            if(screenLayer != currentScreenLayer)
                return;

            //Actually draw the scene object
            if (hovering) {
                spriteBatch.Draw(sceneManager.TextureCache["Selection"],
                    Globals.ToIntVector(body.Position - sceneManager.ScreenOffset) + new Vector2(0, Texture.Height / 2f + 8),
                    null, Color.White, 0f, new Vector2(sceneManager.TextureCache["Selection"].Width,
                    sceneManager.TextureCache["Selection"].Height) / 2, 1f, SpriteEffects.None, 0.0f);
            }
        }
        #region GUI Methods
        /// <summary>
        /// Returns -1 for no target; Up is not mapped, and Down returns 21 whatever the id is. Left
        /// from "Main Menu" gives 2 (Restart) while the level is paused and 3 otherwise.
        /// </summary>
        public int GetIdForDirection(Direction direction) {
            switch (direction) {
                case Direction.Right:
                    switch (id) {
                        case "Delete Player":
                        case "Cancel Player":
                            return 3;
                        case "Main Menu":
                            return 3;
                        case "Restart":
                            return 1;
                        case "Continue":
                            return 2;
                        case "Next Level":
                        case "Retry":
                            return 1;
                        default:
                            return -1;
                    }
                case Direction.Left:
                    switch (id) {
                        case "New Player":
                        case "Ok Player":
                            return 4;
                        case "Delete Player":
                        case "Cancel Player":
                            return 50;
                        case "Main Menu":
                            if(((BennuSceneManager)sceneManager).LevelState == LevelState.Paused)
                                return 2;
                            return 3;
                        case "Restart":
                            return 3;
                        case "Continue":
                        case "Next Level":
                        case "Retry":
                            return 1;
                        default:
                            return -1;
                    }
                case Direction.Down:
                    return 21;
            }

            return -1;
        }

        /// <summary>
        /// Inverse of GetIdForDirection for these buttons: 1 is Main Menu, 2 is Restart, 3 is New
        /// Player, Ok Player, Next Level, Retry or Continue, and 4 is Delete Player or Cancel
        /// Player. Other numbers, such as 21 or 50, are never claimed here and return null.
        /// </summary>
        public SceneObject GetIdOwner(int idToSearch) {
            switch (idToSearch) {
                case 1:
                    if (id == "Main Menu")
                        return this;
                    break;
                case 2:
                    if (id == "Restart")
                        return this;
                    break;
                case 3:
                    if (id == "New Player" || id == "Ok Player" || id == "Next Level" || id == "Retry" || id == "Continue")
                        return this;
                    break;
                case 4:
                    if (id == "Delete Player" || id == "Cancel Player")
                        return this;
                    break;
            }

            return null;
        }
        #endregion
    }
}
