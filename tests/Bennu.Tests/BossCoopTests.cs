/*
 * Drives shipped and edited levels and the ending through the game's own loading, input and update
 * paths, then asserts on the frog boss, co-op controls, saving and the ending. The helpers share
 * the static clock time: Start or a test resets it, and each Run adds 1/60 s and builds a GameTime
 * from it, so total time keeps rising within a test. Several waits also sleep the thread, so those
 * steps take real time besides game time. Each test loads a level, calls Start before playing it
 * when it needs play, and disposes what it made with TestGame.Current.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BennuGameObjects;
using BennuGameObjects.CutSequences;
using BennuGameObjects.Data;
using BennuGameObjects.PlayerBirdObjects;
using BennuGameObjects.PuppetTheatre;
using BennuGameObjects.Scene;
using BennuGameObjects.Scene.Blocks;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectGlobals;
using Xunit;

namespace Bennu.Tests
{
    public class BossCoopTests
    {
        /// <summary>
        /// Seconds of game time handed to the level; only Start and tests that drive their own
        /// clock set it back to 0.
        /// </summary>
        static double time;

        // A shipped level (Content/Data/Levels, Coop/ in co-op) for Player1, and Player2 in co-op, as the program loads it.
        static BennuSceneManager Load(string name, bool coop)
        {
            // Game data is reloaded first, so the co-op mode and second player set below apply to
            // the level loaded after them.
            TestGame.LoadGameData();
            if (coop)
            {
                GameData.GameplayMode = GameplayMode.CoOp;
                // Players[1] goes on controller Two; the co-op test expects this to give the level
                // a second bird.
                GameData.AddCurrentPlayer(GameData.Players[1].Name, PlayerIndex.Two);
            }
            return TestGame.LoadLevel(name);
        }

        // Updates at the game's 60 frames a second: the frog's leap moves its spring a step a frame.
        static void Run(SceneManager level, int updates)
        {
            for (int i = 0; i < updates; i++)
            {
                // The clock advances before the update, so after 60 updates from 0 the level sees
                // a total of exactly 1 s.
                time += 1 / 60.0;
                level.Update(new GameTime(TimeSpan.FromSeconds(time), TimeSpan.FromSeconds(1 / 60.0)));
            }
        }

        // The level's name stands 1.5 s, fades for 1 s, then blows up, and the level plays.
        static void Start(BennuSceneManager level)
        {
            time = 0;
            // One update shows the name; 1.6 s of sleep outlasts its 1.5 s and the next update
            // starts the fade; 1.1 s outlasts the 1 s fade. Up to 600 more frames (10 s of game
            // time) let the blow-up finish before Playing is required.
            Run(level, 1);
            Thread.Sleep(1600);
            Run(level, 1);
            Thread.Sleep(1100);
            for (int i = 0; i < 600 && level.LevelState != LevelState.Playing; i++)
                Run(level, 1);
            Assert.Equal(LevelState.Playing, level.LevelState);
        }

        static FrogBoss Frog(BennuSceneManager level)
        {
            // Single throws unless the level holds exactly one frog, which also checks that
            // loading made no duplicate.
            return level.SceneObjects.OfType<FrogBoss>().Single();
        }

        // Waits for the frog's next leap (6 s of the clock after its last) and plays until it has landed and settled.
        static void Leap(BennuSceneManager level, FrogBoss frog)
        {
            // Up to 900 polls with 10 ms sleeps give the 6 s wait roughly 9 s of real time.
            for (int i = 0; i < 900 && frog.CurrentState != FrogBoss.State.Jumping; i++)
            {
                Thread.Sleep(10);
                Run(level, 1);
            }
            // Up to 15 s of game time for the landing, then 180 frames (3 s) to settle.
            for (int i = 0; i < 900 && frog.CurrentState != FrogBoss.State.Landed; i++)
                Run(level, 1);
            Run(level, 180);
        }

        // Bird 1 flies into the frog's back at 670 px/s for 0.75 s.
        static void HitFrog(BennuSceneManager level)
        {
            PlayerBird bird = level.PlayerBirds[0];
            // Placed 260 px left of and 200 px above the frog; the velocity (500, 450) has length
            // about 673, the 670 px/s, and 45 frames are the 0.75 s.
            bird.Head.Body.Position = Frog(level).Position + new Vector2(-260, -200);
            bird.Head.Body.LinearVelocity = new Vector2(500, 450);
            Run(level, 45);
        }

        // A hit costs 10 of 80 (Normal); after the 1 s cool-down the last hit kills it, its death clears the blocks and wins the level.
        static void KillFrog(BennuSceneManager level)
        {
            FrogBoss frog = Frog(level);
            HitFrog(level);
            // One hit takes the starting 80 to 70.
            Assert.Equal(70, frog.Health);
            // Cutting health to 10 makes the next 10-point hit the last.
            frog.Health = 10;
            // The cool-down is waited out in real time, so a sleep rather than updates.
            Thread.Sleep(1100);
            HitFrog(level);
            // The enum range accepts Dead, Destroyed or any state declared between them, since the
            // frog may be partway through dying.
            Assert.InRange(frog.CurrentState, FrogBoss.State.Dead, FrogBoss.State.Destroyed);
            for (int i = 0; i < 600 && level.LevelState == LevelState.Playing; i++)
                Run(level, 1);
            Assert.Equal(0, LevelTests.CountBlocks(level));
            Assert.Equal(LevelState.PlayerWon, level.LevelState);
        }

        static void Press(BennuSceneManager level, PlayerIndex playerIndex, Buttons button)
        {
            // A released state goes first, so the button always reaches the level as a change from
            // released to pressed.
            level.OnGamepadStateChange(new GamePadState(), playerIndex, true);
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button), playerIndex, true);
        }

        [Fact]
        public void TheFrogLeapsBetweenThePlatformsAndDiesAfterFastHitsClearingTheBlocks()
        {
            BennuSceneManager level = Load("Level1-1", false);
            FrogBoss frog = Frog(level);
            Start(level);

            // A slow touch does not hurt it.
            level.PlayerBirds[0].Head.Body.Position = frog.Position + new Vector2(0, -165);
            Run(level, 45);
            Assert.Equal(80, frog.Health);

            // Its first leap (6 s after it came) lands on the platform nearest the bird.
            level.PlayerBirds[0].Head.Body.Position = new Vector2(2900, 1940);
            Leap(level, frog);
            Assert.InRange(Vector2.Distance(frog.Position, new Vector2(3000, 1694)), 0, 200);

            KillFrog(level);
            level.Dispose(TestGame.Current);
        }

        [Fact]
        public void TheFrogLandingOnTheBirdOnTheFloorPlatformCrushesIt()
        {
            BennuSceneManager level = Load("Level1-1", false);
            FrogBoss frog = Frog(level);
            BirdHead head = level.PlayerBirds[0].Head;
            Start(level);
            // On the floor platform first, so the first leap takes the frog to the left platform.
            head.Body.Position = new Vector2(2900, 1940);
            Leap(level, frog);

            // From the left platform it leaps back to the floor platform, where the bird is now.
            head.Body.Position = new Vector2(3450, 1940);
            Leap(level, frog);
            Assert.Equal(BirdHead.State.Destroyed, head.CurrentState);
            // Drowned stays false, so the loss is the crush and not a fall into water.
            Assert.False(head.Drowned);
            Assert.Equal(LevelState.PlayerLost, level.LevelState);
            level.Dispose(TestGame.Current);
        }

        [Fact]
        public void TheCageBuildsTheBridgesZoomsOutAndReturnsToTheLevelSelection()
        {
            BennuSceneManager level = Load("Level1-0", false);
            Start(level);
            // Flying the bird to (690, 120), then a second of updates, sets off the cage: every
            // bridge active and the view zoomed.
            level.PlayerBirds[0].Head.Body.Position = new Vector2(690, 120);
            Run(level, 60);
            Assert.All(level.SceneObjects.OfType<PathBuilding>(), pathBuilding => Assert.True(pathBuilding.IsActive));
            Assert.True(GlobalSettings.Instance.Zoom > 0);
            Assert.Equal(GameState.Playing, level.GameState);

            // 5.1 s of real time, then one update, must bring the level back to the main menu.
            Thread.Sleep(5100);
            Run(level, 1);
            Assert.Equal(GameState.MainMenu, level.GameState);
            level.Dispose(TestGame.Current);
            // Disposing the level puts the shared zoom back to 0.
            Assert.Equal(0f, GlobalSettings.Instance.Zoom);
        }

        [Fact]
        public void TheLastLevelWonLeadsToTheEndingWhichAKeyGoesThroughAndEscapeLeavesForTheMainMenu()
        {
            BennuSceneManager level = LevelTests.LoadOneColourLevel();
            GamePlayer player = GameData.CurrentPlayers[0];
            // Levels 0 and 1 of map 0 and level 0 of map 1 count as done, and the player stands on
            // level 1 of map 1, so winning here counts as the last level.
            player.CompletedLevels[0] = new List<GamePlayerCompletedLevel> { new GamePlayerCompletedLevel(0, 0), new GamePlayerCompletedLevel(1, 0) };
            player.CompletedLevels[1] = new List<GamePlayerCompletedLevel> { new GamePlayerCompletedLevel(0, 0) };
            player.CurrentMapLocation = 1;
            player.CurrentLevel = 1;
            time = 0;
            // Up to 120 frames for the win before A confirms it.
            for (int i = 0; i < 120 && level.LevelState != LevelState.PlayerWon; i++)
                Run(level, 1);
            Press(level, PlayerIndex.One, Buttons.A);
            Assert.Equal(GameState.EndSequence, level.GameState);
            level.Dispose(TestGame.Current);

            Game game = TestGame.Current;
            KeyboardInputComponent keyboard = new KeyboardInputComponent(game);
            EndSequenceSceneManager end = TestGame.NewSequence<EndSequenceSceneManager>(keyboard);
            // The ending runs on its own clock: 20 steps of 0.05 s are 1 s of game time,
            // independent of time.
            for (int i = 1; i <= 20; i++)
                end.Update(new GameTime(TimeSpan.FromSeconds(i * 0.05), TimeSpan.FromSeconds(0.05)));
            // Each key is a press followed by a release; Space keeps the ending playing, Escape
            // leaves it.
            keyboard.Update(new KeyboardState(Keys.Space));
            keyboard.Update(new KeyboardState());
            Assert.Equal(GameState.Playing, end.GameState);
            keyboard.Update(new KeyboardState(Keys.Escape));
            keyboard.Update(new KeyboardState());
            Assert.Equal(GameState.MainMenu, end.GameState);
            end.Dispose(game);
        }

        [Fact]
        public void TheEndingsRebornBennuRisesFiveSecondsBeforeTheViewScrollsUp()
        {
            TestGame.LoadGameData();
            KeyboardInputComponent keyboard = new KeyboardInputComponent(TestGame.Current);
            EndSequenceSceneManager end = TestGame.NewSequence<EndSequenceSceneManager>(keyboard);
            // A key skips each line (a line shows after 0.1 s to 0.5 s and fades for 0.5 s, of the clock) till the reborn Bennu, a second puppet, rises.
            time = 0;
            // Each pass presses and releases Space, updates once and sleeps 1 ms, for up to 9000
            // passes, so the real-time line delays pass.
            for (int i = 0; i < 9000 && end.SceneObjects.OfType<Puppet>().Count() < 2; i++)
            {
                keyboard.Update(new KeyboardState(Keys.Space));
                keyboard.Update(new KeyboardState());
                Run(end, 1);
                Thread.Sleep(1);
            }
            Assert.Equal(2, end.SceneObjects.OfType<Puppet>().Count());
            // It rises for 5 s before the view scrolls up to THE END.
            float bottom = end.ScreenOffset.Y;
            // 290 frames are about 4.83 s, short of the 5 s rise, so the offset must not move; 20
            // more reach about 5.17 s and it must have moved up.
            Run(end, 290);
            Assert.Equal(bottom, end.ScreenOffset.Y);
            Run(end, 20);
            Assert.True(end.ScreenOffset.Y < bottom);
            end.Dispose(TestGame.Current);
        }

        [Fact]
        public void CoopLoadsTwoBirdsEachOnItsPlayersControlsAndKeepsItsOwnProgress()
        {
            BennuSceneManager level = Load("Level1-0", true);
            // Set after loading, so the win below is recorded under map location 1.
            GameData.CurrentPlayers[0].CurrentMapLocation = 1;
            Assert.Equal(2, level.PlayerBirds.Count);
            Assert.Single(level.SceneObjects.OfType<FrogBoss>());
            Start(level);

            // Controller Two's A makes only the second bird's tail; bird 1's stays destroyed, and
            // releasing destroys the second one again.
            Press(level, PlayerIndex.Two, Buttons.A);
            Assert.Equal(BirdTail.State.Created, level.PlayerBirds[1].Tail.CurrentState);
            Assert.Equal(BirdTail.State.Destroyed, level.PlayerBirds[0].Tail.CurrentState);
            level.OnGamepadStateChange(new GamePadState(), PlayerIndex.Two, true);
            Assert.Equal(BirdTail.State.Destroyed, level.PlayerBirds[1].Tail.CurrentState);

            KillFrog(level);
            // Main Menu, right of Next Level.
            Press(level, PlayerIndex.One, Buttons.DPadRight);
            Press(level, PlayerIndex.One, Buttons.A);
            Assert.Equal(GameState.MainMenu, level.GameState);
            level.Dispose(TestGame.Current);

            GamePlayer player1 = GameData.Players[0];
            // Player 1's co-op progress has level 0 recorded under location 1.
            Assert.Equal(0, player1.CompletedLevels[1][0].Level);
            GameData.GameplayMode = GameplayMode.SinglePlayer;
            // Back in single player the same player shows no completed levels, so each mode keeps
            // its own.
            Assert.Empty(player1.CompletedLevels);
        }

        [Fact]
        public void ASavedLevelLoadsAgainWithTheSameObjects()
        {
            BennuSceneManager level = Load("Level1-1", false);
            // SaveLevel must report success before the saved file is loaded back under its new
            // name.
            Assert.True(new BennuSceneManagerFactory().SaveLevel(level, "SavedLevel"));
            List<string> objects = Describe(level);
            level.Dispose(TestGame.Current);

            BennuSceneManager again = Load("SavedLevel", false);
            Assert.Equal(objects, Describe(again));
            // The timeout is read from the disposed level, which still holds it.
            Assert.Equal(level.Timeout, again.Timeout);
            again.Dispose(TestGame.Current);
        }

        [Fact]
        public void ASavedLevelKeepsBothTimeoutsItsPuppetsAndOnACommaCultureItsFractions()
        {
            // The cage level with a camera point, comments in its papyrus and its building, and its trunk's origin half a pixel off.
            File.WriteAllText("Content/Data/Levels/PapyrusLevel.xml", File.ReadAllText("Content/Data/Levels/Level1-0.xml")
                .Replace("ScreenOffset=\"0, 0\">", "ScreenOffset=\"0, 0\" CameraPoints=\"100, 50;\">")
                .Replace("<Block Pos=\"40, 40\"", "<!-- its foot --><Block Pos=\"40, 40\"")
                .Replace("<PuppetSegment", "<!-- the papyrus --><PuppetSegment")
                .Replace("<PuppetTexture Pos=\"0, 0\" Origin=\"32, 32\"", "<!-- its trunk --><PuppetTexture Pos=\"0, 0\" Origin=\"32.5, 32\""));
            // The copy adds a camera point, comments in three places and a half-pixel trunk
            // origin; it must still load with the fraction intact.
            BennuSceneManager level = Load("PapyrusLevel", false);
            PuppetTexture trunk = level.SceneObjects.OfType<Puppet>().Single().PuppetSegments["Trunk"].PuppetTextures[0];
            Assert.Equal(new Vector2(32.5f, 32), trunk.Origin);

            // Saved on Normal on a German system, with a bridge that grows half a block to the right.
            PathBuilding bridge = new PathBuilding(level, new Vector2(100, 100), Building.BlockDestructionMode.ColorSpreadTotal,
                Building.BlockExpansionMode.Path, new List<Vector2> { new Vector2(0.5f, 0) });
            bridge.AddBlock(new Block(level, bridge, GameColor.Red, 1, Block.Appearance.Active), true, true);
            level.AddSceneObject(bridge);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma; the finally restores the culture even
            // if saving throws.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(new BennuSceneManagerFactory().SaveLevel(level, "SavedLevel"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            level.Dispose(TestGame.Current);
            string saved = File.ReadAllText("Content/Data/Levels/SavedLevel.xml");
            // The path comes out as 0.5,0, so saving does not follow the comma culture.
            Assert.Contains("Path=\"0.5,0\"", saved);
            Assert.Contains("CameraPoints=\"100, 50;\"", saved);

            // On Hard it has the level's Hard timeout, and its trunk where it was.
            TestGame.LoadGameData();
            GameData.CurrentPlayers[0].CurrentDifficulty = Difficulty.Hard;
            BennuSceneManager again = TestGame.LoadLevel("SavedLevel");
            Assert.Equal(180, again.Timeout);
            trunk = again.SceneObjects.OfType<Puppet>().Single().PuppetSegments["Trunk"].PuppetTextures[0];
            Assert.Equal(new Vector2(32.5f, 32), trunk.Origin);
            again.Dispose(TestGame.Current);
        }

        [Fact]
        public void OnceTheLevelsNameIsGoneABlockTakenOutOfTheSceneLeavesItsBuilding()
        {
            BennuSceneManager level = Load("Level1-1", false);
            Start(level);
            // Waits up to 600 frames for the level's name, an AlphabetBuilding, to leave the
            // scene.
            for (int i = 0; i < 600 && level.SceneObjects.OfType<AlphabetBuilding>().Any(); i++)
                Run(level, 1);
            Assert.Empty(level.SceneObjects.OfType<AlphabetBuilding>());

            // As the level editor takes a block out.
            GameBuilding building = level.SceneObjects.OfType<GameBuilding>().Single();
            Block block = building.Blocks[0];
            // Removing through the level must also take the block out of its building's list.
            level.RemoveSceneObject(block);
            Assert.DoesNotContain(block, building.Blocks);
            level.Dispose(TestGame.Current);
        }

        [Fact]
        public void AFrogThatOnceHitTheBirdFastDoesNotCrushItWhenStill()
        {
            BennuSceneManager level = Load("Level1-1", false);
            FrogBoss frog = Frog(level);
            BirdHead head = level.PlayerBirds[0].Head;
            Start(level);

            // The bird, in the air in the way of the frog's leap, is knocked away.
            for (int i = 0; i < 900 && frog.CurrentState != FrogBoss.State.Jumping; i++)
            {
                Thread.Sleep(10);
                Run(level, 1);
            }
            // Six frames into the leap the bird is set still 230 px left of and 20 px above the
            // frog, in its path.
            Run(level, 6);
            head.Body.Position = frog.Position + new Vector2(-230, -20);
            head.Body.LinearVelocity = Vector2.Zero;
            Run(level, 20);
            // Knocked away, not crushed: the head stays Normal.
            Assert.Equal(BirdHead.State.Normal, head.CurrentState);

            // It waits on the right platform until the frog has landed and sits still.
            Thread.Sleep(100);
            // A still bird on the right platform while the frog lands there and settles.
            head.Body.Position = new Vector2(4080, 1786);
            head.Body.LinearVelocity = Vector2.Zero;
            for (int i = 0; i < 900 && frog.CurrentState != FrogBoss.State.Landed; i++)
                Run(level, 1);
            Run(level, 180);

            // Much later, within the crush window, it sinks 5 px into the platform, then into the still frog's back.
            Thread.Sleep(100);
            head.Body.Position = new Vector2(4080, 1792);
            Run(level, 1);
            // One frame on the frog's back, 147 px above its position, must not crush it.
            head.Body.Position = frog.Position + new Vector2(0, -147);
            Run(level, 1);
            Assert.Equal(BirdHead.State.Normal, head.CurrentState);
            level.Dispose(TestGame.Current);
        }

        static List<string> Describe(BennuSceneManager level)
        {
            // Each object becomes its type name and position rounded to whole pixels, in scene
            // order, so small position drift through saving and loading does not fail the
            // comparison.
            return level.SceneObjects.Select(sceneObject => sceneObject.GetType().Name + " " +
                Math.Round(sceneObject.Position.X) + "," + Math.Round(sceneObject.Position.Y)).ToList();
        }
    }
}
