/*
 * Drives the main menu through a real keyboard component and a hand-stepped game clock, checking
 * that player choices, music volume, screen size, key bindings and high-score initials reach
 * GameData and, in several tests, survive a save and reload. Each test starts with NewMainMenu,
 * which points the save folder at a per-process temp directory, writes a copy of Game.xml with
 * Player1's points swapped in and loads it. Input then flows through Press, which feeds key-down
 * and key-up states into the shared static keyboard, and Update, which advances the menu frame by
 * frame; OpenPane and Click combine the two to reach a pane or a button. Because keyboard is
 * assigned only in NewMainMenu, each test calls it before any key is pressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BennuGameObjects.Data;
using BennuGameObjects.Menu;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerXNAGame.Components.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ProjectGlobals;
using Xunit;

namespace Bennu.Tests
{
    // The main menu's player selection, options and extras, driven by keys as BennuGame joins them,
    // with the save going to a container in a folder of the test's own.
    public class OptionsTests
    {
        /// <summary>
        /// Replaced by every NewMainMenu call; a menu built by hand later in a test must be given
        /// this same instance, since it is the only one Press drives.
        /// </summary>
        static KeyboardInputComponent keyboard;
        /// <summary>
        /// Running game time handed to the menu; nothing resets it, so it keeps growing across the
        /// tests of a run and every GameTime is later than the one before.
        /// </summary>
        static double seconds;

        // Loads the game data (Player1's points given), makes Players[0] current as BennuGame does and opens the main menu.
        static MainMenuSceneManager NewMainMenu(string player1Points = "Points=\"0\" CoopPoints=\"0\"")
        {
            // Points the per-user data directory, in the XDG convention, at a temp folder named
            // after this process, so the save container is written there and not into the user's
            // real data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "bennu-options-tests-" + Environment.ProcessId));
            Game game = TestGame.Current;
            keyboard = new KeyboardInputComponent(game);
            // The selector is begun and ended at once, so the device comes back synchronously,
            // with no callback or state object.
            GlobalSettings.Instance.StorageDevice = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null));
            GlobalSettings.Instance.StorageDeviceState = StorageDeviceState.Saved;
            string path = Path.Combine(Path.GetTempPath(), "bennu-options-tests-" + Environment.ProcessId + ".xml");
            // Only the first match of the zero-points pair is replaced, which the method comment
            // makes Player1's entry; with the default argument the text goes back unchanged, while
            // the high-score tests pass Points="9500" CoopPoints="7000".
            File.WriteAllText(path, new Regex("Points=\"0\" CoopPoints=\"0\"").Replace(File.ReadAllText("Content/Data/Game.xml"), player1Points, 1));
            TestGame.LoadGameData(path);
            // NewHighScore is static and would otherwise carry over from an earlier test.
            GameData.NewHighScore = -1;
            // The keyboard passed here is the one Press feeds, which is how the tests' keystrokes
            // reach this menu.
            return new MainMenuSceneManager(game, new PhysicsSimulator(new Vector2(0, 500), 800, 1113), TestGame.Sound, new GamepadInputComponent(game),
                keyboard, new MouseInputComponent(game), GameEditMode.Release, true);
        }

        // Saves as the game does and loads the save back from the container as the game does at start-up.
        static List<GamePlayer> SaveAndLoad()
        {
            Assert.True(GameData.SaveToFile());
            // Clears MapLocations so LoadFromFile does not find them still in memory from the load
            // that NewMainMenu did.
            GameData.MapLocations = null;
            GameData.LoadFromFile();
            // Returns whatever list the reload has just put in GameData.Players, so callers index
            // the reloaded players and not the earlier ones.
            return GameData.Players;
        }

        /// <summary>
        /// Each frame is one fixed 1/60 s step built on the shared running total; 120 frames move
        /// the clock two seconds on, and 20 frames a third of a second.
        /// </summary>
        static void Update(MainMenuSceneManager menu, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                seconds += 1 / 60.0;
                menu.Update(new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(1 / 60.0)));
            }
        }

        // Presses and lets go of each key, the menu's 200 ms input guard apart; Enter held when hold is set.
        static void Press(bool holdEnter, params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                // The wait is real time, not simulated: Press never advances the seconds field, so
                // the input guard must be timed by the clock, and 210 ms leaves a margin over its
                // 200.
                Thread.Sleep(210);
                // Down and then up as two separate states, so the component sees one fresh press
                // per key; with holdEnter both states still carry Enter, so a grabbed dial or
                // tweaker stays grabbed across the keys.
                keyboard.Update(holdEnter ? new KeyboardState(Keys.Enter, key) : new KeyboardState(key));
                keyboard.Update(holdEnter ? new KeyboardState(Keys.Enter) : new KeyboardState());
            }
        }

        // Highlights a main button with the arrows, presses Enter and waits for the pane to come down.
        static void OpenPane(MainMenuSceneManager menu, int rightPresses)
        {
            for (int i = 0; i < rightPresses; i++)
                Press(false, Keys.Right);
            Press(false, Keys.Enter);
            // Runs at most 3000 frames, 50 s of game time, until the pane reports Down; the assert
            // then fails the test instead of letting it loop forever.
            for (int i = 0; i < 3000 && menu.CurrentViewState != MainMenuSceneManager.ViewState.Down; i++)
                Update(menu, 1);
            Assert.Equal(MainMenuSceneManager.ViewState.Down, menu.CurrentViewState);
        }

        static void Click(MainMenuSceneManager menu, Vector2 scenePosition)
        {
            // Hit testing takes screen coordinates, so the scene position has the menu's scroll
            // offset taken off; only MouseUp is sent, and one frame follows so the menu acts on
            // it.
            Vector2 screen = scenePosition - menu.ScreenOffset;
            menu.GetSceneObjectAtMousePosition(screen).MouseUp(screen);
            Update(menu, 1);
        }

        [Fact]
        public void TheOnePlayerPaneShowsThePlayerSelectionWhereAProfileIsChosenAndDeleted()
        {
            MainMenuSceneManager menu = NewMainMenu();
            // With no Right presses the first main button, the one-player pane, stays highlighted.
            OpenPane(menu, 0);
            PlayerSelectionPanel panel = menu.SceneObjects.OfType<PlayerSelectionPanel>().Single();
            Assert.True(menu.ShowingPlayerSelection);

            // Clicking the second label makes Player2 the one current player.
            Click(menu, panel.PlayerLabels[1].Position);
            Assert.Equal("Player2", GameData.CurrentPlayers.Single().Name);

            // Delete, then Ok in its place.
            Click(menu, panel.Position + new Vector2(132, 290));
            Click(menu, panel.Position + new Vector2(40, 290));
            // With Player2 deleted the selection falls back to Player1 and the panel is left with
            // a single label.
            Assert.Equal("Player1", GameData.CurrentPlayers.Single().Name);
            Assert.Single(panel.PlayerLabels);
            // Only Player1 remains after the save and reload, so the deletion reached the stored
            // players and not just the panel.
            Assert.Equal(new[] { "Player1" }, SaveAndLoad().Select(p => p.Name));
        }

        [Fact]
        public void TheMusicDialTurnsWithEnterHeldAndDownAndTheVolumeIsSavedWithThePlayer()
        {
            MainMenuSceneManager menu = NewMainMenu();
            // Two Right presses highlight the third main button, the options pane holding the
            // dial.
            OpenPane(menu, 2);
            Press(false, Keys.Left);
            // Enter goes down outside Press so it stays held through all five Downs, each turning
            // the dial; the empty state after them lets it go.
            keyboard.Update(new KeyboardState(Keys.Enter));
            Press(true, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down);
            keyboard.Update(new KeyboardState());

            float volume = GameData.Players[0].MusicVolume;
            // A band rather than an exact value, since the volume is the result of five float
            // steps.
            Assert.InRange(volume, 0.65f, 0.7f);
            // The dial sets the song volume at once, not only the player's stored value.
            Assert.Equal(volume, TestGame.Sound.SongVolume);
            Assert.Equal(volume, SaveAndLoad()[0].MusicVolume, 3);
        }

        [Fact]
        public void TheSecondPlayersKeysAreRebound_AfterSwitchingToThePadAndBack_AndSavedForHimAlone()
        {
            MainMenuSceneManager menu = NewMainMenu();
            OpenPane(menu, 2);
            // Player 1's gizmo, player 2's gizmo (chosen), down to the keyboard slider.
            Press(false, Keys.Right, Keys.Right, Keys.Enter);
            // Gives the menu 120 frames, two seconds of game time, to act on the choice before the
            // next keys.
            Update(menu, 120);
            Press(false, Keys.Down, Keys.Enter);
            Update(menu, 240);
            // Enter on the keyboard slider moved player 2 from keyboard to pad.
            Assert.Equal(GamePlayer.ControlDevice.Gamepad, GameData.Players[1].SelectedControlDevice);

            // A second Enter moves him back to the keyboard, after which the keys for binding are
            // read.
            Press(false, Keys.Enter);
            Update(menu, 240);
            // J is pressed both before and after Enter; only the four keys after Enter end up
            // bound, as left, right, chain and roll in that order.
            Press(false, Keys.J, Keys.Enter, Keys.J, Keys.L, Keys.I, Keys.K);
            // Mouse input is not disabled once the last of the four keys is taken.
            Assert.False(menu.MouseDisabled);

            List<GamePlayer> players = SaveAndLoad();
            Assert.Equal(GamePlayer.ControlDevice.Keyboard, players[1].SelectedControlDevice);
            Assert.Equal(new[] { Keys.J, Keys.L, Keys.I, Keys.K }, new[] { players[1].KeyboardData.LeftKey, players[1].KeyboardData.RightKey, players[1].KeyboardData.ChainKey, players[1].KeyboardData.RollKey });
            // Player 1 keeps Left as his left key, so the rebinding touched player 2 alone.
            Assert.Equal(Keys.Left, players[0].KeyboardData.LeftKey);
        }

        [Fact]
        public void TheScreenSizeTweakerIsRightOfTheKeyboardSlider_ShrinksWhileEnterAndDownAreHeld_AndTheSizeIsSavedWithThePlayer()
        {
            MainMenuSceneManager menu = NewMainMenu();
            // From 0.9, twenty frames with Enter and Down held end at 0.85, while 120 frames in
            // the next test reach the floor of 0.7.
            Assert.Equal(0.9f, GlobalSettings.Instance.Scale);
            OpenPane(menu, 2);
            // Right, Right, Down, Right reaches the tweaker to the right of the keyboard slider.
            Press(false, Keys.Right, Keys.Right, Keys.Down, Keys.Right);
            keyboard.Update(new KeyboardState(Keys.Enter));
            // Enter alone first and then Enter with Down, so the tweaker is grabbed before it
            // starts shrinking.
            keyboard.Update(new KeyboardState(Keys.Enter, Keys.Down));
            Update(menu, 20);
            // Down is let go with Enter still held; the next 20 frames check that the size stops
            // changing once Down is up.
            keyboard.Update(new KeyboardState(Keys.Enter));
            Update(menu, 20);
            Assert.Equal(0.85f, GlobalSettings.Instance.Scale, 3);

            SaveAndLoad();
            Assert.Equal(0.85f, GameData.Players[0].ScreenScale, 3);
            // Scale is put back to 0.9 so the next check shows AddCurrentPlayer restoring the
            // player's saved 0.85 and not a leftover value.
            GlobalSettings.Instance.Scale = 0.9f;
            GameData.AddCurrentPlayer(GameData.Players[0].Name, PlayerIndex.One);
            Assert.Equal(0.85f, GlobalSettings.Instance.Scale, 3);
        }

        [Fact]
        public void HoldingTheScreenSizeTweakerDownStopsAtTheSmallestSize_AndANewSecondPlayerLeavesTheSize()
        {
            MainMenuSceneManager menu = NewMainMenu();
            OpenPane(menu, 2);
            Press(false, Keys.Right, Keys.Right, Keys.Down, Keys.Right);
            keyboard.Update(new KeyboardState(Keys.Enter));
            keyboard.Update(new KeyboardState(Keys.Enter, Keys.Down));
            // 120 frames with Down held would shrink well past one step, so ending at 0.7 shows
            // the tweaker stopping at its smallest size.
            Update(menu, 120);
            keyboard.Update(new KeyboardState());
            Assert.Equal(0.7f, GlobalSettings.Instance.Scale, 3);

            // Adding a player named Newcomer as the second player leaves the global scale at 0.7.
            GameData.AddCurrentPlayer("Newcomer", PlayerIndex.Two);
            Assert.Equal(0.7f, GlobalSettings.Instance.Scale, 3);
        }

        [Fact]
        public void TheMainMenuTakesKeysWhileNoPlayerIsCurrent()
        {
            MainMenuSceneManager menu = NewMainMenu();
            // The menu is left with no current player before the keys are sent.
            GameData.CurrentPlayers.Clear();
            Press(false, Keys.Right, Keys.Enter);
            Update(menu, 1);
            Assert.Equal(MainMenuSceneManager.ViewState.Top, menu.CurrentViewState);
        }

        [Fact]
        public void ANewHighScoreIsInsertedInOrderAndTheExtrasTakeItsInitials_AloneAndInCoop()
        {
            // Player1 scores 9500 alone and 7000 in coop.
            NewMainMenu("Points=\"9500\" CoopPoints=\"7000\"");
            // The won level also opened the next world.
            GameData.CurrentPlayers[0].WorldUnblocked = 1;
            // A second menu is built after UpdateHighScores, on the same keyboard, and it is the
            // one that takes the initials typed next.
            GameData.UpdateHighScores();
            Game game = TestGame.Current;
            MainMenuSceneManager menu = new MainMenuSceneManager(game, new PhysicsSimulator(new Vector2(0, 500), 800, 1113), TestGame.Sound,
                new GamepadInputComponent(game), keyboard, new MouseInputComponent(game), GameEditMode.Release, true);
            // The digit is not taken, so B, 1, E, N leaves the initials BEN.
            Press(false, Keys.B, Keys.D1, Keys.E, Keys.N);
            // 9500 lands second, between the 10000 and 9000 entries, and the table holds ten
            // entries afterwards.
            Assert.Equal(new[] { "Ra", "BEN", "Isis" }, GameData.Highscores.Take(3).Select(h => h.PlayerName));
            Assert.Equal(new[] { 10000, 9500, 9000 }, GameData.Highscores.Take(3).Select(h => h.Points));
            Assert.Equal(10, GameData.Highscores.Count);

            GameData.GameplayMode = GameplayMode.CoOp;
            // Player2 joins on the second pad, so the coop entry is a pair; three letters are
            // typed for each player, ABC then XYZ, and joined with a plus.
            GameData.AddCurrentPlayer(GameData.Players[1].Name, PlayerIndex.Two);
            GameData.UpdateHighScores();
            menu = new MainMenuSceneManager(game, new PhysicsSimulator(new Vector2(0, 500), 800, 1113), TestGame.Sound,
                new GamepadInputComponent(game), keyboard, new MouseInputComponent(game), GameEditMode.Release, true);
            Press(false, Keys.A, Keys.B, Keys.C, Keys.X, Keys.Y, Keys.Z);
            // The new pair lands at index 2 of the coop table, between two existing pairs.
            Assert.Equal(new[] { "Osiris+Horus", "ABC+XYZ", "Thoth+Anubis" }, GameData.CoopHighscores.Skip(1).Take(3).Select(h => h.PlayerName));
            Assert.Equal(5, GameData.CoopHighscores.Count);
        }

        [Fact]
        public void TheFirstPlayerInCoopCorrectsHisInitialsWithBackspace()
        {
            NewMainMenu("Points=\"9500\" CoopPoints=\"7000\"");
            GameData.GameplayMode = GameplayMode.CoOp;
            GameData.AddCurrentPlayer(GameData.Players[1].Name, PlayerIndex.Two);
            GameData.UpdateHighScores();
            Game game = TestGame.Current;
            // Built and not kept; the keys below still reach it through the shared keyboard
            // component.
            new MainMenuSceneManager(game, new PhysicsSimulator(new Vector2(0, 500), 800, 1113), TestGame.Sound,
                new GamepadInputComponent(game), keyboard, new MouseInputComponent(game), GameEditMode.Release, true);
            // Q is typed and then erased by Back, so the first player's initials still end as ABC
            // before the second player types XYZ.
            Press(false, Keys.A, Keys.Q, Keys.Back, Keys.B, Keys.C, Keys.X, Keys.Y, Keys.Z);
            Assert.Equal("ABC+XYZ", GameData.CoopHighscores[2].PlayerName);
        }
    }
}
