/*
 * Loads named test levels and the tutorial through TestGame, then steps them with a fixed 0.05 s
 * clock and feeds the first pad's state straight into the scene manager, checking the chain's grab
 * and reach, flame colours, water and crushing, the eclipse timeout, win bonuses and the
 * tutorial's flow. Each test goes through Load or NewTutorial, which reload the game data and set
 * the difficulty before the level is built, and then alternates Pad or Escape with Play. Some
 * behaviour is timed by the wall clock rather than by the GameTime passed to Update, so those
 * tests sleep the thread before playing on. The seconds field is reset in NewGame, so every level
 * loaded starts its clock at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BennuGameObjects.CutSequences;
using BennuGameObjects.Data;
using BennuGameObjects.GUI;
using BennuGameObjects.HUD;
using BennuGameObjects.PlayerBirdObjects;
using BennuGameObjects.Scene;
using BennuGameObjects.Scene.Blocks;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerXNAGame.Components.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Bennu.Tests
{
    /// <summary>
    /// Levels played through the level manager as the program starts them, driven by the first pad.
    /// </summary>
    public class PlayTests
    {
        /// <summary>
        /// Running game time, reset by NewGame; Play adds to it, so successive Play calls continue
        /// one timeline.
        /// </summary>
        double seconds;

        /// <summary>
        /// Runs before TestGame.LoadLevel in Load, so the difficulty is already set on the first
        /// current player when the level is built; the clock restarts at zero.
        /// </summary>
        void NewGame(Difficulty difficulty)
        {
            TestGame.LoadGameData();
            GameData.CurrentPlayers[0].CurrentDifficulty = difficulty;
            seconds = 0;
        }

        BennuSceneManager Load(string name, Difficulty difficulty, bool isRestart = false)
        {
            NewGame(difficulty);
            // isRestart is passed straight through; set, it loads the level that the level names
            // for a restart, as the restart test checks.
            return TestGame.LoadLevel(name, isRestart);
        }

        /// <summary>Plays for a while, 20 frames a second.</summary>
        void Play(SceneManager level, double time)
        {
            // Loops while seconds is below end, so time is rounded up to whole 0.05 s steps:
            // Play(level, 2) runs about 40 updates and leaves the clock at or just past end.
            for (double end = seconds + time; seconds < end; )
            {
                seconds += 0.05;
                level.Update(new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(0.05)));
            }
        }

        static void Pad(SceneManager level, Buttons buttons, float stickX = 0)
        {
            // Only the left stick's X and the given buttons are set; passing 0 for buttons
            // releases them all, which is how the tests let go of A.
            level.OnGamepadStateChange(new GamePadState(new Vector2(stickX, 0), Vector2.Zero, 0, 0, buttons), PlayerIndex.One, true);
        }

        static List<Block> Blocks(SceneManager level)
        {
            List<Block> blocks = new List<Block>();
            foreach (SceneObject sceneObject in level.SceneObjects)
            {
                // Buildings of the AlphabetBuilding kind are skipped, so their blocks never show
                // in the counts the tests assert.
                if (sceneObject is Building && !(sceneObject is AlphabetBuilding))
                    blocks.AddRange(((Building)sceneObject).Blocks);
            }
            return blocks;
        }

        [Fact]
        public void TheStickAimsTheChainWhichHoldsWithinItsReachAndAButtonReleasesIt()
        {
            // Stones 180 px below the beak and 330 px to the right.
            BennuSceneManager level = Load("PlayLevel", Difficulty.Normal);
            PlayerBird bird = level.PlayerBirds[0];
            Play(level, 0.1);
            Pad(level, Buttons.A);
            // Pressing A makes the chain in the same call and ties it to a stone.
            Assert.Equal(BirdTail.State.Created, bird.Tail.CurrentState);
            Assert.IsType<Stone>(bird.Tail.ConnectedSceneObject);
            Play(level, 1);
            // After a second with A held the head stays between 100 and 210 px from (400, 500),
            // the chain holding it within its reach.
            Assert.InRange(Vector2.Distance(bird.Head.Position, new Vector2(400, 500)), 100, 210);
            // Releasing A, buttons 0, destroys the chain in the same call.
            Pad(level, 0);
            Assert.Equal(BirdTail.State.Destroyed, bird.Tail.CurrentState);

            // Turn until the beak points right (the chain leaves the beak at rotation + 90 degrees).
            Vector2 beak = Vector2.UnitY;
            // Turns in 0.05 s steps with the stick at 0.3 until the beak's direction has an X of
            // 0.99 or more, giving up after 100 tries.
            for (int i = 0; i < 100 && beak.X < 0.99f; i++)
            {
                Pad(level, 0, 0.3f);
                Play(level, 0.05);
                beak = Vector2.Transform(Vector2.UnitY, Matrix.CreateRotationZ(bird.Head.Rotation));
            }
            // The stick is centred and one step played so the bird has stopped turning before A is
            // pressed.
            Pad(level, 0);
            Play(level, 0.05);
            // Pointing right, A makes no chain and the tail counts one missed grab.
            Pad(level, Buttons.A);
            Assert.Equal(BirdTail.State.Destroyed, bird.Tail.CurrentState);
            Assert.Equal(1, bird.Tail.MissedGrabs);
        }

        [Fact]
        public void AFlameBurnsOnlyBlocksOfItsColourAndASwitcherChangesIt()
        {
            // A yellow bird resting on a red block over a blue one, and a red ball falling onto the bird.
            BennuSceneManager level = Load("ColourLevel", Difficulty.Normal);
            BirdHead head = level.PlayerBirds[0].Head;
            // 0.3 s lets the bird settle on the red block before the colours are checked.
            Play(level, 0.3);
            Assert.Equal(GameColor.Yellow, head.GameColor);
            Assert.Equal(2, Blocks(level).Count);

            // A switcher gives its colour 3 s (of the clock) after it was made.
            System.Threading.Thread.Sleep(3000);
            // Then 1.5 s of play lets the red ball reach the bird, turning its flame red so the
            // red block beneath it burns.
            Play(level, 1.5);
            Assert.Equal(GameColor.Red, head.GameColor);
            Assert.Equal(GameColor.Blue, Assert.Single(Blocks(level)).GameColor);
            // With the red block gone the bird rests on the blue one, its head between 270 and
            // 290.
            Assert.InRange(head.Position.Y, 270, 290);
            // The beak burnt it: Beaking Beak, 30 points halved on Normal.
            Assert.Equal(15, GameData.CurrentPlayers[0].ScoreManager.CurrentLevelPoints);
            Assert.Equal(LevelState.Playing, level.LevelState);

            // A level may switch the flame by itself to a colour still standing.
            level = Load("PlayLevel", Difficulty.Normal);
            // 0.1 s is enough for PlayLevel to set the flame to red by itself.
            Play(level, 0.1);
            Assert.Equal(GameColor.Red, level.PlayerBirds[0].Head.GameColor);
        }

        [Fact]
        public void WaterBringsTheHippoOnNormalAndDrownsTheBirdOnHardAndAStoneCrushesIt()
        {
            BennuSceneManager level = Load("WaterLevel", Difficulty.Normal);
            BirdHead head = level.PlayerBirds[0].Head;
            // From 1000 points, the hippo on Normal takes a quarter, leaving 750.
            GameData.CurrentPlayers[0].ScoreManager.CurrentLevelPoints = 1000;
            Play(level, 2);
            Assert.NotEqual(Hippo.State.Inactive, head.Hippo.CurrentState);
            Assert.Equal(750, GameData.CurrentPlayers[0].ScoreManager.CurrentLevelPoints);
            // On Normal the water does not end the level, even three seconds later.
            Play(level, 3);
            Assert.Equal(LevelState.Playing, level.LevelState);

            // On Hard the same water drowns the bird within three seconds and the level is lost.
            level = Load("WaterLevel", Difficulty.Hard);
            Play(level, 3);
            Assert.True(level.PlayerBirds[0].Head.Drowned);
            Assert.Equal(LevelState.PlayerLost, level.LevelState);

            // A stone deep in the head crushes it.
            level = Load("CrushLevel", Difficulty.Normal);
            Play(level, 2);
            Assert.Equal(BirdHead.State.Destroyed, level.PlayerBirds[0].Head.CurrentState);
            // Drowned stays false, so this loss came from the crushing stone and not from water.
            Assert.False(level.PlayerBirds[0].Head.Drowned);
            Assert.Equal(LevelState.PlayerLost, level.LevelState);
        }

        [Fact]
        public void TheEclipseTakesTheNormalTimeoutOnNormalAndTheShorterOneOnHard()
        {
            BennuSceneManager level = Load("PlayLevel", Difficulty.Normal);
            // On Normal the level is still going at 30 s and lost by 40.1 s, the 40 s that the
            // later win test times against.
            Play(level, 30);
            Assert.Equal(LevelState.Playing, level.LevelState);
            Play(level, 10.1);
            Assert.Equal(LevelState.PlayerLost, level.LevelState);

            level = Load("PlayLevel", Difficulty.Hard);
            // On Hard the level is lost within 20.1 s.
            Play(level, 20.1);
            Assert.Equal(LevelState.PlayerLost, level.LevelState);
        }

        [Fact]
        public void AQuickWinScoresTheBonusesAndNextLevelMovesThePlayerOn()
        {
            BennuSceneManager level = Load("OneColourLevel", Difficulty.Hard);
            GamePlayer player = GameData.CurrentPlayers[0];
            // Map location 0 and level 1 give Next Level a known place to move from; it ends at
            // location 1.
            player.CurrentMapLocation = 0;
            player.CurrentLevel = 1;
            // A Hard win inside two seconds earns the three bonuses named below, 20000 points in
            // all.
            Play(level, 2);
            Assert.Equal(LevelState.PlayerWon, level.LevelState);
            // Speed Freak, Faster than Sound and Unbreakable Chains.
            Assert.Equal(20000, player.ScoreManager.CurrentLevelPoints);

            // The result's first button is Next Level.
            Pad(level, 0);
            // The release just before makes this A a change from nothing held.
            Pad(level, Buttons.A);
            Assert.Equal(GameState.Level, level.GameState);
            // The level's 20000 points have reached the player's total once Next Level is taken.
            Assert.Equal(20000, player.Points);
            Assert.Equal(1, player.CurrentMapLocation);
        }

        [Fact]
        public void RestartLoadsTheLevelTheLevelNamesForARestart()
        {
            BennuSceneManager level = Load("PlayLevel", Difficulty.Normal, true);
            // Restarting PlayLevel gives three blocks and a 30 s timeout.
            Assert.Equal(3, Blocks(level).Count);
            Assert.Equal(30, level.Timeout);
        }

        /// <summary>The tutorial as BennuGame.InitializeTutorial makes it, on its own keyboard.</summary>
        TutorialSceneManager NewTutorial(KeyboardInputComponent keyboard)
        {
            // NewGame comes first, so the tutorial is built on freshly loaded data at Normal with
            // the clock at zero.
            NewGame(Difficulty.Normal);
            Game game = TestGame.Current;
            PhysicsSimulator physicsSimulator = new PhysicsSimulator(new Vector2(0, 270), 800, 1200);
            TutorialSceneManager tutorial = new TutorialSceneManager(game, physicsSimulator, TestGame.Sound, new GamepadInputComponent(game),
                keyboard, new MouseInputComponent(game), GameEditMode.Release);
            // Initialize is called by hand after construction and before any Play.
            tutorial.Initialize(game);
            return tutorial;
        }

        static void Escape(KeyboardInputComponent keyboard)
        {
            // Down then up, so the component sees one press of Escape and nothing held afterwards.
            keyboard.Update(new KeyboardState(Keys.Escape));
            keyboard.Update(new KeyboardState());
        }

        [Fact]
        public void TheTutorialsPlaygroundEndsInTheFirstLevelOnceItsBlocksAreBurnt()
        {
            TutorialSceneManager tutorial = NewTutorial(new KeyboardInputComponent(TestGame.Current));
            Play(tutorial, 0.1);
            // Start skips the cut scene.
            Pad(tutorial, Buttons.Start);
            Play(tutorial, 0.2);
            Assert.Equal(LevelState.Playing, tutorial.LevelState);
            Assert.Equal(4, Blocks(tutorial).Count);

            // The blocks are destroyed directly instead of being burnt by the bird; 3 s then lets
            // them go and the tutorial hands over to the first level.
            foreach (Block block in Blocks(tutorial))
                block.StartDestroying();
            Play(tutorial, 3);
            Assert.Equal(GameState.Level, tutorial.GameState);
            Assert.Equal(1, GameData.CurrentPlayers[0].CurrentLevel);
        }

        [Fact]
        public void TurningBennuBothWaysEndsTheTutorialsFirstHintAndEscapeLeavesTheTutorialForTheMainMenu()
        {
            KeyboardInputComponent keyboard = new KeyboardInputComponent(TestGame.Current);
            TutorialSceneManager tutorial = NewTutorial(keyboard);
            Play(tutorial, 0.1);
            Pad(tutorial, Buttons.Start);
            Play(tutorial, 0.2);
            TextFrameSequence hints = tutorial.SceneObjects.OfType<TextFrameSequence>().Single();
            // The first hint shows 0.1 s (of the clock) after the playground starts, and stays till Bennu has turned both ways.
            Thread.Sleep(150);
            Play(tutorial, 0.05);
            Assert.Equal(Frame.CurrentState.FadingIn, hints.TextFrames[0].State);
            // Stick right then left, one step each, turns Bennu both ways, which ends the first
            // hint.
            Pad(tutorial, 0, 0.5f);
            Play(tutorial, 0.05);
            Pad(tutorial, 0, -0.5f);
            Play(tutorial, 0.05);
            Pad(tutorial, 0);
            // Checked with the stick already centred: the hint is fading out.
            Assert.Equal(Frame.CurrentState.FadingOut, hints.TextFrames[0].State);

            Escape(keyboard);
            Assert.Equal(GameState.MainMenu, tutorial.GameState);
            tutorial.Dispose(TestGame.Current);
        }

        [Fact]
        public void EscapeWhileIsisSpellFliesAtBennuStartsThePlaygroundOnce()
        {
            KeyboardInputComponent keyboard = new KeyboardInputComponent(TestGame.Current);
            TutorialSceneManager tutorial = NewTutorial(keyboard);
            TextFrameSequence dialog = tutorial.SceneObjects.OfType<TextFrameSequence>().First();
            // A button skips each line (a line shows after 0.1 s and fades for 0.5 s, of the clock); Isis casts her spell as her last one goes.
            for (int i = 0; i < 20000 && dialog.FramesShown < 8; i++)
            {
                // Each pass presses A, plays one step and sleeps 1 ms, so clock-timed lines get
                // real time to show and fade; the loop stops at the eighth line or after 20000
                // passes.
                Pad(tutorial, Buttons.A);
                Play(tutorial, 0.05);
                Thread.Sleep(1);
            }
            Assert.Equal(8, dialog.FramesShown);
            // Escape is sent just after the eighth line, while the spell is still flying.
            Escape(keyboard);
            // The spell flies 12 px a frame; once it hits, Bennu would change for 1.2 s (of the clock).
            for (int i = 0; i < 100; i++)
            {
                // 100 steps of 0.05 s with 15 ms sleeps give 5 s of game time and at least 1.5 s
                // of clock, longer than the spell's 1.2 s change.
                Play(tutorial, 0.05);
                Thread.Sleep(15);
            }
            Assert.Equal(LevelState.Playing, tutorial.LevelState);
            // One bird and four blocks show the playground was started once and not built again.
            Assert.Single(tutorial.PlayerBirds);
            Assert.Equal(4, Blocks(tutorial).Count);
            tutorial.Dispose(TestGame.Current);
        }

        [Fact]
        public void AChainOfLessThanTwoBallsSwingsTheBirdAndATouchWithNoBlockFlaresTheFlameForItsWhile()
        {
            // The chain starts 1 px over the stone below: one ball.
            BennuSceneManager level = Load("PlayLevel", Difficulty.Normal);
            PlayerBird bird = level.PlayerBirds[0];
            Play(level, 0.1);
            // Moving the head to (400, 430) puts the chain's start just over the stone, leaving
            // room for one ball.
            bird.Head.Body.Position = new Vector2(400, 430);
            Pad(level, Buttons.A);
            Assert.Equal(BirdTail.State.Created, bird.Tail.CurrentState);
            Assert.Single(bird.Tail.Balls);
            // The tail still gives a nonzero force direction with a single ball.
            Assert.NotEqual(Vector2.Zero, bird.Tail.CalculateForceDirectionVector(true));

            // The flaring flame is 55 faster than the 15 of its ball.
            bird.Head.OnBlockCollision(null);
            // Null stands for a touch with no block; one 0.05 s step lets the flare take effect.
            Play(level, 0.05);
            // 70 is the ball's 15 plus the flare's 55.
            Assert.Equal(70, level.BackParticleSystem.GetEmitterGroup("BennuFire0").Emitters[0].ParticleSpeed);
        }

        [Fact]
        public void WonJustAfterTheEclipseIsCompleteTheMoonMovesAway()
        {
            // The moon is complete 0.11 s before the 40 s; the block the bird touches at 39.3 s burns in 0.5 s.
            BennuSceneManager level = Load("PlayLevel", Difficulty.Normal);
            Eclipse eclipse = level.SceneObjects.OfType<BottomBar>().Single().Eclipse;
            Play(level, 39.3);
            // After 39.3 s the head is put on a block at (657, 100), whose 0.5 s burn wins the
            // level close to the 40 s mark.
            level.PlayerBirds[0].Head.Body.Position = new Vector2(657, 100);
            // Plays on in 0.05 s steps until the level leaves Playing, however long that takes.
            while (level.LevelState == LevelState.Playing)
                Play(level, 0.05);
            Assert.Equal(LevelState.PlayerWon, level.LevelState);

            // Draws only the eclipse, front layer, so the brightness measured is the eclipse's
            // alone.
            Action<SpriteBatch> drawBack = spriteBatch =>
            {
                spriteBatch.Begin();
                eclipse.Draw(spriteBatch, ScreenLayer.Front, new GameTime());
                spriteBatch.End();
            };
            // Brightness is read at the win and again 0.5 s later; a higher value shows the moon
            // moving away.
            long dark = LevelTests.Brightness(drawBack);
            Play(level, 0.5);
            Assert.True(LevelTests.Brightness(drawBack) > dark);
        }
    }
}
