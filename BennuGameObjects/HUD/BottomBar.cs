/*
 * Draws the HUD strip along the bottom of the screen and also serves as a static physics floor as
 * wide as the scene. The constructor works out two positions: a physics position in scene
 * coordinates and a draw position in screen coordinates. It then builds an Eclipse child and calls
 * FinalizeBody, which goes through CreateBody. Update and Draw pass each frame to the Eclipse
 * before handling the bar itself. Draw reads the first current player and that player's map
 * location from GameData to print the location, the level and the points.
 */
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using BennuGameObjects.Scene;
using BennuGameObjects.Data;
using ProjectGlobals;

namespace BennuGameObjects.HUD
{
    public class BottomBar : TexturedEditableSceneObject
    {
        /// <summary>
        /// Child object owned by this bar: it is created in the constructor, updated and drawn from
        /// here, and exposed read-only through Eclipse.
        /// </summary>
        Eclipse eclipse;
        Vector2 bottomBarPosition;
        Vector2 drawPosition;
        bool endIsNear;

        public Eclipse Eclipse
        {
            get { return eclipse; }
        }

        public BottomBar(SceneManager newSceneManager, int timeout)
            : base(newSceneManager, "Content\\Textures\\BottomBar", ScreenLayer.Top)
        {
            // Horizontally centred in the scene, with the texture's bottom edge on the scene's
            // bottom edge; e.g. scene height 800 and a 100-pixel texture give Y = 750.
            bottomBarPosition = new Vector2(sceneManager.PhysicsSimulator.SceneWidth / 2f,
                                            sceneManager.PhysicsSimulator.SceneHeight - (Texture.Height / 2f));
            // Uses the screen resolution rather than the scene size, so the bar is drawn at a
            // fixed screen spot while its body sits at the bottom of the scene.
            drawPosition = new Vector2(GlobalSettings.SCREEN_RESOLUTION_X / 2f,
                                       GlobalSettings.SCREEN_RESOLUTION_Y - (Texture.Height / 2f));
            // The eclipse starts at the same screen point as the bar, and the timeout is passed
            // straight through to it.
            eclipse = new Eclipse(sceneManager, new Vector2(GlobalSettings.SCREEN_RESOLUTION_X / 2f, GlobalSettings.SCREEN_RESOLUTION_Y - Texture.Height / 2f), timeout);
            eclipse.SortDepth = 1f;
            // The body is placed 6 units below the computed centre.
            FinalizeBody(bottomBarPosition + new Vector2(0f, 6f));
            endIsNear = false;
        }

        protected override Body CreateBody()
        {
            // Static rectangle as wide as the scene and 50 units tall, with a matching geometry
            // built on that body; restitution 0.8 makes objects bounce back with most of their
            // speed.
            body = BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator.SceneWidth, 50, .1f);
            body.IsStatic = true;
            Geom bottomBarGeom = GeomFactory.Instance.CreateRectangleGeom(body, sceneManager.PhysicsSimulator.SceneWidth, 50);
            bottomBarGeom.RestitutionCoefficient = 0.8f;

            return body;
        }

        public override void Update(GameTime gameTime)
        {
            // The eclipse is pinned back to the same screen point every frame, before its own
            // Update runs.
            eclipse.Position = new Vector2(GlobalSettings.SCREEN_RESOLUTION_X / 2f, GlobalSettings.SCREEN_RESOLUTION_Y - Texture.Height / 2f);
            eclipse.Update(gameTime);
            // Sets the flag once fewer than 55 seconds remain, e.g. Timeout 120 with 70 seconds
            // elapsed leaves 50; nothing here clears it again.
            if (((BennuSceneManager)sceneManager).Timeout - ((BennuSceneManager)sceneManager).GetSecondsElapsed(gameTime) < 55)
            {
                endIsNear = true;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // The eclipse receives every layer pass, while the bar's own texture and text are
            // drawn only on the bar's layer.
            eclipse.Draw(spriteBatch, currentScreenLayer, gameTime);
            if (currentScreenLayer == screenLayer)
            {
                spriteBatch.Draw(Texture, drawPosition.ToIntVector(), null, tintColor, body.Rotation, textureOrigin, body.Scale, SpriteEffects.None, 0.2f);

                MapLocation mapLocation;
                // Assumes at least one current player exists and that CurrentMapLocation is a
                // valid key of MapLocations.
                GamePlayer player = GameData.CurrentPlayers[0];
                mapLocation = GameData.MapLocations[player.CurrentMapLocation];

                spriteBatch.DrawString(GameData.Fonts["Canaith"], mapLocation.Name, (drawPosition - new Vector2(327f, 13f)).ToIntVector(), new Color(60,20,0), 0f, new Vector2(0f, 0f), 1f, SpriteEffects.None, 0.1f); 
                // CurrentLevel is zero-based, so level index 2 of 5 shows "Level: 3/5".
                spriteBatch.DrawString(GameData.Fonts["Canaith"], "Level: " + (player.CurrentLevel + 1) + "/" + mapLocation.LevelCount, (drawPosition - new Vector2(326f, -8f)).ToIntVector(), new Color(60, 20, 0), 0f, new Vector2(0f, 0f), 1f, SpriteEffects.None, 0.1f);
                
                // Points appear only while the level is neither lost nor won; the total adds the
                // running level points to the banked points, e.g. 1200 + 150 shows "Points: 1350".
                if (((BennuSceneManager)sceneManager).LevelState != LevelState.PlayerLost &&
                    ((BennuSceneManager)sceneManager).LevelState != LevelState.PlayerWon)
                {
                    long points;

                    if (((BennuSceneManager)sceneManager).LevelState == LevelState.PlayerWon)
                        points = player.Points;
                    else
                        points = player.Points + player.ScoreManager.CurrentLevelPoints;

                    spriteBatch.DrawString(GameData.Fonts["Canaith"], "Points: " + points, (drawPosition - new Vector2(216f, -8f)).ToIntVector(), new Color(60, 20, 0), 0f, new Vector2(0f, 0f), 1f, SpriteEffects.None, 0.1f);
                }
            }
        }

        /// <summary>
        /// Only the bar's own body is recognised as belonging to it.
        /// </summary>
        public override SceneObject ContainsBody(Body bodyToCheck)
        {
            if (body == bodyToCheck)
                return this;
            return null;
        }

        /// <summary>
        /// Leaves the XML node untouched and reports false.
        /// </summary>
        public override bool SetXMLNode(System.Xml.XmlDocument document, System.Xml.XmlNode xmlNode)
        {
            return false;
        }
    }
}
