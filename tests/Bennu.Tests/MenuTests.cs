/*
 * Starts the game through TestGame and drives it as a player would. Keys, mouse positions and
 * stepped frames move it between splash screen, intro, main menu, map, tutorial and exit. The
 * tests check which scene manager is showing and what the menu objects report. Start clears the
 * storage folder, optionally writes an edited Game.xml there as the saved game, and resets a few
 * static GameData fields before restarting, because GameData and GlobalSettings.Instance are
 * shared statics that other tests change. The last test runs the built game as a separate process
 * to see its crash screen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BennuGameObjects.CutSequences;
using BennuGameObjects.Data;
using BennuGameObjects.Menu;
using BennuGameObjects.PuppetTheatre;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using ProjectGlobals;
using Xunit;

namespace Bennu.Tests
{
    /// <summary>
    /// The game as a player starts it: BennuGame switching its scene managers, driven through its input components.
    /// </summary>
    public class MenuTests
    {
        // The storage device's folder for these tests (the stand-in puts containers under the local data folder).
        static readonly string storage = Path.Combine(Path.GetTempPath(), "BennuMenuTests");
        /// <summary>
        /// The saved Game.xml inside the storage folder: tests write it to seed progress and read
        /// it after exit.
        /// </summary>
        static readonly string savedGameXml = Path.Combine(storage, "Bennu", "Content", "Data", "Game.xml");

        /// <summary>
        /// Starts the game with the shipped Game.xml, changed by edit and saved to the storage folder when given.
        /// </summary>
        static TestGame Start(Func<string, string> edit)
        {
            // Content paths below are relative, so the working directory is set to the test output
            // folder first.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // Points the user data folder at the test folder before the restart, so the game's
            // storage uses it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", storage);
            // Deleting the folder means each start has no saved game unless edit writes one.
            if (Directory.Exists(storage))
                Directory.Delete(storage, true);
            if (edit != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(savedGameXml));
                // The edited copy of the shipped Game.xml becomes the saved game.
                File.WriteAllText(savedGameXml, edit(File.ReadAllText("Content/Data/Game.xml")));
            }
            // These statics survive between tests, so they are set back to starting values before
            // the restart.
            GameData.MapLocations = null;
            GameData.NewHighScore = -1;
            GameData.GameplayMode = GameplayMode.SinglePlayer;
            return TestGame.Current.Restart();
        }

        /// <summary>
        /// Replaces the empty CompletedLevels element with one MapLocation holding levels 0 to
        /// completed - 1 at 100 points each; completed 3 gives levels 0, 1 and 2. It also sets
        /// every LevelCount of 2 that is followed by CoOpLevelCount to desertLevelCount. A replace
        /// that finds no match leaves the XML unchanged.
        /// </summary>
        static string WithProgress(string xml, string desertLevelCount, int completed)
        {
            string levels = "";
            for (int i = 0; i < completed; i++)
                levels += "<CompletedLevel Level=\"" + i + "\" Points=\"100\" />";
            return xml.Replace("<CompletedLevels />", "<CompletedLevels><MapLocation>" + levels + "</MapLocation></CompletedLevels>")
                .Replace("LevelCount=\"2\" CoOpLevelCount", "LevelCount=\"" + desertLevelCount + "\" CoOpLevelCount");
        }

        [Fact]
        public void TheStartMakesTheFirstPlayerOfTheSavedGameXmlCurrentWithHisVolumes()
        {
            // With no saved game, the shipped first player is current and the splash screen comes
            // first.
            TestGame game = Start(null);
            Assert.Equal("Player1", GameData.CurrentPlayers.Single().Name);
            Assert.IsType<SplashScreenSceneManager>(game.Scene);

            // The replaced text must match the shipped XML exactly, or the volumes stay as shipped
            // and the assertions fail.
            game = Start(xml => xml.Replace("Player1", "Saved").Replace("FXVolume=\"0.3\" MusicVolume=\"0.75\" ScreenScale", "FXVolume=\"0.2\" MusicVolume=\"0.4\" ScreenScale"));
            Assert.Equal("Saved", GameData.CurrentPlayers.Single().Name);
            SoundManagerComponent sound = game.Components.OfType<SoundManagerComponent>().Single();
            Assert.Equal(0.2f, sound.FxVolume);
            Assert.Equal(0.4f, sound.SongVolume);
        }

        [Fact]
        public void TheSplashScreenGoesOnToTheIntroOnAKeyOrAClick()
        {
            TestGame game = Start(null);
            // The key is pressed first, and the scene manager switches on the next step.
            game.Key(Keys.A);
            game.Step(1);
            Assert.IsType<IntroSequenceSceneManager>(game.Scene);

            game = Start(null);
            MouseInputComponent mouse = game.Components.OfType<MouseInputComponent>().Single();
            // Fed straight to the mouse component, a single pressed frame is enough to leave the
            // splash screen.
            mouse.Update(new MouseState(400, 300, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            game.Step(1);
            Assert.IsType<IntroSequenceSceneManager>(game.Scene);
        }

        [Fact]
        public void EscapeSkipsTheIntroToTheMainMenu()
        {
            TestGame game = Start(null);
            // Enter also leaves the splash screen; Escape then skips the whole intro in one step.
            game.Key(Keys.Enter);
            game.Step(1);
            Assert.IsType<IntroSequenceSceneManager>(game.Scene);
            game.Key(Keys.Escape);
            game.Step(1);
            Assert.IsType<MainMenuSceneManager>(game.Scene);
        }

        [Fact]
        public void TheIntrosSpellBlowsBennusCrownOffFromWhereItIsAndHisPartsStopWhenTheViewScrollsUp()
        {
            TestGame.LoadGameData();
            // A keyboard component of its own drives the intro, which is built outside the game's
            // scene switching, so it updates only when the test calls it.
            KeyboardInputComponent keyboard = new KeyboardInputComponent(TestGame.Current);
            IntroSequenceSceneManager intro = TestGame.NewSequence<IntroSequenceSceneManager>(keyboard);
            // Single also checks that exactly one puppet has a Wing segment.
            Puppet bennu = intro.SceneObjects.OfType<Puppet>().Single(puppet => puppet.PuppetSegments.ContainsKey("Wing"));
            PuppetTexture[] parts = { bennu.PuppetSegments["Head"].PuppetTextures[4], bennu.PuppetSegments["Wing"].PuppetTextures[0],
                bennu.PuppetSegments["LeftLeg"].PuppetTextures[0], bennu.PuppetSegments["RightLeg"].PuppetTextures[0] };
            Vector2 crownAt = parts[0].Position;
            double time = 0;
            // Each call advances the intro in 0.05 s steps and keeps a running total, so the clock
            // never goes back.
            Action<int> run = delegate(int updates)
            {
                for (int i = 0; i < updates; i++)
                {
                    time += 0.05;
                    intro.Update(new GameTime(TimeSpan.FromSeconds(time), TimeSpan.FromSeconds(0.05)));
                }
            };
            // Enter skips each line (a line shows after up to 3 s and fades for 0.5 s, of the clock) till Set's spell blows Bennu apart.
            Action<Func<bool>> skipUntil = delegate(Func<bool> done)
            {
                // Each round presses and releases Enter, runs one update and sleeps 1 ms so that
                // wall-clock time moves too. After 20000 rounds it stops and the assertion fails.
                for (int i = 0; i < 20000 && !done(); i++)
                {
                    keyboard.Update(new KeyboardState(Keys.Enter));
                    keyboard.Update(new KeyboardState());
                    run(1);
                    Thread.Sleep(1);
                }
                Assert.True(done());
            };
            // The spell has started once a modifier sits on the crown.
            skipUntil(() => parts[0].PuppetModifiers.Count > 0);
            run(1);
            // One update later the crown has moved at most 6 units, so it starts from where it was
            // instead of jumping.
            Assert.InRange(Vector2.Distance(crownAt, parts[0].Position), 0, 6);

            // Bennu's last line goes and the view scrolls up: the parts stay where they have flown.
            skipUntil(() => intro.ScreenOffset.Y < 590);
            Vector2[] positions = parts.Select(part => part.Position).ToArray();
            float[] rotations = parts.Select(part => part.Rotation).ToArray();
            run(10);
            // Ten more updates must leave every position and rotation exactly as it was.
            Assert.Equal(positions, parts.Select(part => part.Position).ToArray());
            Assert.Equal(rotations, parts.Select(part => part.Rotation).ToArray());
            // Disposed explicitly, since the test created it rather than the game's scene
            // switching.
            intro.Dispose(TestGame.Current);
        }

        [Fact]
        public void TheMouseHoversTheMainMenuButtonUnderItAndEnterClicksIt()
        {
            TestGame game = Start(null).ToMainMenu();
            // Near the outer edge of the exit button, far from the screen centre, where a point scaled twice misses it.
            MainMenuButton exit = game.Menu.SceneObjects.OfType<MainMenuButton>().ElementAt(4);
            // 0.8 of the head radius right of its centre: still inside the head, but far enough
            // out to fail if the point were scaled twice.
            game.MouseAt(exit.Head.Body.Position + new Vector2(exit.Head.Radius * 0.8f, 0));
            Assert.Same(exit, game.Menu.HoveredSceneObject);
            // Enter clicks whatever button the mouse hovers.
            game.Key(Keys.Enter);
            Assert.Same(exit, game.Menu.ClickedButton);
        }

        [Fact]
        public void TwoPlayersOpensTheMapWithTheSecondPlayer()
        {
            // Open(1) opens the second entry; the test expects co-op mode with both shipped
            // players current.
            Start(null).ToMainMenu().Open(1);
            Assert.Equal(GameplayMode.CoOp, GameData.GameplayMode);
            Assert.Equal(new[] { "Player1", "Player2" }, GameData.CurrentPlayers.Select(player => player.Name));
        }

        [Fact]
        public void NewGameErasesTheProgressOnTheSecondClickAndTakesTheChosenDifficulty()
        {
            // Starts with one completed level and Hard difficulty saved, then opens the map.
            TestGame game = Start(xml => WithProgress(xml, "2", 1).Replace("CurrentDifficulty=\"Normal\"", "CurrentDifficulty=\"Hard\"")).ToMainMenu().Open(0);
            GamePlayer player = GameData.CurrentPlayers[0];
            NewGameButton newGame = game.Menu.SceneObjects.OfType<NewGameButton>().Single();
            // A point a quarter of the way across and halfway down the button, in its left half,
            // which the test expects to mean Normal.
            Vector2 normal = newGame.Position + new Vector2(game.Menu.TextureCache["MainMenu\\NewGameButton"].Width / 4f, game.Menu.TextureCache["MainMenu\\NewGameButton"].Height / 2f);

            game.MouseAt(normal);
            // The first Enter only asks for confirmation, so the progress is kept.
            game.Key(Keys.Enter);
            Assert.Equal(NewGameButton.InputState.PressedNormalOnce, newGame.CurrentInputState);
            Assert.Equal(1, player.GetCompletedLevelCount());
            // The second Enter erases the progress and takes the difficulty of the half clicked.
            game.Key(Keys.Enter);
            Assert.Equal(0, player.GetCompletedLevelCount());
            Assert.Equal(Difficulty.Normal, player.CurrentDifficulty);

            // With no progress left there is nothing to confirm: the half clicked is the difficulty.
            player.CurrentDifficulty = Difficulty.Hard;
            game.Key(Keys.Enter);
            Assert.Equal(Difficulty.Normal, player.CurrentDifficulty);
        }

        [Fact]
        public void TheMapOpensAWorldAt75PercentOfThePreviousOne()
        {
            // The first world has four levels with three done, which is 75 %, so the second world
            // shows as well.
            TestGame game = Start(xml => WithProgress(xml, "4", 3)).ToMainMenu().Open(0);
            MapSceneObject map = game.Menu.SceneObjects.OfType<MapSceneObject>().Single();
            Assert.Equal(2, map.LocationObjects.Count);

            // Removing one completed level leaves 2 of 4, which is 50 %, so after Reset only the
            // first world remains.
            GameData.CurrentPlayers[0].CompletedLevels[0].RemoveAt(2);
            map.Reset();
            Assert.Single(map.LocationObjects);
        }

        [Fact]
        public void AWorldPastTheNextOpensOnlyAt75PercentOfTheWorldBeforeIt()
        {
            // Three worlds of four levels: three of the first done, one of the second.
            TestGame game = Start(xml => xml.Replace("<CompletedLevels />", "<CompletedLevels><MapLocation><CompletedLevel Level=\"0\" Points=\"100\" />"
                    + "<CompletedLevel Level=\"1\" Points=\"100\" /><CompletedLevel Level=\"2\" Points=\"100\" /></MapLocation>"
                    + "<MapLocation><CompletedLevel Level=\"0\" Points=\"100\" /></MapLocation></CompletedLevels>")
                .Replace("LevelCount=\"2\"", "LevelCount=\"4\"")
                .Replace("</MapLocations>", "<MapLocation Name=\"Nile\" BirdPart=\"Tail\" FontColor=\"120, 200, 255\" Pos=\"600, 100\" NamePos=\"0, 40\" "
                    + "SelectionRect=\"0, 0, 120, 60\" LevelCount=\"4\" CoOpLevelCount=\"1\" /></MapLocations>")).ToMainMenu().Open(0);
            // Three of four done in the first world opens the second, but one of four in the
            // second does not open the third, so two worlds show.
            Assert.Equal(2, game.Menu.SceneObjects.OfType<MapSceneObject>().Single().LocationObjects.Count);
        }

        [Fact]
        public void AWorldOnTheMapOpenedAgainAnswersAClickOnce()
        {
            TestGame game = Start(null).ToMainMenu();
            MapSceneObject map = game.Menu.SceneObjects.OfType<MapSceneObject>().Single();
            int clicks = 0;
            // Attached once before the map is opened twice; the second opening must not make a
            // click count twice.
            map.OnMapLocationClick += (sceneObject, mousePos) => clicks++;
            game.Open(0);
            game.Key(Keys.Enter);
            // Steps until the view is back at the top before the map is opened again.
            game.StepUntil(() => game.Menu.CurrentViewState == MainMenuSceneManager.ViewState.Top);
            game.Open(0);

            // Body positions are in scene space; subtracting the screen offset gives the position
            // the test passes as the mouse position.
            Vector2 desert = map.LocationObjects[0].Body.Position - game.Menu.ScreenOffset;
            game.Menu.GetSceneObjectAtMousePosition(desert).MouseUp(desert);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void AButtonHungRightUnderTheTopHasNoRopeAndIsDrawn()
        {
            TestGame game = Start(null).ToMainMenu();
            // The first point of its rope lies in the top border.
            MainMenuButton button = new MainMenuButton(game.Menu, new Vector2(700, 90 + 59 + 10), MainButtonType.Options);
            // Added straight to the menu's objects; the draw below must not fail even though the
            // rope has no points.
            game.Menu.SceneObjects.Add(button);
            Assert.False(button.Tail.HasPoints);
            game.Menu.Draw(new GameTime());
        }

        [Fact]
        public void TheWindBlowsTheButtonsTogetherWithTheirCollisionSound()
        {
            TestGame game = Start(null);
            // A fixed seed makes the wind, and with it the collisions, the same on every run.
            GlobalSettings.Instance.Random = new Random(3);
            game.ToMainMenu();
            // The sounds played so far, by name.
            var played = (Dictionary<string, SoundEffect>)typeof(SoundManagerComponent)
                .GetField("soundEffects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TestGame.Sound);
            // Removed first, so only a collision from here on can add it back.
            played.Remove("MainButtonCollision");
            game.StepUntil(() => played.ContainsKey("MainButtonCollision"));
            Assert.Contains("MainButtonCollision", played.Keys);
        }

        [Fact]
        public void WhenTheWindStopsItsSoundFadesFromTheLevelItBlewAt()
        {
            TestGame game = Start(null);
            GlobalSettings.Instance.Random = new Random(3);
            game.ToMainMenu();
            WindParticleFX wind = game.Menu.WindParticleFX;
            Assert.True(wind.IsBlowing);
            game.StepUntil(() => !wind.IsBlowing);
            // After the wind stops, one more step lets its sound take the volume from the last
            // force.
            game.Step(1);
            SoundEffectInstance sound = (SoundEffectInstance)typeof(WindParticleFX).GetField("windFX", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wind);
            // The expected volume is four times the horizontal force over the maximum, capped at
            // 1; a force of a tenth of the maximum gives 0.4. It is compared to two decimals.
            Assert.Equal(Math.Min(wind.WindForce.X * 4 / MainMenuSceneManager.MAX_WIND_FORCE, 1), sound.Volume, 2);
        }

        [Fact]
        public void PickingTheFirstLevelWithNoProgressStartsTheTutorial()
        {
            TestGame game = Start(null).ToMainMenu().Open(0);
            MapLocationSceneObject desert = game.Menu.SceneObjects.OfType<MapSceneObject>().Single().LocationObjects[0];

            // The mouse on the world lights its first level; a key that leads nowhere keeps it lit, Enter picks it.
            game.MouseAt(desert.Body.Position);
            game.Key(Keys.Right);
            Assert.True(desert.LevelObjects[0].Hovering);
            game.Key(Keys.Enter);
            // One step after Enter, the tutorial is the scene showing.
            game.Step(1);
            Assert.IsType<TutorialSceneManager>(game.Scene);
        }

        [Fact]
        public void TheExitButtonFallsAndTheGameSavesToTheStorageFolderOnExit()
        {
            TestGame game = Start(null).ToMainMenu();
            MainMenuSceneManager menu = game.Menu;
            // Left and then Enter are expected to reach and click the exit button.
            game.Key(Keys.Left);
            game.Key(Keys.Enter);
            game.StepUntil(() => menu.GameState == GameState.Exit);
            Assert.Equal(GameState.Exit, menu.GameState);

            // Nothing is saved while the menu runs; only Exiting writes the file.
            Assert.False(File.Exists(savedGameXml));
            game.Exiting();
            Assert.Contains("Player1", File.ReadAllText(savedGameXml));
        }

        [Fact]
        public void AnExceptionInTheGameShowsTheCrashScreen()
        {
            // A saved Game.xml without players: the start fails on Players[0].
            Directory.CreateDirectory(Path.GetDirectoryName(savedGameXml));
            // Written without Start, so the folder is not cleared and the child process reads this
            // broken file.
            File.WriteAllText(savedGameXml, "<?xml version=\"1.0\"?><Game><GamePlayers /><MapLocations /><HighScores /><CoopHighScores /></Game>");
            // The built game runs in its own process, so its crash handling can be seen without
            // ending the test run.
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", "BennuGame.dll") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardError = true };
            // Same storage folder as the other tests, so the child finds the broken Game.xml.
            startInfo.Environment["XDG_DATA_HOME"] = storage;
            using (Process process = Process.Start(startInfo))
            {
                string error = "";
                // Error output arrives line by line on another thread and is gathered here.
                process.ErrorDataReceived += (sender, e) => error += e.Data + "\n";
                process.BeginErrorReadLine();
                // Waits up to 30 s for the exception text or for the process to end.
                for (int i = 0; i < 300 && !error.Contains("ArgumentOutOfRangeException") && !process.HasExited; i++)
                    Thread.Sleep(100);
                // Three seconds more: a process still running after that is taken as showing the
                // crash screen.
                Thread.Sleep(3000);
                bool showing = !process.HasExited;
                if (showing)
                    process.Kill();
                Assert.Contains("ArgumentOutOfRangeException", error);
                Assert.True(showing, "DebugGame closed: " + error);
            }
        }
    }
}
