using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BennuGameObjects;
using BennuGameObjects.Data;
using BennuGameObjects.Menu;
using BennuGameObjects.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerXNAGame.Components.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectGlobals;
using Xunit;

// The tests share static game data, the content manager and the one game below.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bennu.Tests
{
    /// <summary>
    /// The one game of the test run: BennuGame with its device, content, sound and input components, made once and kept.
    /// (A second game's device would make its own GL context current under this one, and a game let go quits SDL,
    /// unloading GL, from its finalizer.)
    /// </summary>
    public class TestGame : BennuGame.BennuGame
    {
        static TestGame current;
        TimeSpan total;

        static TestGame()
        {
            // The shipped Content folder is copied beside the test assembly; the game reads it from its working folder.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        TestGame()
        {
            ((IGraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
            Initialize();
        }

        public static TestGame Current
        {
            get
            {
                if (current == null)
                    current = new TestGame();
                // Each access puts the game's content back into Globals.ContentManager, undoing
                // any other content manager a test installed before.
                Globals.ContentManager = current.Content;
                return current;
            }
        }

        /// <summary>
        /// Single throws unless there is exactly one sound component.
        /// </summary>
        public static SoundManagerComponent Sound { get { return Current.Components.OfType<SoundManagerComponent>().Single(); } }

        /// <summary>
        /// Loads the shipped Game.xml (or the given one) afresh, single player, its first player current.
        /// </summary>
        public static void LoadGameData(string path = "Content/Data/Game.xml")
        {
            // GameData is static and outlives each test, so every list starts empty before the
            // file is read.
            GameData.GameplayMode = GameplayMode.SinglePlayer;
            GameData.Players = new List<GamePlayer>();
            GameData.CurrentPlayers = new List<GamePlayer>();
            GameData.MapLocations = new List<MapLocation>();
            GameData.Highscores = new List<HighScore>();
            GameData.CoopHighscores = new List<HighScore>();
            GameData.LoadFromFile(path);
            // Throws if the file holds no players.
            GameData.AddCurrentPlayer(GameData.Players[0].Name, PlayerIndex.One);
        }

        /// <summary>
        /// A level as the program loads it (Content/Data/Levels, Coop/ in co-op), with input components of its own.
        /// </summary>
        public static BennuSceneManager LoadLevel(string name, bool isRestart = false)
        {
            TestGame game = Current;
            return new BennuSceneManagerFactory().LoadLevel(game, Sound, new GamepadInputComponent(game), new KeyboardInputComponent(game),
                new MouseInputComponent(game), TimeSpan.Zero, name, isRestart, GameEditMode.Release);
        }

        /// <summary>
        /// A cut sequence (the intro, the ending) as BennuGame makes it, on the given keyboard.
        /// </summary>
        public static T NewSequence<T>(KeyboardInputComponent keyboard) where T : SceneManager
        {
            TestGame game = Current;
            // T needs a public constructor taking exactly these arguments in this order, or
            // Activator throws.
            T sequence = (T)Activator.CreateInstance(typeof(T), game, new PhysicsSimulator(new Vector2(0, 500), 800, 1200), Sound,
                new GamepadInputComponent(game), keyboard, new MouseInputComponent(game), GameEditMode.Release);
            sequence.Initialize(game);
            return sequence;
        }

        /// <summary>
        /// Takes the game back to before its first update (the scenes leave, it no longer exits): the next one runs BennuGame's start.
        /// </summary>
        public TestGame Restart()
        {
            // The list is copied first because a disposed scene leaves Components while it is
            // being walked.
            foreach (SceneManager scene in Components.OfType<SceneManager>().ToList())
                scene.Dispose(this);
            // These private field names are looked up by string; if one is renamed, GetField
            // returns null and this line throws.
            typeof(BennuGame.BennuGame).GetField("sceneManagers", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, null);
            typeof(BennuGame.BennuGame).GetField("exit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, false);
            total = TimeSpan.Zero;
            // This frame is the first update, which runs BennuGame's start.
            Step(1);
            return this;
        }

        public SceneManager Scene { get { return Components.OfType<SceneManager>().Single(); } }
        public MainMenuSceneManager Menu { get { return (MainMenuSceneManager)Scene; } }

        public void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // Frames are a fixed 1/60 s, so total is the frame count over 60.
                total += TimeSpan.FromSeconds(1 / 60.0);
                Update(new GameTime(total, TimeSpan.FromSeconds(1 / 60.0)));
            }
        }

        public void StepUntil(Func<bool> done)
        {
            // Gives up after 1500 frames (25 s of game time) without failing, so callers check the
            // condition themselves.
            for (int i = 0; i < 1500 && !done(); i++)
                Step(1);
        }

        public void Key(Keys key)
        {
            Thread.Sleep(210); // the main menu's repeat guard
            KeyboardInputComponent keyboard = Components.OfType<KeyboardInputComponent>().Single();
            // Pressed then released within one update, before the frame runs.
            keyboard.Update(new KeyboardState(key));
            keyboard.Update(new KeyboardState());
            Step(1);
        }

        /// <summary>
        /// Moves the mouse over a scene point (through the screen offset and the screen matrix to window pixels).
        /// (The menu's clicks read the pointer itself, which the tests can't move: they click with Enter.)
        /// </summary>
        public void MouseAt(Vector2 scenePoint)
        {
            Thread.Sleep(110); // the main menu's hover interval
            Vector2 window = Vector2.Transform(scenePoint - Scene.ScreenOffset, GlobalSettings.Instance.ScreenMatrix);
            // Rounded to whole window pixels; all buttons are left released.
            Components.OfType<MouseInputComponent>().Single().Update(new MouseState((int)Math.Round(window.X), (int)Math.Round(window.Y), 0,
                ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
        }

        public void Exiting()
        {
            OnExiting(this, new ExitingEventArgs());
        }

        /// <summary>
        /// From the splash screen, through the intro (skipped), into the main menu.
        /// </summary>
        public TestGame ToMainMenu()
        {
            // Enter leaves the splash screen and Escape skips the intro, each followed by a frame.
            Key(Keys.Enter);
            Step(1);
            Key(Keys.Escape);
            Step(1);
            Assert.IsType<MainMenuSceneManager>(Scene);
            return this;
        }

        /// <summary>
        /// Clicks the main menu button (0 one player ... 4 exit) with Enter and waits for its pane.
        /// </summary>
        public TestGame Open(int button)
        {
            // One Right per button step, each costing the 210 ms key wait.
            for (int i = 0; i < button; i++)
                Key(Keys.Right);
            Key(Keys.Enter);
            StepUntil(() => Menu.CurrentViewState == MainMenuSceneManager.ViewState.Down);
            Assert.Equal(MainMenuSceneManager.ViewState.Down, Menu.CurrentViewState);
            Step(1);
            return this;
        }
    }
}
