/*
 * Places one location marker on the main menu map. It draws a point texture, the location's name
 * with a shadow, and a row of level buttons that are built on demand. The constructor stores the
 * map, the location data and the absolute position, which is the map position plus the location
 * offset. It also creates a static rectangle body, and AddToScene places that body.
 * InitializeLevels must run before Draw, ChangeFadeState, GetLevelIdToJumpTo,
 * CheckForLevelSelected, ContainsBody or GetIdOwner, because each of these walks levelObjects
 * without a null check. Completion state comes from the first current player's completed levels,
 * keyed by this marker's index in the map's location list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame;

namespace BennuGameObjects.Menu
{
    /// <summary>
    /// Acts both as a textured scene object and as a direction-aware GUI object, but it hands
    /// directional lookups to its level buttons.
    /// </summary>
    public class MapLocationSceneObject : TexturedEditableSceneObject, FarseerXNAGame.Scene.DirectionGuiSceneObject
    {
        #region Members

        /// <summary>
        /// The owning map; its LocationObjects list gives this marker its location index.
        /// </summary>
        private MapSceneObject mapSceneObject;
        private Data.MapLocation mapLocation;

        /// <summary>
        /// Null until InitializeLevels runs, and set back to null by RemoveLevels.
        /// </summary>
        List<MapLocationLevelSceneObject> levelObjects;
        /// <summary>
        /// Position in map space; Draw subtracts the scene manager's ScreenOffset only when
        /// drawing.
        /// </summary>
        Vector2 absPos;
        /// <summary>
        /// Anchor for the level button row, computed in InitializeLevels.
        /// </summary>
        Vector2 absLevelSelPos;

        #endregion
        #region Properties

        public MapSceneObject MapSceneObject
        {
            get
            {
                return mapSceneObject;
            }
        }
        public Data.MapLocation MapLocation
        {
            get
            {
                return mapLocation;
            }
        }
        public List<MapLocationLevelSceneObject> LevelObjects
        {
            get
            {
                return levelObjects;
            }
        }
        public Vector2 AbsLevelSelPos
        {
            get
            {
                return absLevelSelPos;
            }
        }

        #endregion
        #region Constructors

        public MapLocationSceneObject(SceneManager newSceneManager, MapSceneObject newMapSceneObject, Data.MapLocation newMapLocation, Vector2 newMapPosition)
            : base(newSceneManager, "Content\\Textures\\MainMenu\\MapPoint", ScreenLayer.Top)
        {
            this.mapSceneObject = newMapSceneObject;
            this.mapLocation = newMapLocation;
            // Draw reassigns tintColor from FontColor on every frame, so this only covers drawing
            // before the first Draw.
            this.tintColor = mapLocation.FontColor;

            // For example, a map at (100, 50) and a location offset of (30, 20) give absPos (130,
            // 70).
            this.absPos = newMapPosition + mapLocation.Position;

            Rectangle selRectangle = mapLocation.SelectionRectangle;
            // Calls the overridden CreateBody, which already needs mapLocation, so the field must
            // be set before this line.
            this.body = CreateBody();
        }

        #endregion
        #region Methods

        protected override Body CreateBody()
        {
            Body newBody;
            Rectangle selRectangle = mapLocation.SelectionRectangle;
            // The body is 50 units larger than the selection rectangle in each dimension, so a
            // 100x40 rectangle gives a 150x90 body.
            newBody = BodyFactory.Instance.CreateRectangleBody(selRectangle.Width + 50, selRectangle.Height + 50, 1);
            newBody.IsStatic = true;
            FarseerGames.FarseerPhysics.Collisions.Geom newGeom = FarseerGames.FarseerPhysics.Collisions.GeomFactory.Instance.CreateRectangleGeom(newBody, selRectangle.Width + 50, selRectangle.Height + 50);
            // With collision disabled, the geometry takes part in no collision response, so the
            // static marker never pushes other bodies.
            newGeom.CollisionEnabled = false;

            return newBody;
        }

        protected override void PreloadTextures(Dictionary<string, Texture2D> textureCache)
        {
            base.PreloadTextures(textureCache);

            // Each frame texture is loaded only when its key is missing, so several markers can
            // share one cache without reloading.
            if (!textureCache.ContainsKey("LevelFrameStart"))
                textureCache["LevelFrameStart"] = Globals.ContentManager.Load<Texture2D>("Content\\\\Textures\\MainMenu\\\\LevelSelection\\\\LevelFrameStart");
            if (!textureCache.ContainsKey("LevelFrameBottom"))
                textureCache["LevelFrameBottom"] = Globals.ContentManager.Load<Texture2D>("Content\\\\Textures\\MainMenu\\\\LevelSelection\\\\LevelFrameBottom");
            if (!textureCache.ContainsKey("LevelFrameTop"))
                textureCache["LevelFrameTop"] = Globals.ContentManager.Load<Texture2D>("Content\\\\Textures\\MainMenu\\\\LevelSelection\\\\LevelFrameTop");
            if (!textureCache.ContainsKey("LevelFrameEndTop"))
                textureCache["LevelFrameEndTop"] = Globals.ContentManager.Load<Texture2D>("Content\\\\Textures\\MainMenu\\\\LevelSelection\\\\LevelFrameEndTop");
            if (!textureCache.ContainsKey("LevelFrameEndBottom"))
                textureCache["LevelFrameEndBottom"] = Globals.ContentManager.Load<Texture2D>("Content\\\\Textures\\MainMenu\\\\LevelSelection\\\\LevelFrameEndBottom");

            // Only the "Level1" key is checked, so Level1 through Level12 are always loaded
            // together as one group.
            if (!textureCache.ContainsKey("Level1"))
                for (int i = 1; i <= 12; i++)
                    textureCache["Level" + i] = Globals.ContentManager.Load<Texture2D>("Content\\\\Textures\\MainMenu\\\\LevelSelection\\\\Level" + i);
        }
        public override void AddToScene()
        {
            base.AddToScene();
            Rectangle selectionRectangle = mapLocation.SelectionRectangle;
            // For a selection rectangle 100 wide, the body sits at absPos + (25, -25).
            body.Position = absPos + new Vector2(selectionRectangle.Width / 2f - 25, -25);
        }
        /// <summary>
        /// Removes every level button from the scene and clears the list, so a second call does
        /// nothing.
        /// </summary>
        private void RemoveLevels()
        {
            if (levelObjects != null)
            {
                foreach (MapLocationLevelSceneObject levelSceneObject in levelObjects)
                    levelSceneObject.RemoveFromScene();
                levelObjects = null;
            }
        }
        public void InitializeLevels(MouseEventHandler mouseEventHandler)
        {
            // Rebuilding drops the buttons from any earlier call first, so they are not left in
            // the scene twice.
            RemoveLevels();

            absLevelSelPos = absPos + mapLocation.NamePosition;
            // For a location with more than six levels, e.g. eight, the row starts 100 units
            // further left and 5 units higher.
            if (mapLocation.LevelCount > 6)
                absLevelSelPos -= new Vector2(100, 5);

            levelObjects = new List<MapLocationLevelSceneObject>();

            // This is -1 if this marker is not in the map's list.
            int locationId = mapSceneObject.LocationObjects.IndexOf(this);
            bool levelCompleted;
            SortedList<int, List<Data.GamePlayerCompletedLevel>> completedLevels;

            for (int i = 0; i < mapLocation.LevelCount; i++)
            {
                levelCompleted = false;
                completedLevels = Data.GameData.CurrentPlayers[0].CompletedLevels;
                if (completedLevels.ContainsKey(locationId))
                {
                    for (int j = 0; j < completedLevels[locationId].Count; j++)
                    {
                        // Stored level numbers are compared to the zero-based loop index i.
                        if (completedLevels[locationId][j].Level == i)
                        {
                            levelCompleted = true;
                            break;
                        }
                    }
                }

                // Each location gets a block of 12 ids starting at 51. For example, location 2,
                // level 3 gives 51 + 24 + 3 = 78.
                MapLocationLevelSceneObject mapLocationLevelSceneObject = new MapLocationLevelSceneObject(
                    sceneManager, this, 51 + locationId * 12 + i, i, levelCompleted);
                // The handler is optional; without it the buttons are created with no mouse-up
                // subscriber.
                if (mouseEventHandler != null)
                    mapLocationLevelSceneObject.OnMouseUp += mouseEventHandler;
                mapLocationLevelSceneObject.AddToScene();
                levelObjects.Add(mapLocationLevelSceneObject);
            }
        }
        public override void RemoveFromScene()
        {
            base.RemoveFromScene();
            // Level buttons are removed after the marker, because they were added to the scene
            // separately.
            RemoveLevels();
        }

        public void ChangeFadeState(MapLocationLevelSceneObject.FadingState newFadingState)
        {
            // Needs InitializeLevels first; it sets the same fade state on every button.
            for (int i = 0; i < levelObjects.Count; i++)
                levelObjects[i].CurrentFadingState = newFadingState;
        }
        /// <summary>
        /// Returns the id of the first uncompleted level. For example, with levels 0 and 1 done, it
        /// returns level 2's id. When all are done it falls back to the first level, so at least
        /// one level is required.
        /// </summary>
        public int GetLevelIdToJumpTo()
        {
            for (int i = 0; i < levelObjects.Count; i++)
                if (!levelObjects[i].IsCompleted)
                    return levelObjects[i].Id;
            return levelObjects[0].Id;
        }

        /// <summary>
        /// Draws the Level.
        /// </summary>
        /// <param name="spriteBatch">The SpriteBatch to draw the Level on.</param>
        /// <param name="currentScreenLayer">Current ScreenLayer.</param>
        /// <param name="gameTime">Snapshot of the current game time state</param>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            //The All inclusive sprite draw function method
            spriteBatch.Draw(Texture, Globals.ToIntVector(absPos - sceneManager.ScreenOffset), null, tintColor,
                0, Vector2.Zero, 1, SpriteEffects.None, 1);

            // Draw the level name (with shadow)
            tintColor = mapLocation.FontColor;
            float fontScale;
            // When the first button's alpha is 0, the name is drawn at 0.24 in the plain font
            // colour. Otherwise it is drawn at 0.25 and brightened.
            if (levelObjects[0].TintColor.A == 0)
                fontScale = .24f;
            else
            {
                // Each channel gains 20 and is capped at 255, so R = 240 becomes 255 instead of
                // wrapping around.
                tintColor.R = (byte)MathHelper.Min(255, tintColor.R + 20);
                tintColor.G = (byte)MathHelper.Min(255, tintColor.G + 20);
                tintColor.B = (byte)MathHelper.Min(255, tintColor.B + 20);
                fontScale = .25f;
            }

            // The shadow position is the name position scaled by 0.996, so it shifts toward the
            // screen origin; (500, 300) becomes (498, 298.8). It uses dark grey at alpha 170.
            spriteBatch.DrawString(Data.GameData.Fonts["CanaithBig"], mapLocation.Name,
                Globals.ToIntVector(absPos + mapLocation.NamePosition - sceneManager.ScreenOffset) * 0.996f,
                new Color((byte)30, (byte)30, (byte)30, (byte)170),
                0, Vector2.Zero, fontScale, SpriteEffects.None, 0.5f);

            // The main text is drawn at the unscaled position with the chosen colour and a fixed
            // alpha of 192.
            spriteBatch.DrawString(Data.GameData.Fonts["CanaithBig"], mapLocation.Name,
                Globals.ToIntVector(absPos + mapLocation.NamePosition - sceneManager.ScreenOffset),
                new Color(tintColor.R, tintColor.G, tintColor.B, (byte)192),
                0, Vector2.Zero, fontScale, SpriteEffects.None, 0.5f);

            // Draw levels
            foreach (MapLocationLevelSceneObject mapLocationLevelSceneObject in levelObjects)
                mapLocationLevelSceneObject.Draw(spriteBatch, currentScreenLayer, gameTime);
        }


        /// <summary>
        /// Fades all buttons out unless the pointer is over at least one of them.
        /// </summary>
        public void CheckForLevelSelected()
        {
            foreach (MapLocationLevelSceneObject mapLocationLevelSceneObject in levelObjects)
                if (mapLocationLevelSceneObject.Hovering)
                    return;
            ChangeFadeState(MapLocationLevelSceneObject.FadingState.FadingOut);
        }

        #endregion
        #region Interfaces

        /// <summary>
        /// Level bodies are checked before the marker's own body, and the matching button is
        /// returned rather than its own result.
        /// </summary>
        public override SceneObject ContainsBody(Body bodyToCheck)
        {
            foreach (MapLocationLevelSceneObject mapLocationLevelSceneObject in levelObjects)
                if (mapLocationLevelSceneObject.ContainsBody(bodyToCheck) != null)
                    return mapLocationLevelSceneObject;
            return (bodyToCheck == body ? this : null);
        }
        public int GetIdForDirection(FarseerXNAGame.Scene.Direction direction)
        {
            // Always -1, so no directional move starts from this marker.
            return -1;
        }

        /// <summary>
        /// Clears Hovering on every button even after a match, keeps the first non-null owner, and
        /// returns null if none matches.
        /// </summary>
        public SceneObject GetIdOwner(int idToSearch)
        {
            SceneObject obj = null;
            foreach (MapLocationLevelSceneObject levelObject in levelObjects)
            {
                levelObject.Hovering = false;
                if (obj == null)
                    obj = levelObject.GetIdOwner(idToSearch);
            }
            return obj;
        }

        #endregion
        #region Enums

        #endregion
    }
}
