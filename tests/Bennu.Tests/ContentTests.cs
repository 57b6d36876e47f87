using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BennuGameObjects;
using BennuGameObjects.Data;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerXNAGame.Components.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Bennu.Tests
{
    public class ContentTests
    {
        // The shipped Content folder is copied beside the test assembly; the game reads it from its working folder.
        static void LoadShippedGameData()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            GameData.GameplayMode = GameplayMode.SinglePlayer;
            GameData.Players = new List<GamePlayer>();
            GameData.CurrentPlayers = new List<GamePlayer>();
            GameData.MapLocations = new List<MapLocation>();
            GameData.Highscores = new List<HighScore>();
            GameData.CoopHighscores = new List<HighScore>();
            GameData.LoadFromFile("Content/Data/Game.xml");
        }

        [Fact]
        public void ShippedGameXmlFillsPlayersMapLocationsAndHighScores()
        {
            LoadShippedGameData();

            Assert.Equal(new[] { "Player1", "Player2" }, GameData.Players.Select(p => p.Name));
            Assert.Equal(Keys.Enter, GameData.Players[0].KeyboardData.ChainKey);
            Assert.Equal(new[] { "Desert", "Oasis" }, GameData.MapLocations.Select(m => m.Name));
            Assert.All(GameData.MapLocations, m => Assert.Equal(2, m.LevelCount));
            Assert.Equal(10, GameData.Highscores.Count);
            Assert.Equal(5, GameData.CoopHighscores.Count);
            Assert.All(GameData.CoopHighscores, h => Assert.Contains("+", h.PlayerName));
        }

        [Fact]
        public void EveryShippedLevelFileLoadsThroughTheFactory()
        {
            LoadShippedGameData();
            GameData.AddCurrentPlayer(GameData.Players[0].Name, PlayerIndex.One);
            GameData.AddCurrentPlayer(GameData.Players[1].Name, PlayerIndex.Two);
            // Not disposed: a disposed Game shuts MonoGame's OpenAL down for the tests that play sounds after this one.
            Game game = new Game();
            {
                ((IGraphicsDeviceManager)new GraphicsDeviceManager(game)).CreateDevice();
                Globals.ContentManager = game.Content;
                SoundManagerComponent sound = new SoundManagerComponent(game, "BennuSounds");
                BennuSceneManagerFactory factory = new BennuSceneManagerFactory();
                SceneManager sceneManager = null;
                string[] levels = Directory.GetFiles("Content/Data/Levels", "Level*.xml", SearchOption.AllDirectories);
                Assert.Equal(5, levels.Length);
                foreach (string level in levels)
                {
                    GameData.GameplayMode = level.Contains("Coop") ? GameplayMode.CoOp : GameplayMode.SinglePlayer;
                    sceneManager = factory.LoadLevel(game, sound, new GamepadInputComponent(game), new KeyboardInputComponent(game),
                        new MouseInputComponent(game), TimeSpan.Zero, Path.GetFileNameWithoutExtension(level), false, GameEditMode.None);
                    Assert.NotEmpty(sceneManager.SceneObjects);
                }
                Assert.NotEmpty(factory.LoadSceneObjectsFromLevelFile(sceneManager, "Tutorial"));
            }
        }
    }
}
