/*
 * Shows the world map as a set of location objects that fade in one after another and pass mouse
 * and selection events to a handler. The constructor builds one MapLocationSceneObject per entry
 * of GameData.MapLocations, but nothing appears until Reset is called. Reset reads the first
 * current player, adds the locations up to that player's highest playable world to the scene at
 * zero alpha, and restarts the fade. Update then raises each location's alpha in turn, and Draw,
 * ContainsBody and GetIdOwner work only on the locations added by the last Reset.
 * OnMapLocationClick must be assigned before Reset, because the mouse handlers are attached only
 * if it is set at that moment.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame.Scene;

using ProjectGlobals;

using BennuGameObjects.Data;
using BennuGameObjects.Scene;

namespace BennuGameObjects.Menu
{
    public class MapSceneObject:SceneObject, FarseerXNAGame.Scene.DirectionGuiSceneObject
    {
        /// <summary>
        /// Milliseconds each location takes to go from transparent to opaque before the next one
        /// starts.
        /// </summary>
        private const float FADE_IN_TIME = 350;

        /// <summary>
        /// Attached to each shown location's OnMouseUp and passed to its levels when
        /// InitializeMapLocations runs, so assigning it later does not reach locations already
        /// shown.
        /// </summary>
        public MouseEventHandler OnMapLocationClick;

        /// <summary>
        /// Built once in the constructor, one per map location in GameData order; stays null when
        /// GameData.MapLocations is null.
        /// </summary>
        private MapLocationSceneObject[] allLocationSceneObjects;
        /// <summary>
        /// The leading part of allLocationSceneObjects that is currently in the scene, indexes 0
        /// through highestPlayableWorld; null until Reset and again after RemoveFromScene.
        /// </summary>
        private List<MapLocationSceneObject> playerlocationObjects;
        /// <summary>
        /// Index of the location currently fading in, or -1 when no fade is running.
        /// </summary>
        private int fadingLocationObjectIndex;

        private GamePlayer currentPlayer;
        private int highestPlayableWorld;

        private TimeSpan timeElapsed;

        private Vector2 position;

        public override Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public List<MapLocationSceneObject> LocationObjects
        {
            get
            {
                return playerlocationObjects;
            }
        }

        public MapSceneObject(SceneManager newSceneManager, Vector2 newPosition)
            : base(newSceneManager)
        {
            position = newPosition;

            // Without a player, highestPlayableWorld stays 0.
            if (GameData.CurrentPlayers != null && GameData.CurrentPlayers.Count > 0)
            {
                currentPlayer = GameData.CurrentPlayers[0];
                highestPlayableWorld = currentPlayer.GetHighestPlayableWorld(false);
            }
            else
            {
                currentPlayer = null;
                highestPlayableWorld = 0;
            }

            if (GameData.MapLocations != null)
            {
                allLocationSceneObjects = new MapLocationSceneObject[GameData.MapLocations.Count];
                for (int i = 0; i < allLocationSceneObjects.Length; i++)
                {
                    allLocationSceneObjects[i] = new MapLocationSceneObject(sceneManager, this, GameData.MapLocations[i], position);
                }
            }

            timeElapsed = TimeSpan.Zero;
            // -1 keeps Update idle until Reset starts the fade at index 0.
            fadingLocationObjectIndex = -1;
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Locations draw only on the front layer, and only after Reset has filled the list.
            if (playerlocationObjects != null && currentScreenLayer == ScreenLayer.Front)
            {
                foreach (MapLocationSceneObject e in playerlocationObjects)
                {
                    e.Draw(spriteBatch, currentScreenLayer, gameTime);
                }
            }
        }

        /// <summary>
        /// Asks each shown location in list order and returns the first non-null answer.
        /// </summary>
        public override SceneObject ContainsBody(Body bodyToCheck)
        {
            if (playerlocationObjects == null)
            {
                return null;
            }
            SceneObject possibleBody;
            foreach (MapLocationSceneObject e in playerlocationObjects)
            {
                possibleBody = e.ContainsBody(bodyToCheck);
                if (possibleBody != null)
                {
                    return possibleBody;
                }
            }

            return null;
        }

        private void RemoveLocationObjects()
        {
            if (playerlocationObjects != null)
            {
                foreach (MapLocationSceneObject e in playerlocationObjects)
                {
                    // Detaches the same three handlers that InitializeMapLocations attached;
                    // removing a handler that was never attached has no effect, so this also works
                    // when OnMapLocationClick was null.
                    e.OnMouseUp -= OnMapLocationClick;
                    e.OnMouseOver -= OnMapLocationMouseOver;
                    e.OnMouseOut -= OnMapLocationMouseOut;
                    e.RemoveFromScene();
                }
                playerlocationObjects = null;
            }
        }

        public void RemoveFromScene()
        {
            RemoveLocationObjects();
        }

        private void InitializeMapLocations()
        {
            // Clears any previous set first, so repeated Reset calls do not add a location to the
            // scene twice or subscribe its handlers twice.
            RemoveLocationObjects();

            playerlocationObjects = new List<MapLocationSceneObject>();

            MapLocationSceneObject newObject;
            // The bound is inclusive: a highest playable world of 2 shows locations 0, 1 and 2, so
            // highestPlayableWorld must be below allLocationSceneObjects.Length.
            for (int i = 0; i <= highestPlayableWorld; i++)
            {
                newObject = allLocationSceneObjects[i];

                if (OnMapLocationClick != null)
                {
                    newObject.OnMouseUp += OnMapLocationClick;
                    newObject.OnMouseOver += OnMapLocationMouseOver;
                    newObject.OnMouseOut += OnMapLocationMouseOut;
                }

                // Alpha starts at 0 so the location stays invisible until Update fades it in; the
                // RGB channels are kept.
                newObject.TintColor = new Color(newObject.TintColor.R, newObject.TintColor.G,
                    newObject.TintColor.B, (byte)0);
                newObject.AddToScene();
                playerlocationObjects.Add(newObject);

                // Levels receive the click handler as well, even when it is null.
                newObject.InitializeLevels(OnMapLocationClick);
            }
        }

        /// <summary>
        /// Hovering a location fades in its levels and highlights its first level, which must
        /// exist.
        /// </summary>
        private void OnMapLocationMouseOver(SceneObject sceneObject, Vector2 mousePos)
        {
            MapLocationSceneObject thisObject = (MapLocationSceneObject)sceneObject;
            thisObject.ChangeFadeState(MapLocationLevelSceneObject.FadingState.FadingIn);
            thisObject.LevelObjects[0].Hovering = true;
        }

        private void OnMapLocationMouseOut(SceneObject sceneObject, Vector2 mousePos)
        {
            MapLocationSceneObject thisObject = (MapLocationSceneObject)sceneObject;
            thisObject.ChangeFadeState(MapLocationLevelSceneObject.FadingState.FadingOut);
            thisObject.LevelObjects[0].Hovering = false;
        }

        /// <summary>
        /// Unlike the constructor, this expects GameData.CurrentPlayers to hold at least one
        /// player; an index of 0 begins the fade with the first location.
        /// </summary>
        public void Reset()
        {
            currentPlayer = GameData.CurrentPlayers[0];
            highestPlayableWorld = currentPlayer.GetHighestPlayableWorld(false);
            fadingLocationObjectIndex = 0;
            timeElapsed = TimeSpan.Zero;

            InitializeMapLocations();
        }

        public override void Update(GameTime gameTime)
        {
            if (GameData.CurrentPlayers == null || GameData.CurrentPlayers.Count == 0)
            {
                return;
            }

            if (fadingLocationObjectIndex >= 0)
            {
                if (playerlocationObjects == null)
                {
                    return;
                }

                // Each call below the limit adds the frame time and sets alpha to 255 × elapsed /
                // 350, so at 175 ms the alpha is 128 (127.5 rounded). The first call that finds
                // more than 350 ms moves to the next location and restarts the clock, or sets -1
                // after the last shown location.
                if (timeElapsed.TotalMilliseconds > FADE_IN_TIME)
                {
                    // Both checks stop at the last shown location; the list holds
                    // highestPlayableWorld + 1 entries, so the two conditions agree.
                    if (playerlocationObjects.Count > fadingLocationObjectIndex + 1 &&
                        fadingLocationObjectIndex < highestPlayableWorld)
                    {
                        fadingLocationObjectIndex++;
                        timeElapsed = TimeSpan.Zero;
                    }
                    else
                    {
                        fadingLocationObjectIndex = -1;
                    }
                }
                else
                {
                    timeElapsed += gameTime.ElapsedGameTime;
                    MapLocationSceneObject thisLocationObject = playerlocationObjects[fadingLocationObjectIndex];
                    Color thisColor = thisLocationObject.TintColor;
                    // Math.Min caps the value at 255 on the frame where the elapsed time passes
                    // 350 ms, which keeps Convert.ToByte in range.
                    byte alpha = Convert.ToByte(Math.Min(255d, 255 * timeElapsed.TotalMilliseconds / FADE_IN_TIME));
                    thisColor = new Color(thisColor.R, thisColor.G, thisColor.B, alpha);
                    thisLocationObject.TintColor = thisColor;
                }
            }
        }

        /// <summary>
        /// Always -1: the map offers no directional navigation ids.
        /// </summary>
        public int GetIdForDirection(FarseerXNAGame.Scene.Direction direction)
        {
            return -1;
        }

        public SceneObject GetIdOwner(int id)
        {
            if (playerlocationObjects != null)
            {
                SceneObject child;
                foreach (MapLocationSceneObject e in playerlocationObjects)
                {
                    // Id 50 selects the first level that is not completed, searching locations and
                    // their levels in order; that level's location fades its levels in and the
                    // level is marked as hovered.
                    if (id == 50)
                    {
                        foreach (MapLocationLevelSceneObject f in e.LevelObjects)
                        {
                            if (!f.IsCompleted)
                            {
                                e.ChangeFadeState(MapLocationLevelSceneObject.FadingState.FadingIn);
                                f.Hovering = true;
                                return f;
                            }
                        }
                    }
                    // When id is 50 and every level of this location is completed, the location
                    // itself is still asked before the search moves on.
                    child = e.GetIdOwner(id);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }
            // If nothing matched, id 50 falls back to the first level of the first location, which
            // must exist.
            if (id == 50 && playerlocationObjects != null)
            {
                playerlocationObjects[0].ChangeFadeState(MapLocationLevelSceneObject.FadingState.FadingIn);
                playerlocationObjects[0].LevelObjects[0].Hovering = true;
                return playerlocationObjects[0].LevelObjects[0];
            }
            return null;
        }
    }
}
