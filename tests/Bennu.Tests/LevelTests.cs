using System;
using System.Collections.Generic;
using BennuGameObjects.Data;
using BennuGameObjects.Scene;
using BennuGameObjects.Scene.Blocks;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Bennu.Tests
{
    public class LevelTests
    {
        // Data/Levels/OneColourLevel.xml: three red blocks in a row, a red bird touching the first, a 30 s timeout, no borders.
        internal static BennuSceneManager LoadOneColourLevel()
        {
            TestGame.LoadGameData();
            return TestGame.LoadLevel("OneColourLevel");
        }

        internal static void Update(BennuSceneManager level, double seconds)
        {
            level.Update(new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(0.05)));
        }

        internal static int CountBlocks(BennuSceneManager level)
        {
            int count = 0;
            foreach (SceneObject sceneObject in level.SceneObjects)
            {
                if (sceneObject is GameBuilding)
                    count += ((GameBuilding)sceneObject).Blocks.Count;
            }
            return count;
        }

        [Fact]
        public void TheBirdsFlameBurnsTheBlocksOfItsColourAndTheLevelIsWon()
        {
            BennuSceneManager level = LoadOneColourLevel();
            Assert.Single(level.PlayerBirds);
            Assert.Equal(3, CountBlocks(level));
            Assert.Equal(new List<GameColor> { GameColor.Red }, level.GetExistingGameColors());
            Assert.Equal(LevelState.Starting, level.LevelState);

            // The level starts, the freed bird touches the first block and the fire spreads along the row.
            Update(level, 0.05);
            Assert.Equal(LevelState.Playing, level.LevelState);
            Assert.Empty(level.GetExistingGameColors());
            for (int i = 2; i < 40 && level.LevelState == LevelState.Playing; i++)
            {
                Update(level, i * 0.05);
            }
            Assert.Equal(0, CountBlocks(level));
            Assert.Equal(LevelState.PlayerWon, level.LevelState);
        }

        [Fact]
        public void TheLevelIsLostWhenTheTimeoutPassesAndRetryRestartsIt()
        {
            BennuSceneManager level = LoadOneColourLevel();
            Update(level, 0.05);
            Update(level, 29);
            Assert.Equal(LevelState.Playing, level.LevelState);
            Update(level, 30);
            Assert.Equal(LevelState.PlayerLost, level.LevelState);

            // The result's first button is Retry.
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A), PlayerIndex.One, true);
            Assert.Equal(GameState.Restart, level.GameState);
        }

        [Fact]
        public void PausingStopsTheClockAndThePauseMenusRestartRestartsTheLevel()
        {
            BennuSceneManager level = LoadOneColourLevel();
            Update(level, 0.05);
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start), PlayerIndex.One, true);
            Assert.Equal(LevelState.Paused, level.LevelState);

            // Paused long past the timeout, the level is not lost once it goes on.
            for (int i = 1; i <= 10; i++)
            {
                Update(level, i * 5);
            }
            level.OnGamepadStateChange(new GamePadState(), PlayerIndex.One, true);
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start), PlayerIndex.One, true);
            Assert.Equal(LevelState.Playing, level.LevelState);
            Update(level, 50.05);
            Assert.Equal(LevelState.Playing, level.LevelState);

            // Continue, Restart, Main Menu: right of Continue is Restart.
            level.OnGamepadStateChange(new GamePadState(), PlayerIndex.One, true);
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start), PlayerIndex.One, true);
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.DPadRight), PlayerIndex.One, true);
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A), PlayerIndex.One, true);
            Assert.Equal(GameState.Restart, level.GameState);
        }
    }
}
