/*
 * A physics-driven, colorable bird head that can roll, ride a hippo out of water, swap colors and
 * be crushed or drowned. The constructor loads the textures, creates the hippo and the body, and
 * starts the particle effects. OnGeometryCollision does most of the work: from each contact it
 * decides whether the head boards or leaves the hippo, drowns, is crushed, takes or swaps a color,
 * or hits the frog boss. Update then advances three timers: the random color interval, the
 * destruction fade and the blended color transition. The fields colorSwitcher, timeElapsed and the
 * collision timestamps are written by one path and read by another, so the order of these calls
 * matters.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame.Utilities;
using BennuGameObjects.Scene;
using BennuGameObjects.Scene.Colors;
using BennuGameObjects.Scene.Events;
using BennuGameObjects.Scene.Blocks;

#endregion

namespace BennuGameObjects.PlayerBirdObjects
{
    public class BirdHead : TexturedEditableSceneObject, ColorSwitcher
    {
        #region Constants

        public const float RADIUS = 25;
        public const float BEAK_LENGTH = 14f;
        /// <summary>
        /// In milliseconds, compared with timeElapsed; after 8000 ms in RandomOnInterval mode a
        /// color switch is forced.
        /// </summary>
        public const float COLOR_DURATION = 8 * 1000;
        public const float COLOR_CHANGE_TIME = 1.5f * 1000;
        public const float DESTRUCTION_TIME = 1 * 1000;
        /// <summary>
        /// Crush window in milliseconds: an obstacle contact and a boss contact less than 50 ms
        /// apart can crush the head.
        /// </summary>
        public const float IS_CRUSHED_BY_BOSS_TIME = 50;
        /// <summary>
        /// Boss speed, as the length of its velocity, that arms a crush.
        /// </summary>
        public const float MIN_BOSS_VELOCITY = 65;
        /// <summary>
        /// Milliseconds that must pass since the other switcher's last color change before another
        /// exchange with it is allowed.
        /// </summary>
        public const float COLOR_CHANGE_MIN_INTERVAL = 3 * 1000;
        public const float ATTACHED_FRICTION = 0.0f;
        public const float DETTACHED_FRICTION = 0.0f;
        public const float SLIDE_FRICTION = 0.7f;
        /// <summary>
        /// Roll sets the angular velocity to this value outright; it is not applied as a torque.
        /// </summary>
        public const float ROLL_TORQUE = 6.0f;
        public const float ATTACHED_ROTATIONAL_DRAG_COEFFICIENT = 0.01f;
       
        #endregion

        #region Enums and Delegates

        public enum State
        {
            Normal,
            InHippo,
            Destroying,
            Destroyed
        }

         public enum ColorState
        {
            Normal,
            Changing
        }

        public enum ColorSwitchMode
        {
            RandomOnInterval,
            OnCollision
        }


        public event ProjectGlobals.NoArgsEvent OnColorChange = null;
        public event OnRoll OnRollEvent = null;

        #endregion

        #region Private Variables

        private Geom geometry;
        private Texture2D filterTexture;
        /// <summary>
        /// Shared by two phases: in Normal it times the random color interval, and Destroy resets
        /// it so it times the fade.
        /// </summary>
        private TimeSpan timeElapsed;
        private GameColor color;
        private GameColor previousColor;
        private ColorSwitchMode colorSwitchMode;
        private BirdHeadParticleFX particleFX;
        private Hippo hippo;
        private State state;
        /// <summary>
        /// The partner of the current or latest color change; StartColorChange reads its color and
        /// Update calls EndColorChange on it.
        /// </summary>
        private ColorSwitcher colorSwitcher;
        private ColorState colorState;
        private DateTime colorChangeStartTime;
        private int id;
        /// <summary>
        /// Set on every collision callback, even ignored ones, and read by Roll to allow a pushed
        /// roll.
        /// </summary>
        private DateTime lastCollisionTime;
        /// <summary>
        /// Kept after the boss contact ends, so a later obstacle contact can still test this boss's
        /// speed.
        /// </summary>
        private FrogBoss collidedFrogBoss;
        private DateTime lastObstacleCollisionTime;
        private DateTime lastFrogBossCollisionTime;
        /// <summary>
        /// Stays set across callbacks and is cleared only by a boss touch that falls outside the
        /// crush window.
        /// </summary>
        private bool minVelocityReached;
        #endregion

        #region Properties

        public GameColor GameColor
        {
            get
            {
                return color;
            }
        }

        public ColorSwitchMode CurrentColorSwitchMode
        {
            get
            {
                return colorSwitchMode;
            }
        }

        public State CurrentState
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        public int Id
        {
            get { return id; }
        }

        public DateTime LastColorChangeTime
        {
            get { return colorChangeStartTime; }
        }

        public Hippo Hippo
        {
            get { return hippo; }
        }
        public bool Drowned { get; set; }

        #endregion

        #region Main Methods

        /// <summary>
        /// newIndex selects the texture "BirdHead" plus the index and also becomes Id.
        /// </summary>
        public BirdHead(SceneManager newSceneManager, Vector2 newPosition, ColorSwitchMode newColorSwitchMode, GameColor newGameColor, int newIndex)
            : base(newSceneManager, "Content\\Textures\\BirdHead" + newIndex, ScreenLayer.Middle)
        {
            filterTexture = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\BirdHeadFilter");

            hippo = new Hippo(newSceneManager, this);

            timeElapsed = TimeSpan.Zero;
            // Puts the sprite origin at the center of the 25-radius head, so rotation turns it
            // around its middle.
            textureOrigin = new Vector2(RADIUS, RADIUS);
            this.Drowned = false;
            colorSwitchMode = newColorSwitchMode;
            color = newGameColor;
            colorState = ColorState.Normal;
            id = newIndex;

            FinalizeBody(newPosition);

            particleFX = new BirdHeadParticleFX(sceneManager.MiddleParticleSystem, sceneManager.BackParticleSystem, this);
        }

		#region Creation methods

        /// <summary>
        /// Builds the polygon body from a mesh file offset by (RADIUS, 38). The body starts static
        /// with zero restitution and zero friction, and its geometry is in Cat2, colliding with
        /// Cat1 and Cat2.
        /// </summary>
        protected override Body CreateBody()
        {
            Body newBody;

            Vector2[] vertices = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\BirdHead.ai", new Vector2(RADIUS, 38), false);
            newBody = BodyFactory.Instance.CreatePolygonBody(vertices, 0.6f);
            newBody.LinearDragCoefficient = 0.45f;
            newBody.RotationalDragCoefficient = ATTACHED_ROTATIONAL_DRAG_COEFFICIENT;
            newBody.IsRemovable = false;
            newBody.IsStatic = true;
            geometry = GeomFactory.Instance.CreatePolygonGeom(newBody, vertices, 10);
            geometry.CollisionCategories = CollisionCategories.Cat2;
            geometry.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat2;
            geometry.RestitutionCoefficient = 0.0f;
            geometry.FrictionCoefficient = 0;
            // Hooks the collision handler that drives hippo, drowning, crushing and color logic.
            geometry.Collision += OnGeometryCollision;
            return newBody;
        }

        #endregion

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            base.Draw(spriteBatch, currentScreenLayer, gameTime);
            if (currentScreenLayer == ScreenLayer.Middle)
            {
                // The filter overlay uses the same position, rotation, origin and tint as the base
                // sprite, so it darkens along with the destruction fade.
                spriteBatch.Draw(filterTexture, Globals.ToIntVector(body.Position - sceneManager.ScreenOffset), null, tintColor, body.Rotation, textureOrigin, body.Scale, SpriteEffects.None, 0);
            }
            if (hippo.CurrentState != Hippo.State.Inactive)
                hippo.Draw(spriteBatch, currentScreenLayer, gameTime);
        }

        /// <summary>
        /// Unsubscribing the handler stops all further collision logic. Drowning passes false so
        /// the body keeps its physical contacts, and crushing passes true.
        /// </summary>
        public void Destroy(bool stopColliding)
        {
            state = State.Destroying;
            // Restarts the shared timer so the fade in Update runs from full brightness.
            timeElapsed = TimeSpan.Zero;
            geometry.Collision -= OnGeometryCollision;
            if (stopColliding)
            {
                body.Geometries[0].CollisionEnabled = false;
            }
            particleFX.BeginDestruction();
        }


        public void Roll(bool toTheRight)
        {
            // Rolling is ignored unless the level is playing and the head is Normal.
            if (((BennuSceneManager)sceneManager).LevelState != LevelState.Playing || state == State.InHippo || state == State.Destroying || state == State.Destroyed)
            {
                return;
            }
            // If any contact happened within 150 ms, for example while resting on a surface, a
            // sideways force of 500 in the roll direction plus 400 on Y is also applied.
            if ((DateTime.Now - lastCollisionTime).TotalMilliseconds < 150)
            {
                body.ApplyForce(new Vector2((toTheRight ? 1 : -1) * 500, 400));
            }
            body.AngularVelocity = toTheRight ? ROLL_TORQUE : -ROLL_TORQUE;
            if (OnRollEvent != null)
            {
                OnRollEvent(toTheRight);
            }
        }

        /// <summary>
        /// Returning false makes Farseer ignore the contact: this happens for unowned bodies,
        /// destroyed blocks and dead or destroyed bosses.
        /// </summary>
        bool OnGeometryCollision(Geom geometry1, Geom geometry2, ContactList contactList)
        {
            lastCollisionTime = DateTime.Now;

            SceneObject sceneObject = sceneManager.GetBodyOwner(geometry2.Body);
            if (sceneObject == null)
                return false;

            if (sceneObject is Scene.Blocks.Block)
            {
                Block block = (Block)sceneObject;
                if (block.CurrentState == Block.State.Destroyed)
                    return false;
            }

            if (sceneObject is FrogBoss)
            {
                // Remembered even before the dead check so the obstacle branch can use it later.
                collidedFrogBoss = (FrogBoss)sceneObject;
                if (collidedFrogBoss.CurrentState == FrogBoss.State.Dead || collidedFrogBoss.CurrentState == FrogBoss.State.Destroyed)
                    return false;
            }

            if (state == State.InHippo)
            {
                // While riding, touching anything other than the bird, water or a dispenser ball
                // ends the ride. The hippo stops and submerges, and the head returns to Normal, so
                // the obstacle and boss checks below still apply in this same callback.
                if(!(sceneObject is PlayerBird) && ! (sceneObject is Water) && !(sceneObject is ColorDispenserBall))
                {
                    hippo.Body.LinearVelocity = Vector2.Zero;
                    hippo.CurrentState = Hippo.State.Submerging;
                    state = State.Normal;
                }
                

            }

            else if (state == State.Normal && !(sceneObject is ColorSwitcher))
            {
                // Separation below -13 means the shapes overlap by more than 13 units, which
                // counts as sinking or being squashed.
                foreach (Contact contact in contactList)
                {
                    if (sceneObject is Water)
                    {
                        if (contact.Separation < -13f)
                        {
                            // On Normal difficulty a deep water contact puts the head on the hippo
                            // instead of killing it.
                            if (BennuGameObjects.Data.GameData.CurrentPlayers[0].CurrentDifficulty == BennuGameObjects.Data.Difficulty.Normal)
                            {
                                if (state != State.Normal)
                                    break;
                                state = State.InHippo;
                                body.LinearVelocity = Vector2.Zero;
                                hippo.GetMe();
                                break;
                            } else 
                            
                            {
                                // Other difficulties drown the head while keeping collision on,
                                // and apply a force against its vertical motion: a Y velocity of
                                // 100 gives a Y force of -5000.
                                Destroy(false);
                                body.ApplyForce(new Vector2(0, -50 * body.LinearVelocity.Y));
                                //sound------
                                if (BennuGameObjects.Data.GameData.CurrentPlayers[0].CurrentMapLocation == 2)
                                    sceneManager.SoundManagerComponent.PlayFX("Death");
                                else
                                    sceneManager.SoundManagerComponent.PlayFX("WaterSplash");
                                // Marks that the head died in water rather than by being crushed.
                                this.Drowned = true;
                                break;
                            }
                        }
                    }
                    else if (contact.Separation < -13f && !(sceneObject is PlayerBird))

                    {
                        // A deep contact with anything other than water, the bird or a color
                        // switcher crushes the head and turns its collision off.
                        Destroy(true);
                        //sound-----
                        sceneManager.SoundManagerComponent.PlayFX("BennuCrushed");
                        break;
                    }
                }
            }

            // Touching another player bird swaps the two heads' colors if they differ and the
            // other head's last change is over 3000 ms old.
            if (sceneObject is PlayerBird)
            {
                PlayerBird playerBird = (PlayerBird)sceneObject;
                colorSwitcher = playerBird.Head;
                if (colorSwitcher.GameColor != color)
                {
                    if ((DateTime.Now - colorSwitcher.LastColorChangeTime).TotalMilliseconds > COLOR_CHANGE_MIN_INTERVAL)
                    {
                        // Trace, with this head red and the other blue: StartColorChange sets this
                        // to blue. Red is restored briefly so the other head's StartColorChange
                        // reads red and turns red. Then this head is set back to blue.
                        GameColor tmpColor = color;
                        GameColor newColor = colorSwitcher.GameColor;
                        StartColorChange();
                        playerBird.Head.colorSwitcher = this;
                        color = tmpColor;
                        playerBird.Head.StartColorChange();
                        color = newColor;
                        
                        sceneManager.SoundManagerComponent.PlayFX("ColorChange");
                    }
                }
            }

            // Any other color switcher gives its color to this head under the same 3000 ms rule,
            // and the particles take their color from that object.
            if (sceneObject is ColorSwitcher)
            {
                colorSwitcher = (ColorSwitcher)sceneObject;
                if (colorSwitcher.GameColor != color)
                {
                    if ((DateTime.Now - colorSwitcher.LastColorChangeTime).TotalMilliseconds > COLOR_CHANGE_MIN_INTERVAL)
                    {
                        StartColorChange();
                        //sound-----

                        sceneManager.SoundManagerComponent.PlayFX("ColorChange");
                        particleFX.GetColorFromSceneObject(sceneObject);
                       
                    }
                }
            }
            // Crush against an obstacle: the overlap must exceed 3 units and a boss contact must
            // be under 50 ms old with the speed flag set.
            if (sceneObject is Obstacle && this.CurrentState == State.Normal)
            {
                foreach (Contact contact in contactList)
                {
                    if (contact.Separation < -3f)
                    {
                        // The remembered boss's current speed can arm the flag here as well, for
                        // example when it is at 80, which is at least 65.
                        if (collidedFrogBoss != null)
                        {
                            Vector2 vel = collidedFrogBoss.Velocity;
                            if (vel.Length() >= BirdHead.MIN_BOSS_VELOCITY)
                                minVelocityReached = true;
                        }
                        
                        
                        lastObstacleCollisionTime = DateTime.Now;
                        if ((DateTime.Now - lastFrogBossCollisionTime).TotalMilliseconds < IS_CRUSHED_BY_BOSS_TIME && minVelocityReached)
                        {
                            Destroy(true);
                            sceneManager.SoundManagerComponent.PlayFX("BennuCrushed");
                            break;

                        }
                    }
                }
            }
            // The mirror of the obstacle check. For example, an obstacle touch at t and a boss
            // touch at t+30 ms with the boss at speed 80 gives 30 < 50 and 80 ≥ 65, so the head is
            // destroyed.
            if (sceneObject is FrogBoss && this.CurrentState == State.Normal)
            {
                foreach(Contact contact in contactList)
                {      
                    if (contact.Separation < -3f)
                    {
                        
                        collidedFrogBoss = (FrogBoss) sceneObject;
                        if (collidedFrogBoss.CurrentState == FrogBoss.State.Dead)
                            return false;
                        
                        // a touch after the crush window forgets how fast the boss was before
                        if ((DateTime.Now - lastFrogBossCollisionTime).TotalMilliseconds >= IS_CRUSHED_BY_BOSS_TIME)
                            minVelocityReached = false;
                        // Recorded before the speed test so the obstacle branch can measure the
                        // window from this touch.
                        lastFrogBossCollisionTime = DateTime.Now;
                        Vector2 vel = collidedFrogBoss.Velocity;
                        if (vel.Length() >= BirdHead.MIN_BOSS_VELOCITY)
                            minVelocityReached = true;

                        
                        if ((DateTime.Now - lastObstacleCollisionTime).TotalMilliseconds < IS_CRUSHED_BY_BOSS_TIME && minVelocityReached)
                        {
                            Destroy(true);
                            sceneManager.SoundManagerComponent.PlayFX("BennuCrushed");
                            break;
                        }
                    }
                }

                // If the head survived, one contact with a velocity difference above 250, while
                // the head itself moves faster than 200, hits the boss once.
                if (this.CurrentState == State.Normal)
                    for (int i = 0; i < contactList.Count; i++)
                    {
                        float velDif = CollisionHelper.CalcVelocityDifference(geometry1, geometry2, contactList[i]);
                        if (velDif > 250)
                        {
                            if (body.LinearVelocity.Length() > 200)
                            {
                                collidedFrogBoss.TakeHit();
                                break;
                            }
                        }
                    }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when a new color was picked. Without alwaysSwitchColor it switches
        /// only if the head's color is no longer among the scene's existing colors.
        /// </summary>
        bool SwitchToRandomColor(bool alwaysSwitchColor)
        {
            List<GameColor> currentExistingGameColors = ((BennuSceneManager)sceneManager).GetExistingGameColors();
            if (alwaysSwitchColor || !currentExistingGameColors.Contains(color))
            {
                // Remove current color
                currentExistingGameColors.Remove(color);

                // Check if there are not colors left to choose from
                if (currentExistingGameColors.Count == 0)
                {
                    // No other color exists, so the current color is kept; Update does not reset
                    // its timer and retries on the next frame.
                    return false;
                }

                // Randomly choose the color
                Random random = new Random();
                // Picks uniformly among the remaining colors, so the new color always differs from
                // the old one.
                color = currentExistingGameColors[random.Next(currentExistingGameColors.Count)];

                // Start nice effect
                particleFX.ChangeColor(color, color, 1.0f);

                // Inform about color change
                if (OnColorChange != null)
                {
                    OnColorChange();
                }

                return true;
            }

            return false;
        }

        public override void Update(GameTime gameTime)
        {
            timeElapsed += gameTime.ElapsedGameTime;
            switch (state)
            {
                case State.Normal :
                    if ( colorSwitchMode == ColorSwitchMode.RandomOnInterval)
                    {
                        // Passes true once 8000 ms have passed; the timer restarts only when a
                        // switch actually happened.
                        if (SwitchToRandomColor(timeElapsed.TotalMilliseconds > COLOR_DURATION))
                        { 
                            timeElapsed = TimeSpan.Zero;
                        }
                    }
                    break;
                case State.Destroying:
                    if (timeElapsed.TotalMilliseconds > DESTRUCTION_TIME)
                    {
                        // Past 1000 ms the head becomes black, stops colliding and is Destroyed.
                        state = State.Destroyed;
                        tintColor = Color.Black;
                        body.Geometries[0].CollisionEnabled = false;
                    }
                    else
                    {
                        // Brightness falls linearly from 255 to 0: at 250 ms it is 255 × 0.75 =
                        // 191.25, which rounds to 191.
                        byte c = Convert.ToByte(255 * (1 - (timeElapsed.TotalMilliseconds / DESTRUCTION_TIME)));
                        tintColor = new Color(c, c, c);
                    }
                    break;

            }

            // FX
            particleFX.Update();
            if (colorState == ColorState.Changing)
            {
                // The transition is timed with the wall clock from colorChangeStartTime, not with
                // game time.
                TimeSpan elapsedTime = DateTime.Now - colorChangeStartTime;
                if (elapsedTime.TotalMilliseconds >= COLOR_CHANGE_TIME)
                {
                    colorState = ColorState.Normal;
                    // After 1500 ms the change ends and the partner switcher is notified.
                    colorSwitcher.EndColorChange();
                }
                else
                {
                    // Blends from the previous to the new color: at 750 ms the factor is 0.5.
                    particleFX.ChangeColor(previousColor, color, (float)elapsedTime.TotalMilliseconds / COLOR_CHANGE_TIME);
                }
            }
            // The hippo is updated only while it is active, the same rule Draw uses.
            if (hippo.CurrentState != Hippo.State.Inactive)
                hippo.Update(gameTime);
        }

        #endregion

        public void OnBlockCollision(Block block)
        {
            particleFX.StartFlaring(block);
        }

        /// <summary>
        /// colorSwitcher must be set before this is called, because the new color is read from it
        /// and previousColor keeps the old one for the blend.
        /// </summary>
        void StartColorChange()
        {
            colorSwitcher.BeginColorChange();
            colorState = ColorState.Changing;
            previousColor = color;
            color = colorSwitcher.GameColor;

			// Save time
            colorChangeStartTime = DateTime.Now;
            
            // Inform about color change
            if (OnColorChange != null)
            {
                OnColorChange();
            }
           
            // Check for available colors after changing bird head color.
            ((BennuSceneManager)sceneManager).CheckAvailableColors = true;
            colorSwitcher.EndColorChange();
        }

        /// <summary>
        /// Empty, so another head acting as a switcher needs no work when a change begins or ends.
        /// </summary>
        public void BeginColorChange()
        {
        }

        public void EndColorChange()
        {

        }

        #region SceneObject Overridden Methods

        /// <summary>
        /// Also reports the hippo as the owner of the hippo's body, so its body is recognized
        /// through this head.
        /// </summary>
        public override SceneObject ContainsBody(Body bodyToCheck)
        {
            if (base.ContainsBody(bodyToCheck) != null)
            {
                return this;
            }
            else if (bodyToCheck == hippo.Body)
            {
                return hippo;
            }

            return null;
        }

        /// <summary>
        /// The hippo is disposed along with the head, and the event subscribers are dropped so they
        /// are no longer referenced.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            hippo.Dispose();
            hippo = null;

            OnRollEvent = null;
            OnColorChange = null;
        }

        #endregion
    }
}
