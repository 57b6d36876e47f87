/*
 * Exercises the scene manager from a test game: texture caching, the order of its scene objects,
 * picking one under the mouse, key actions, disposal, XML round trips of an object's generic
 * attributes, and saving then reloading a level. Each test calls NewSceneManager first, because
 * that call sets the static game and keyboard which the KeyScene and CountingContentManager
 * constructors read. Boxes and drawings register through the scene manager they are built with.
 * The final test uses the shipped game data and levels through TestGame.
 */
using System;
using System.Xml;
using BennuGameObjects;
using BennuGameObjects.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerXNAGame.Components.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectGlobals;
using Xunit;

namespace Bennu.Tests
{
    public class SceneTests
    {
        // A 20x20 box with a body, as the level's obstacles are.
        class Box : EditableSceneObject
        {
            /// <summary>
            /// The body is finalized in the constructor, so a box has its Body even if it is never
            /// added, as the removed box below is.
            /// </summary>
            public Box(SceneManager sceneManager, Vector2 position) : base(sceneManager) { FinalizeBody(position); }

            protected override Body CreateBody()
            {
                Body box = BodyFactory.Instance.CreateRectangleBody(20, 20, 1);
                // The geom is what gives the box a shape to hit, so it can be found under the
                // mouse.
                GeomFactory.Instance.CreateRectangleGeom(box, 20, 20);
                return box;
            }

            /// <summary>
            /// Empty because the tests never draw.
            /// </summary>
            public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime) { }
        }

        // A scene that takes a key, as the cut scenes do in their constructors.
        class KeyScene : SceneManager
        {
            public int Hits;

            /// <summary>
            /// Reads the static game and keyboard, so NewSceneManager must assign them before this
            /// runs.
            /// </summary>
            public KeyScene(PhysicsSimulator physicsSimulator)
                : base(game, physicsSimulator, null, new GamepadInputComponent(game), keyboard, new MouseInputComponent(game), new Vector2(0, 100), GameEditMode.Release)
            {
                // PressEnter sends a pressed state and then a released one, which makes one key-up
                // for this action each time.
                keyboardInputComponent.AddKeyAction(new KeyUpAction(Keys.Enter, Hit));
            }

            void Hit() { Hits++; }
        }

        // Hands out a new small texture for every load and counts the loads.
        class CountingContentManager : ContentManager
        {
            public int Loads;

            public CountingContentManager() : base(game.Services) { }

            /// <summary>
            /// Every load makes a new 4x2 texture whatever T is asked for, cast through object, so
            /// only the count tells a cached asset from a reloaded one.
            /// </summary>
            public override T Load<T>(string assetName) { Loads++; return (T)(object)new Texture2D(game.GraphicsDevice, 4, 2); }
        }

        static Game game;
        static KeyboardInputComponent keyboard;

        static KeyScene NewSceneManager()
        {
            // Current points Globals.ContentManager back at the game's content, so the counting
            // manager must be assigned after it.
            game = TestGame.Current;
            Globals.ContentManager = new CountingContentManager();
            keyboard = new KeyboardInputComponent(game);
            return new KeyScene(new PhysicsSimulator(new Vector2(0, 500), 800, 1200));
        }

        static void PressEnter()
        {
            keyboard.Update(new KeyboardState(Keys.Enter));
            keyboard.Update(new KeyboardState());
        }

        [Fact]
        public void SceneManagerCachesTexturesPicksTheTopObjectAndLeavesTheGameOnDispose()
        {
            KeyScene sceneManager = NewSceneManager();
            Assert.Contains(sceneManager, game.Components);
            Assert.NotNull(sceneManager.TextureCache["FrameCorner"]);

            CountingContentManager content = (CountingContentManager)Globals.ContentManager;
            int loads = content.Loads;
            DrawingSceneObject sky = new DrawingSceneObject(sceneManager, "Backgrounds\\Sky", Vector2.Zero, false, Vector2.Zero);
            new DrawingSceneObject(sceneManager, "Backgrounds\\Sky", Vector2.Zero, false, Vector2.Zero);
            // Two drawings of the same path cost only one load, because the second one is served
            // from TextureCache.
            Assert.Equal(loads + 1, content.Loads);
            Assert.NotNull(sceneManager.TextureCache["Backgrounds\\Sky"]);

            Box under = new Box(sceneManager, new Vector2(300, 300));
            Box over = new Box(sceneManager, new Vector2(310, 300));
            Box apart = new Box(sceneManager, new Vector2(500, 300));
            sceneManager.AddSceneObject(sky);
            sceneManager.AddSceneObject(under);
            sceneManager.AddSceneObject(over);
            SceneObject removed = null;
            sceneManager.OnRemoveSceneObject += delegate(SceneObject sceneObject) { removed = sceneObject; };
            // The apart box was never added, yet removing it still raises OnRemoveSceneObject.
            sceneManager.RemoveSceneObject(apart);
            Assert.Same(apart, removed);
            // The objects stay in the order they were added.
            Assert.Equal(new SceneObject[] { sky, under, over }, sceneManager.SceneObjects);

            // The mouse is on the screen: the scene point less the screen offset.
            Func<float, float, Vector2> mouseAt = (x, y) => new Vector2(x, y) - sceneManager.ScreenOffset;
            // If a box spans ten units either side of its position, then (305,305) lies on both
            // under (290 to 310) and over (300 to 320), and the later-added over is picked;
            // (295,305) lies on under alone.
            Assert.Same(over, sceneManager.GetSceneObjectAtMousePosition(mouseAt(305, 305)));
            Assert.Same(under, sceneManager.GetSceneObjectAtMousePosition(mouseAt(295, 305)));
            // Only the box that was never added stands at (500,300), so nothing is found.
            Assert.Null(sceneManager.GetSceneObjectAtMousePosition(mouseAt(500, 300)));
            Assert.Same(under, sceneManager.GetBodyOwner(under.Body));

            sceneManager.SwitchGameStateTo(GameState.MainMenu);
            PressEnter();
            sceneManager.Dispose(game);
            // This press comes after Dispose, so Hits stays at the one from before.
            PressEnter();
            Assert.Equal(1, sceneManager.Hits);
            Assert.DoesNotContain(sceneManager, game.Components);
            Assert.False(sceneManager.IsActive);
            Assert.Equal(GameState.MainMenu, sceneManager.GameState);
        }

        [Fact]
        public void GenericAttributesRoundTripThroughXml()
        {
            SceneManager sceneManager = NewSceneManager();
            XmlDocument document = new XmlDocument();
            XmlNode node = document.CreateNode(XmlNodeType.Element, "Box", "");
            Box box = new Box(sceneManager, new Vector2(12.5f, -3));
            box.SortDepth = 0.25f;
            Assert.True(box.SetXMLNode(document, node));

            // Built at zero, so its position can only come from the node.
            Box loaded = new Box(sceneManager, Vector2.Zero);
            loaded.SetGenericAttributesFromXmlNode(node);
            Assert.Equal(new Vector2(12.5f, -3), loaded.Position);
            Assert.Equal(0.25f, loaded.SortDepth);
        }

        [Fact]
        public void ASavedSceneLoadsAgainWithItsGravity()
        {
            // The play level has no gravity: its bird stays where it stands.
            TestGame.LoadGameData();
            BennuSceneManager level = TestGame.LoadLevel("PlayLevel");
            // The first level is disposed before the saved one loads, so only one level is in the
            // game at a time.
            Assert.True(new BennuSceneManagerFactory().SaveLevel(level, "SavedPlayLevel"));
            level.Dispose(TestGame.Current);

            BennuSceneManager again = TestGame.LoadLevel("SavedPlayLevel");
            for (int i = 1; i <= 20; i++)
                again.Update(new GameTime(TimeSpan.FromSeconds(i * 0.05), TimeSpan.FromSeconds(0.05)));
            Assert.InRange(again.PlayerBirds[0].Head.Position.Y, 295, 305);
            again.Dispose(TestGame.Current);
        }
    }
}
