/*
 * Loads whole levels through TestGame and checks gameplay outcomes: fire burning blocks, winning,
 * losing on timeout, pausing, the result frame's fade, a block-by-block building, duplicates and
 * particle effects. Most tests load OneColourLevel and advance it with Update. Update passes an
 * absolute total time with a fixed 0.05 s step, so the level's clock follows the seconds given,
 * not the number of calls. Input reaches the level through OnGamepadStateChange with built gamepad
 * states. Drawing checks render into an off-screen 800x600 target and read the pixels back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using BennuGameObjects.Data;
using BennuGameObjects.GUI;
using BennuGameObjects.PlayerBirdObjects;
using BennuGameObjects.Scene;
using BennuGameObjects.Scene.Blocks;
using BennuGameObjects.Scene.Colors;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using MercuryParticleEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Bennu.Tests
{
    /// <summary>
    /// The helpers are static and take the level as an argument, so they keep no state between
    /// tests.
    /// </summary>
    public class LevelTests
    {
        // Data/Levels/OneColourLevel.xml: three red blocks in a row, a red bird touching the first, a 30 s timeout, no borders.
        internal static BennuSceneManager LoadOneColourLevel()
        {
            // Game data is loaded first so that GameData is filled when the level is built.
            TestGame.LoadGameData();
            return TestGame.LoadLevel("OneColourLevel");
        }

        internal static void Update(BennuSceneManager level, double seconds)
        {
            // The first argument is the total game time and the second the step. Callers pass
            // rising totals; for example, Update(level, 30) after Update(level, 0.05) jumps the
            // clock to 30 s in one call.
            level.Update(new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(0.05)));
        }

        internal static int CountBlocks(BennuSceneManager level)
        {
            int count = 0;
            // Only GameBuilding objects hold blocks; every other scene object adds nothing to the
            // count.
            foreach (SceneObject sceneObject in level.SceneObjects)
            {
                if (sceneObject is GameBuilding)
                    count += ((GameBuilding)sceneObject).Blocks.Count;
            }
            return count;
        }

        /// <summary>
        /// What a drawing leaves on an 800x600 picture cleared to the given colour.
        /// </summary>
        static Color[] Drawn(Color background, Action<SpriteBatch> draw)
        {
            GraphicsDevice device = TestGame.Current.GraphicsDevice;
            // The target and the batch are disposed on return, so the pixels are copied out while
            // they are still alive.
            using (RenderTarget2D target = new RenderTarget2D(device, 800, 600))
            using (SpriteBatch spriteBatch = new SpriteBatch(device))
            {
                // Drawing goes to the target until it is unset, and that has to happen before
                // GetData reads it back.
                device.SetRenderTarget(target);
                device.Clear(background);
                draw(spriteBatch);
                device.SetRenderTarget(null);
                // One Color per pixel, row by row, so the pixel at (x, y) sits at index y * 800 +
                // x.
                Color[] pixels = new Color[800 * 600];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// Draws into an 800x600 black picture and gives the sum of its colours.
        /// </summary>
        internal static long Brightness(Action<SpriteBatch> draw)
        {
            // Adds red, green and blue of every pixel as long and ignores alpha; an untouched
            // black picture sums to 0.
            return Drawn(Color.Black, draw).Sum(pixel => (long)pixel.R + pixel.G + pixel.B);
        }

        // What a scene object draws on its layer, alone on a clear screen.
        static Color[] Drawn(SceneObject sceneObject, ScreenLayer layer)
        {
            // Cleared to transparent, so the alpha channel shows only what the object itself drew.
            return Drawn(Color.Transparent, spriteBatch =>
            {
                spriteBatch.Begin();
                // A fresh GameTime: only the object's current state is drawn, not time passing.
                sceneObject.Draw(spriteBatch, layer, new GameTime());
                spriteBatch.End();
            });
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
            // One step moves the level from Starting to Playing, and red no longer counts among
            // the existing colours.
            Assert.Equal(LevelState.Playing, level.LevelState);
            Assert.Empty(level.GetExistingGameColors());
            // Steps 0.05 s at a time up to a total of 1.95 s, stopping as soon as the state leaves
            // Playing; the fire must finish the row within that span.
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
            // Jumps the clock to 29 s, still short of the 30 s timeout.
            Update(level, 29);
            Assert.Equal(LevelState.Playing, level.LevelState);
            // At 30 s the timeout has been reached and the level is lost.
            Update(level, 30);
            Assert.Equal(LevelState.PlayerLost, level.LevelState);

            // The result's first button is Retry.
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A), PlayerIndex.One, true);
            Assert.Equal(GameState.Restart, level.GameState);
        }

        [Fact]
        public void TheResultFrameFadesInToOpaqueAndDrawsNothingOnceHidden()
        {
            BennuSceneManager level = LoadOneColourLevel();
            Update(level, 0.05);
            Update(level, 30);
            LevelResultFrame frame = level.SceneObjects.OfType<LevelResultFrame>().Single();

            // It fades in for half a second of the clock, then stands opaque (its top left corner square at 150, 10).
            double seconds = 30;
            // Each round sleeps 16 ms and advances the game clock by the same amount, so the fade
            // moves on whichever clock it follows. The loop gives up after 100 rounds.
            for (int i = 0; i < 100 && frame.State != Frame.CurrentState.Displaying; i++)
            {
                Thread.Sleep(16);
                Update(level, seconds += 0.016);
            }
            Color[] drawn = Drawn(frame, ScreenLayer.Overlay);
            // Index 18 * 800 + 158 is the pixel at (158, 18), inside the corner square.
            Assert.Equal(255, drawn[18 * 800 + 158].A);
            // Its text too: where the glyphs are solid, the text colour shows unmixed with the frame under it.
            Assert.Contains(new Color(255, 224, 208), drawn);

            // Its lines fly a while; once it has faded out, nothing of it is left on the screen.
            for (int i = 0; i < 40; i++)
                Update(level, seconds += 0.016);
            // Called directly rather than through input, to drive the frame into the Hidden state.
            frame.StartFading();
            for (int i = 0; i < 100 && frame.State != Frame.CurrentState.Hidden; i++)
            {
                Thread.Sleep(16);
                Update(level, seconds += 0.016);
            }
            // Counts pixels with any alpha on the transparent picture; zero means the hidden frame
            // draws nothing.
            Assert.Equal(0, Drawn(frame, ScreenLayer.Overlay).Count(pixel => pixel.A != 0));
        }

        [Fact]
        public void PausingStopsTheClockAndThePauseMenusRestartRestartsTheLevel()
        {
            BennuSceneManager level = LoadOneColourLevel();
            Update(level, 0.05);
            // Start, reported as a change, pauses the level.
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start), PlayerIndex.One, true);
            Assert.Equal(LevelState.Paused, level.LevelState);

            // Paused long past the timeout, the level is not lost once it goes on.
            for (int i = 1; i <= 10; i++)
            {
                // While paused, totals from 5 s to 50 s pass, well beyond the 30 s timeout.
                Update(level, i * 5);
            }
            // An empty state releases Start first, so the next Start counts as a new press rather
            // than a held button.
            level.OnGamepadStateChange(new GamePadState(), PlayerIndex.One, true);
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start), PlayerIndex.One, true);
            Assert.Equal(LevelState.Playing, level.LevelState);
            // A total of 50.05 s would be far past the timeout if the paused time counted.
            Update(level, 50.05);
            Assert.Equal(LevelState.Playing, level.LevelState);

            // Continue, Restart, Main Menu: right of Continue is Restart.
            level.OnGamepadStateChange(new GamePadState(), PlayerIndex.One, true);
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start), PlayerIndex.One, true);
            // DPadRight moves the pause menu's choice from Continue to Restart, and A then picks
            // it.
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.DPadRight), PlayerIndex.One, true);
            level.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A), PlayerIndex.One, true);
            Assert.Equal(GameState.Restart, level.GameState);
        }

        [Fact]
        public void ABuildingThatBurnsBlockByBlockBurnsOnlyTheBlockTheFlameTouches()
        {
            // Two red blocks side by side left of the red bird, in a building that does not spread its fire.
            BennuSceneManager level = LoadOneColourLevel();
            // SingleBlock destruction with no expansion: a burning block does not set its
            // neighbours alight.
            GameBuilding building = new GameBuilding(level, new Vector2(380, 300), Building.BlockDestructionMode.SingleBlock, Building.BlockExpansionMode.None);
            Block far = new Block(level, building, GameColor.Red, 1, Block.Appearance.Active);
            Block near = new Block(level, building, GameColor.Red, 2, Block.Appearance.Active);
            // The second block sits 40 units to the right, nearer the bird, so it is the one the
            // flame reaches.
            near.Position = new Vector2(40, 0);
            building.AddBlock(far, true, true);
            building.AddBlock(near, true, true);
            // Adjacency is worked out once both blocks are in, so the two blocks are neighbours.
            // The test then shows that the neighbour still does not burn.
            building.FindAdjacentBlocks();
            level.AddSceneObject(building);

            // Runs on a task with a 10 s limit, so a hang in the update fails the test instead of
            // blocking the run.
            Assert.True(Task.Run(() => Update(level, 0.05)).Wait(10000));
            Assert.Equal(Block.State.Disappearing, near.CurrentState);
            Assert.Equal(Block.State.Idle, far.CurrentState);
        }

        [Fact]
        public void ADuplicateIsOfItsOriginalsKindAndShape()
        {
            BennuSceneManager level = LoadOneColourLevel();
            Obstacle cross = new Obstacle(level, "Cross", 2);
            // The Cross obstacle has two geometries, and its duplicate has to rebuild both.
            Assert.Equal(2, ((Obstacle)cross.Duplicate()).Body.Geometries.Count);

            XmlDocument document = new XmlDocument();
            XmlNode node = document.CreateNode(XmlNodeType.Element, "LimeStone", "");
            // The duplicate writes itself into an XML node, and its TypeName must be the
            // original's.
            Assert.True(new LimeStone(level, "Stone", 1).Duplicate().SetXMLNode(document, node));
            Assert.Equal("Stone", node.Attributes["TypeName"].Value);
        }

        [Fact]
        public void ADispenserTurnedFromRedToBlueFlamesLikeABlueOneAndADestroyedBallFlameIsGone()
        {
            BennuSceneManager level = LoadOneColourLevel();
            ColorDispenser dispenser = new ColorDispenser(level, GameColor.Red);
            dispenser.Position = new Vector2(400, 300);
            // Each effect gets its own particle system, so brightness can be measured system by
            // system.
            ParticleSystem turned = new ParticleSystem(Globals.ContentManager, false);
            ParticleSystem blue = new ParticleSystem(Globals.ContentManager, false);
            ColorDispenserParticleFX turnedFX = new ColorDispenserParticleFX(turned, dispenser, 90);
            // The dispenser turns from red to the next colour and the existing effect is told of
            // it; the test expects that colour to be blue.
            dispenser.RotateColor();
            turnedFX.ChangeColor(dispenser.GameColor);
            // Made after the turn, so this effect has the new colour from its first particle.
            ColorDispenserParticleFX blueFX = new ColorDispenserParticleFX(blue, dispenser, 91);

            ColorDispenserBall ball = new ColorDispenserBall(level, GameColor.Red);
            ball.Position = new Vector2(400, 300);
            ParticleSystem ballSystem = new ParticleSystem(Globals.ContentManager, false);
            ColorDispenserBallParticleFX ballFX = new ColorDispenserBallParticleFX(ballSystem, ball, 0);
            // Destroyed before any update, the ball's effect must emit nothing afterwards.
            ballFX.Destroy();

            // Thirty frames at 60 per second, half a second of particles; the effects emit before
            // their systems move the particles.
            for (int i = 1; i <= 30; i++)
            {
                GameTime gameTime = new GameTime(TimeSpan.FromSeconds(i / 60.0), TimeSpan.FromSeconds(1 / 60.0));
                turnedFX.Update();
                blueFX.Update();
                ballFX.Update();
                turned.Update(gameTime);
                blue.Update(gameTime);
                ballSystem.Update(gameTime);
            }
            // A ratio of summed brightness within 15 % either way counts as the same flame, which
            // allows for small differences between two separately run systems.
            double ratio = (double)Brightness(spriteBatch => turned.Draw(spriteBatch, Matrix.Identity)) /
                Brightness(spriteBatch => blue.Draw(spriteBatch, Matrix.Identity));
            Assert.InRange(ratio, 0.85, 1.15);
            // When nothing is drawn, the black picture sums to exactly 0.
            Assert.Equal(0, Brightness(spriteBatch => ballSystem.Draw(spriteBatch, Matrix.Identity)));
        }
    }
}
