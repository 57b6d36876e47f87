/*
 * Checks the shipped content: the game XML loads into the static GameData with the expected
 * players, map locations and high scores, and every level file loads through
 * BennuSceneManagerFactory in the mode it was written for.
 */
using System;
using System.IO;
using System.Linq;
using BennuGameObjects;
using BennuGameObjects.Data;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerXNAGame.Components.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Bennu.Tests
{
    public class ContentTests
    {
        [Fact]
        public void ShippedGameXmlFillsPlayersMapLocationsAndHighScores()
        {
            // GameData is static and read directly below, so it must be filled before any
            // assertion.
            TestGame.LoadGameData();

            Assert.Equal(new[] { "Player1", "Player2" }, GameData.Players.Select(p => p.Name));
            Assert.Equal(Keys.Enter, GameData.Players[0].KeyboardData.ChainKey);
            Assert.Equal(new[] { "Desert", "Oasis" }, GameData.MapLocations.Select(m => m.Name));
            Assert.All(GameData.MapLocations, m => Assert.Equal(2, m.LevelCount));
            Assert.Equal(10, GameData.Highscores.Count);
            Assert.Equal(5, GameData.CoopHighscores.Count);
            // A co-op entry holds both player names joined by a plus sign, so each one must
            // contain it.
            Assert.All(GameData.CoopHighscores, h => Assert.Contains("+", h.PlayerName));
        }

        [Fact]
        public void EveryShippedLevelFileLoadsThroughTheFactory()
        {
            TestGame.LoadGameData();
            // Makes Player2 a current player on pad Two before any co-op level below is loaded.
            GameData.AddCurrentPlayer(GameData.Players[1].Name, PlayerIndex.Two);
            Game game = TestGame.Current;
            BennuSceneManagerFactory factory = new BennuSceneManagerFactory();
            SceneManager sceneManager = null;
            // Subfolders are searched too, so co-op levels kept apart are found; the file name
            // without extension is the level name the factory takes.
            string[] levels = Directory.GetFiles("Content/Data/Levels", "Level*.xml", SearchOption.AllDirectories);
            Assert.Equal(5, levels.Length);
            foreach (string level in levels)
            {
                // A path containing Coop selects co-op mode and any other path single player, so
                // each file loads in the mode it was written for.
                GameData.GameplayMode = level.Contains("Coop") ? GameplayMode.CoOp : GameplayMode.SinglePlayer;
                sceneManager = factory.LoadLevel(game, TestGame.Sound, new GamepadInputComponent(game), new KeyboardInputComponent(game),
                    new MouseInputComponent(game), TimeSpan.Zero, Path.GetFileNameWithoutExtension(level), false, GameEditMode.None);
                Assert.NotEmpty(sceneManager.SceneObjects);
            }
            // Reuses the last loaded scene manager to read the tutorial's objects straight from
            // its file, without building a whole level.
            Assert.NotEmpty(factory.LoadSceneObjectsFromLevelFile(sceneManager, "Tutorial"));
        }
    }
}
