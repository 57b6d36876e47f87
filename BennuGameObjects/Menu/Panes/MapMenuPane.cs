/*
 * A main menu pane that shows the world map for one- or two-player games. Entering the pane sets
 * the gameplay mode, fades in a background drawing and adds a New Game button; once entry finishes
 * it also adds a text frame about the storage device. Exiting reverses these steps. While the menu
 * is in the Down view state, Update keeps the current player list matched to the clicked button
 * and refreshes the storage text. Clicking a level on the map records its location and level
 * indices for the first current player and switches the game to the Level state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame;
using FarseerXNAGame.Scene;

namespace BennuGameObjects.Menu.Panes
{
    public class MapMenuPane : MainMenuPane
    {
        /// <summary>
        /// Added to the scene in the constructor and removed only when the pane finishes exiting.
        /// </summary>
        MapSceneObject mapSceneObject;
        /// <summary>
        /// Starts with alpha 0. It is added to the scene on the first GoingDown and then faded in
        /// and out.
        /// </summary>
        DrawingSceneObject mapDrawingSceneObject;

        NewGameButton newGameButton;

        /// <summary>
        /// Three lines, blank until Update fills them from the storage device state.
        /// </summary>
        GUI.TextFrame storageTextFrame;

        public MapMenuPane(MainMenuSceneManager newMainMenuSceneManager) : base(newMainMenuSceneManager)
        {
            mapSceneObject = new MapSceneObject(mainMenuSceneManager, new Vector2(0, 600));
            mapSceneObject.OnMapLocationClick += new MouseEventHandler(OnMapLocationClick);
            mainMenuSceneManager.SceneObjects.Add(mapSceneObject);

            mapDrawingSceneObject = new DrawingSceneObject(mainMenuSceneManager, "Backgrounds\\MainMenuBackgroundBottom1P", Vector2.Zero, false, Vector2.Zero);
            mapDrawingSceneObject.Position = new Vector2(0, -87);
            mapDrawingSceneObject.TintColor = new Color(255, 255, 255, 0);
            mapDrawingSceneObject.ScreenLayer = ScreenLayer.Middle;
            mapDrawingSceneObject.IsFixed = false;

            newGameButton = new NewGameButton(mainMenuSceneManager);
            newGameButton.Position = new Vector2(20, 930);
            newGameButton.OnMouseUp += new MouseEventHandler(OnNewGameButtonDown);

            // All three lines must exist, because Update writes indexes 0 to 2.
            string[] tempTextLines = { "", "", "" };
            storageTextFrame = new GUI.TextFrame(mainMenuSceneManager, new Vector2(550, 145), tempTextLines, 0f, -1f);
            storageTextFrame.TextColor = new Color(110, 60, 0);
            storageTextFrame.FontScale = 1f;            
        }

        /// <summary>
        /// Scans every level of every location and acts on the first one whose Hovering flag is
        /// set. When none is hovered, the click does nothing.
        /// </summary>
        private void OnMapLocationClick(SceneObject sceneObject, Vector2 mousePos)
        {
            // Find which location and level was selected
            for (int locIndex = 0; locIndex < mapSceneObject.LocationObjects.Count; locIndex++)
            {
                for (int levelIndex = 0; levelIndex < mapSceneObject.LocationObjects[locIndex].LevelObjects.Count; levelIndex++)
                {
                    if (mapSceneObject.LocationObjects[locIndex].LevelObjects[levelIndex].Hovering)
                    {
                        // The chosen location and level indices are written through the first
                        // current player before the state switch.
                        Data.GamePlayer tempPlayer = Data.GameData.CurrentPlayers[0];
                        tempPlayer.CurrentMapLocation = locIndex;                        
                        tempPlayer.CurrentLevel = levelIndex;

                        // The wind effect and the song are stopped as the game leaves the menu for
                        // the level.
                        mainMenuSceneManager.WindParticleFX.Stop(true);
                        mainMenuSceneManager.SwitchGameStateTo(GameState.Level); 
                        mainMenuSceneManager.SoundManagerComponent.StopSong();
                        return;
                    } 
                }
            }            
        }

        private void OnNewGameButtonDown(SceneObject sceneObject, Vector2 mousePos)
        {   
            // Nothing happens unless the button's own handler returns true.
            if (newGameButton.OnNewGameButtonDown())
            {
                mapSceneObject.Reset();

                // Hard difficulty makes one ChangeHoveredSceneObject call with the clicked
                // button's Down target; every other difficulty makes the same call twice.
                if (Data.GameData.CurrentPlayers[0].CurrentDifficulty == Data.Difficulty.Hard)
                    mainMenuSceneManager.ChangeHoveredSceneObject(
                        mainMenuSceneManager.GetSceneObjectByID(mainMenuSceneManager.ClickedButton.GetIdForDirection(Direction.Down)));
                else
                {
                    mainMenuSceneManager.ChangeHoveredSceneObject(
                        mainMenuSceneManager.GetSceneObjectByID(mainMenuSceneManager.ClickedButton.GetIdForDirection(Direction.Down)));
                    mainMenuSceneManager.ChangeHoveredSceneObject(
                        mainMenuSceneManager.GetSceneObjectByID(mainMenuSceneManager.ClickedButton.GetIdForDirection(Direction.Down)));
                }
            }
        }

        #region MainMenuPane methods

        // Call when the pane is starting to enter.
        public override void OnStartEnterPane()
        {
            // Reset map scene object if changed from 1P/2P
            if (mainMenuSceneManager.ClickedButton.Head.ButtonType == MainButtonType.OnePlayerGame)
            {
                // One-player always resets the map. Co-op resets it here only when a second player
                // is already present; otherwise Update resets it after adding that player.
                Data.GameData.GameplayMode = Data.GameplayMode.SinglePlayer;
                mapSceneObject.Reset();
            }
            else
            {
                Data.GameData.GameplayMode = Data.GameplayMode.CoOp;
                if (Data.GameData.CurrentPlayers.Count >= 2)
                    mapSceneObject.Reset();
            }

            // Runs the map fade-in as if the clicked button were going down, which also adds the
            // New Game button.
            OnPlayerButtonClick(mainMenuSceneManager.ClickedButton, MainMenuSceneManager.ViewState.GoingDown);
            newGameButton.AddToScene();            
            mainMenuSceneManager.ShowingPlayerSelection = true;
        }

        // Call after the pane has finished to enter.
        public override void OnEndEnterPane()
        {                       
            // The storage frame appears only after entry completes, and it is started before being
            // added.
            storageTextFrame.Start();
            mainMenuSceneManager.AddSceneObject(storageTextFrame);
        }

        // Call when the pane is starting to exit.
        public override void OnStartExitPane()
        {
            // The New Game button is removed first, then the map drawing starts fading out.
            newGameButton.RemoveFromScene();
            OnPlayerButtonClick(mainMenuSceneManager.ClickedButton, MainMenuSceneManager.ViewState.GoingTop);        
        }

        // Call after the pane has finished to exit
        public override void OnEndExitingPane()
        {            
            // Clean-up waits until the exit is finished so the fade-out can play; the map drawing,
            // the map object and the New Game button all leave the scene here.
            mainMenuSceneManager.SceneObjects.Remove(mapDrawingSceneObject);
            mapSceneObject.RemoveFromScene();
            mainMenuSceneManager.ShowingPlayerSelection = false;

            // Remove New Game button
            mainMenuSceneManager.RemoveSceneObject(newGameButton);
        }

        #region Button button click event handlers

        // Called whenever a player button is clicked.
        private void OnPlayerButtonClick(SceneObject sceneObject, MainMenuSceneManager.ViewState currentViewState)
        {
            // Fade the map texture in or out
            if (currentViewState == MainMenuSceneManager.ViewState.GoingDown)
            {
                // The Contains check keeps the drawing from being added twice when the pane is
                // entered again.
                if (!mainMenuSceneManager.SceneObjects.Contains(mapDrawingSceneObject))
                    mainMenuSceneManager.SceneObjects.Add(mapDrawingSceneObject);

                mapDrawingSceneObject.FadeIn(1.5f);

                // Show the new game button
                mainMenuSceneManager.AddSceneObject(newGameButton);
            }
            else
                mapDrawingSceneObject.FadeOut(3f);
        }

        #endregion
        #endregion

        #region MainMenuSceneManager methods

        public override void Update(GameTime gameTime, MainMenuSceneManager.ViewState currentViewState)
        {
            // Only the Down state does any work; every other state passes through.
            switch (currentViewState)
            {
                case MainMenuSceneManager.ViewState.Down:
                    // Add player if needed
                    if (mainMenuSceneManager.ClickedButton.Head.ButtonType == MainButtonType.OnePlayerGame)
                    {                        
                        // For one player the second entry is dropped. For two players with fewer
                        // than two entries, a player named after Players[1] is added and the map
                        // is reset.
                        if (Data.GameData.CurrentPlayers.Count == 2)
                            Data.GameData.CurrentPlayers.RemoveAt(1);
                    }
                    else if (mainMenuSceneManager.ClickedButton.Head.ButtonType == MainButtonType.TwoPlayerGame &&
                            Data.GameData.CurrentPlayers.Count < 2)
                    {
                        // Add the second player to the current players list
                        Data.GameData.AddCurrentPlayer(Data.GameData.Players[1].Name, PlayerIndex.Two);

                        // Reset the map for the 2nd player
                        mapSceneObject.Reset();
                    }

                    // The storage message is rebuilt on every Update: NotFound fills two lines, a
                    // load I/O error fills all three, and any other state blanks them.
                    if (mainMenuSceneManager.ClickedButton.Head.ButtonType == MainButtonType.OnePlayerGame ||
                        mainMenuSceneManager.ClickedButton.Head.ButtonType == MainButtonType.TwoPlayerGame)
                    {
                        // Draw storage device state
                        storageTextFrame.TextLines[2] = "";

                        if (ProjectGlobals.GlobalSettings.Instance.StorageDeviceState == ProjectGlobals.StorageDeviceState.NotFound)
                        {
                            storageTextFrame.TextLines[0] = "No storage selected";
                            storageTextFrame.TextLines[1] = "Progress won't be saved";
                        }
                        else if (ProjectGlobals.GlobalSettings.Instance.StorageDeviceState ==
                            ProjectGlobals.StorageDeviceState.LoadingDataIO_Error)
                        {
                            storageTextFrame.TextLines[0] = "Could not load data,";
                            storageTextFrame.TextLines[1] = "Check your permissions.";
                            storageTextFrame.TextLines[2] = "Progress won't be saved";
                        }
                        else
                        {
                            storageTextFrame.TextLines[0] = "";
                            storageTextFrame.TextLines[1] = "";
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
