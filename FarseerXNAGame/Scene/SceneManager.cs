using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerXNAGame.Components.Input;
using FarseerXNAGame.Scene;
using MercuryParticleEngine;
using ProjectGlobals;

namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// Runs a scene: updates its objects, physics and particles, and draws it layer by layer.
    /// The game updates its scene managers itself; each manager draws as a component of the game
    /// from its construction until Dispose(Game).
    /// </summary>
    public class SceneManager : DrawableGameComponent
    {
        /// <summary>
        /// The textures every scene shares under Content\Textures\GUI.
        /// </summary>
        private static readonly string[] sharedTextures = { "Selection", "Fade", "FrameCorner", "FrameSide", "FrameTopCenter", "FrameBackground" };

        #region Fields

        /// <summary>
        /// Order matters: later objects draw over earlier ones within a layer and are found first
        /// under the mouse.
        /// </summary>
        protected List<SceneObject> sceneObjects = new List<SceneObject>();
        protected Vector2 screenOffset;
        protected PhysicsSimulator physicsSimulator;
        protected SoundManagerComponent soundManagerComponent;
        protected GamepadInputComponent gamepadInputComponent;
        protected KeyboardInputComponent keyboardInputComponent;
        protected MouseInputComponent mouseInputComponent;
        protected GameEditMode gameEditMode;
        protected bool isActive;
        protected SceneLayer backScreenLayer = new SceneLayer(ScreenLayer.Back);
        protected SceneLayer middleScreenLayer = new SceneLayer(ScreenLayer.Middle);
        protected SceneLayer frontScreenLayer = new SceneLayer(ScreenLayer.Front);
        protected ParticleSystem backParticleSystem;
        protected ParticleSystem middleParticleSystem;
        protected Camera camera;

        private SceneLayer[] screenLayers;
        private ParticleSystem guiParticleSystem;
        private ParticleSystem[] layerParticleSystems;
        /// <summary>
        /// Per scene; the keys are either paths under Content\Textures or the shared GUI names.
        /// </summary>
        private Dictionary<string, Texture2D> textureCache = new Dictionary<string, Texture2D>();
        private GameState gameState = GameState.Playing;
        private bool mouseDisabled;
        private TimeSpan totalGameTime;
        private TimeSpan lastEventTime;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Every layer draws with the scissor test on, so nothing appears outside the device's
        /// scissor rectangle.
        /// </summary>
        private RasterizerState scissorRasterizerState = new RasterizerState { ScissorTestEnable = true };

        #endregion

        #region Events

        public event RemoveSceneObjectHandler OnRemoveSceneObject;
        public event DuplicateSceneObjectHandler OnDuplicateSceneObject;
        public event GameEditModeChangeHandler OnGameEditModeChange;

        #endregion

        #region Constructor

        public SceneManager(Game game, PhysicsSimulator newPhysicsSimulator, SoundManagerComponent newSoundManagerComponent,
            GamepadInputComponent newGamepadInputComponent, KeyboardInputComponent newKeyboardInputComponent,
            MouseInputComponent newMouseInputComponent, Vector2 newScreenOffset, GameEditMode newGameEditMode)
            : base(game)
        {
            physicsSimulator = newPhysicsSimulator;
            soundManagerComponent = newSoundManagerComponent;
            gamepadInputComponent = newGamepadInputComponent;
            keyboardInputComponent = newKeyboardInputComponent;
            mouseInputComponent = newMouseInputComponent;
            screenOffset = newScreenOffset;
            gameEditMode = newGameEditMode;

            // Stored under the bare name, for example "Fade" and not "GUI\Fade", so objects can
            // use these keys without loading.
            foreach (string key in sharedTextures)
            {
                textureCache[key] = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\GUI\\" + key);
            }

            backParticleSystem = new ParticleSystem(Globals.ContentManager, false);
            middleParticleSystem = new ParticleSystem(Globals.ContentManager, false);
            guiParticleSystem = new ParticleSystem(Globals.ContentManager, true);

            // Back to front; the particles are drawn after the layer beside them
            screenLayers = new SceneLayer[] { backScreenLayer, middleScreenLayer, frontScreenLayer,
                new SceneLayer(ScreenLayer.Top), new SceneLayer(ScreenLayer.Overlay) };
            // Matches screenLayers by index: Front and Overlay have no particles, and Top gets the
            // GUI's.
            layerParticleSystems = new ParticleSystem[] { backParticleSystem, middleParticleSystem, null, guiParticleSystem, null };

            // The game calls Update itself
            Enabled = false;
            // Only Dispose(Game) sets this false.
            isActive = true;
            // Removed again in Dispose(Game); otherwise the shared gamepad component would keep
            // calling this scene.
            gamepadInputComponent.GamepadStateChange += OnGamepadStateChange;

            // Not every scene is initialized by its creator (the splash screen is not), so it joins the game here
            Initialize(game);
        }

        #endregion

        #region Properties

        public GameState GameState
        {
            get { return gameState; }
            set { gameState = value; }
        }

        public bool IsActive
        {
            get { return isActive; }
        }

        public GameEditMode GameEditMode
        {
            get { return gameEditMode; }
        }

        public List<SceneObject> SceneObjects
        {
            get { return sceneObjects; }
        }

        /// <summary>
        /// The scene position of the screen's top left corner.
        /// </summary>
        public Vector2 ScreenOffset
        {
            get { return screenOffset; }
        }

        public PhysicsSimulator PhysicsSimulator
        {
            get { return physicsSimulator; }
        }

        public SoundManagerComponent SoundManagerComponent
        {
            get { return soundManagerComponent; }
        }

        public GamepadInputComponent GamepadInputComponent
        {
            get { return gamepadInputComponent; }
        }

        /// <summary>
        /// Textures shared by the scene objects, by key.
        /// </summary>
        public Dictionary<string, Texture2D> TextureCache
        {
            get { return textureCache; }
        }

        public ParticleSystem BackParticleSystem
        {
            get { return backParticleSystem; }
        }

        public ParticleSystem MiddleParticleSystem
        {
            get { return middleParticleSystem; }
        }

        /// <summary>
        /// Particles of the GUI, drawn over the scene and unaffected by the zoom.
        /// </summary>
        public ParticleSystem GuiParticleSystem
        {
            get { return guiParticleSystem; }
        }

        /// <summary>
        /// The camera path of the scene, or null.
        /// </summary>
        public Camera Camera
        {
            get { return camera; }
        }

        public bool MouseDisabled
        {
            get { return mouseDisabled; }
            set { mouseDisabled = value; }
        }

        #endregion

        #region Game

        /// <summary>
        /// Joins the scene to the game's drawing.
        /// </summary>
        public void Initialize(Game game)
        {
            // Adding only once makes a second call harmless.
            if (!game.Components.Contains(this))
            {
                game.Components.Add(this);
            }
        }

        /// <summary>
        /// Stops the scene: it leaves the game's drawing, its input handlers are taken off the
        /// shared input components and its objects are disposed. The GameState is kept.
        /// </summary>
        public virtual void Dispose(Game game)
        {
            // Set first, so IsActive is already false while the objects below are disposed.
            isActive = false;
            game.Components.Remove(this);
            gamepadInputComponent.GamepadStateChange -= OnGamepadStateChange;
            keyboardInputComponent.RemoveHandlers(this);
            mouseInputComponent.RemoveHandlers(this);
            // A copy, because disposing an object may take it out of the list.
            foreach (SceneObject sceneObject in sceneObjects.ToArray())
            {
                sceneObject.Dispose();
            }
            // The batch exists only once the scene has drawn.
            if (spriteBatch != null)
                spriteBatch.Dispose();
            // Drawing after this would use a disposed state, so the scene cannot be shown again.
            scissorRasterizerState.Dispose();
        }

        public void SwitchGameStateTo(GameState newGameState)
        {
            // Same as setting GameState; any value but Playing asks the game to change its scene.
            gameState = newGameState;
        }

        #endregion

        #region Scene Objects

        public void AddSceneObject(SceneObject sceneObject)
        {
            // No duplicate check: an object added twice is updated and drawn twice.
            sceneObjects.Add(sceneObject);
        }

        /// <summary>
        /// Takes the object out of the scene without disposing it, so that it can be added again.
        /// </summary>
        public void RemoveSceneObject(SceneObject sceneObject)
        {
            // Only the first occurrence is removed; the event is raised even when the object was
            // not in the list.
            sceneObjects.Remove(sceneObject);
            if (OnRemoveSceneObject != null)
                OnRemoveSceneObject(sceneObject);
        }

        /// <summary>
        /// Gets the scene object (or the part of one) that owns the body, or null.
        /// </summary>
        public SceneObject GetBodyOwner(Body body)
        {
            foreach (SceneObject sceneObject in sceneObjects)
            {
                SceneObject owner = sceneObject.ContainsBody(body);
                if (owner != null)
                    return owner;
            }
            return null;
        }

        /// <summary>
        /// Gets the GUI element with the id, or null. An id of -1 (GetIdForDirection's "nothing that way")
        /// is nobody's, and is not asked about: looking an id up clears the old highlight.
        /// </summary>
        public SceneObject GetSceneObjectByID(int id)
        {
            if (id == -1)
                return null;
            foreach (SceneObject sceneObject in sceneObjects)
            {
                // Only DirectionGuiSceneObject objects are searched, and the first match in list
                // order wins.
                DirectionGuiSceneObject directionGuiSceneObject = sceneObject as DirectionGuiSceneObject;
                SceneObject owner;
                if (directionGuiSceneObject != null && (owner = directionGuiSceneObject.GetIdOwner(id)) != null)
                    return owner;
            }
            return null;
        }

        /// <summary>
        /// Gets the topmost scene object (the last added) with a body under the mouse, or null.
        /// </summary>
        /// <param name="mousePos">The mouse position on the screen (the window position with the screen matrix
        /// undone, as the mouse component hands it on); fixed objects are hit there, the others at it plus the screen offset.</param>
        public SceneObject GetSceneObjectAtMousePosition(Vector2 mousePos)
        {
            List<Body> screenBodies = GetBodiesAt(mousePos);
            // Fixed objects sit in screen coordinates and the others in scene coordinates, so both
            // hit lists are needed.
            List<Body> sceneBodies = GetBodiesAt(mousePos + screenOffset);

            // Backwards, so the object added last is found first.
            for (int i = sceneObjects.Count - 1; i >= 0; i--)
            {
                foreach (Body body in sceneObjects[i].IsFixed ? screenBodies : sceneBodies)
                {
                    SceneObject owner = sceneObjects[i].ContainsBody(body);
                    if (owner != null)
                        return owner;
                }
            }
            return null;
        }

        private List<Body> GetBodiesAt(Vector2 point)
        {
            List<Body> bodies = new List<Body>();
            foreach (Body body in physicsSimulator.BodyList)
            {
                foreach (Geom geom in body.Geometries)
                {
                    Vector2 localPoint;
                    Feature feature;
                    // Each geometry tests the point in its own local frame.
                    geom.TransformToLocalCoordinates(ref point, out localPoint);
                    if (geom.Intersect(ref localPoint, out feature))
                    {
                        bodies.Add(body);
                        // One hit is enough, so the body is listed only once.
                        break;
                    }
                }
            }
            return bodies;
        }

        #endregion

        #region Timeline

        /// <summary>
        /// Marks the moment of a timeline event. The time is the scene's own (of its last Update),
        /// so that handlers may pass any GameTime.
        /// </summary>
        protected virtual void AdvanceToNextEvent(GameTime gameTime)
        {
            lastEventTime = totalGameTime;
        }

        /// <summary>
        /// Milliseconds since the last timeline event.
        /// </summary>
        protected double TimeSinceLastEvent(GameTime gameTime)
        {
            // For example, an event at 3.0 s and a last Update at 4.5 s give 1500.
            return (totalGameTime - lastEventTime).TotalMilliseconds;
        }

        #endregion

        #region Input

        /// <summary>
        /// Called for each connected gamepad on every update; stateChanged tells whether its state changed.
        /// </summary>
        public virtual void OnGamepadStateChange(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged)
        {
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            // Set before the objects update, so timeline checks during this update use this
            // frame's time.
            totalGameTime = gameTime.TotalGameTime;

            // Objects may add or remove objects while they update
            foreach (SceneObject sceneObject in sceneObjects.ToArray())
            {
                // Objects added during this loop first update next frame; objects removed during
                // it still update this time.
                sceneObject.Update(gameTime);
            }

            // Runs after the objects, so what they changed in this update is stepped now; the
            // simulator takes seconds.
            physicsSimulator.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

            backParticleSystem.Update(gameTime);
            middleParticleSystem.Update(gameTime);
            guiParticleSystem.Update(gameTime);
        }

        /// <summary>
        /// Draws every layer from the back to the front, each in its own sprite batch.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Created on the first Draw and kept; Dispose(Game) disposes it.
            if (spriteBatch == null)
                spriteBatch = new SpriteBatch(GraphicsDevice);

            for (int i = 0; i < screenLayers.Length; i++)
            {
                // A separate Begin and End per layer keeps the layers in order whatever their sort
                // mode; NonPremultiplied blends straight-alpha colours such as a faded tint.
                spriteBatch.Begin(screenLayers[i].SpriteSortMode, BlendState.NonPremultiplied, null, null, scissorRasterizerState, null,
                    GlobalSettings.Instance.ScreenMatrix);
                Draw(spriteBatch, screenLayers[i].ScreenLayer, gameTime);
                spriteBatch.End();

                ParticleSystem particleSystem = layerParticleSystems[i];
                if (particleSystem != null)
                {
                    // Drawn between this layer's batch and the next, so the particles sit above
                    // this layer and below the next; each system picks the zoomed or the plain
                    // screen matrix.
                    particleSystem.Draw(spriteBatch, particleSystem.UseZoomMatrix ? GlobalSettings.Instance.ZoomScreenMatrix : GlobalSettings.Instance.ScreenMatrix);
                }
            }
        }

        /// <summary>
        /// Draws the current layer of every scene object.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // The list is enumerated directly, so drawing must not add or remove scene objects, or
            // the enumeration throws.
            foreach (SceneObject sceneObject in sceneObjects)
            {
                sceneObject.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
        }

        #endregion
    }
}
