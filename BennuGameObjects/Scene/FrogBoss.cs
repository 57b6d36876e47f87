/*
 * Runs a boss enemy built from seven jointed physics bodies (torso, tongue, and front and back
 * legs) that jumps between three fixed platforms, flashes when hit, and shows a health bar. Every
 * six seconds Update calls Leap, which picks a target platform, loosens the joint limits and drags
 * the torso with a moving spring anchor (Jumping, then Landing). Land then locks the joints again
 * (Landed). Collision handling reacts only while landing or landed, shaking the screen on the
 * first obstacle contact after each leap. TakeHit lowers health and starts a timed red flash. At
 * zero health the frog turns over, falls, and its bodies are removed once it nears the bottom of
 * the scene.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics.Interfaces.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Utilities;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects;
using BennuGameObjects.Scene.Blocks;
using BennuGameObjects.Data;
using BennuGameObjects.PlayerBirdObjects;

namespace BennuGameObjects.Scene
{
    /// <summary>
    /// Boss object whose position is the torso body's position; all drawing, collision and removal
    /// go through the seven bodies created in the constructor.
    /// </summary>
    public class FrogBoss : SceneObject, Bosses.Boss
    {
        #region Field declarations

        // Jump positions
        static Vector2[] platformPositions = { new Vector2(3000, 1694), new Vector2(4080, 1694), new Vector2(3500, 1854) };

        // Physics stuff...
        private Body torsoBody;

        /// <summary>
        /// Every part body is created in the constructor and joined to its parent with a revolute
        /// joint plus an angle-limit joint: tongue and upper leg pieces to the torso, and lower
        /// pieces to the piece above them.
        /// </summary>
        private Body tongueBody;

        private Body frontLegTopBody;
        private Body frontLegBottomBody;

        private Body backLegTopBody;
        private Body backLegMiddleBody;
        private Body backLegBottomBody;

        private RevoluteJoint tongueJoint;

        private RevoluteJoint frontLegTopJoint;
        private RevoluteJoint frontLegBottomJoint;

        private RevoluteJoint backLegTopJoint;
        private RevoluteJoint backLegMiddleJoint;
        private RevoluteJoint backLegBottomJoint;

        /// <summary>
        /// Angle-limit joints start at 0..0, which holds each part rigid against its parent. Leap
        /// widens their ranges and Land sets them back to zero.
        /// </summary>
        private AngleLimitJoint tongueAngleJoint;

        private AngleLimitJoint frontLegTopAngleJoint;
        private AngleLimitJoint frontLegBottomAngleJoint;

        private AngleLimitJoint backLegTopAngleJoint;
        private AngleLimitJoint backLegMiddleAngleJoint;
        private AngleLimitJoint backLegBottomAngleJoint;

        /// <summary>
        /// Spring that pulls the torso toward a movable world anchor. It is replaced at leap start
        /// and at the Landing transition, and stays in the simulator after Land until the next Leap
        /// removes it.
        /// </summary>
        private FixedLinearSpring fixedLinearSpring;

        // Mesh limits
        private const float TONGUE_ANGLE_LOWER_LIMIT = -15.0f;
        /// <summary>
        /// Limits are in degrees; SetJointLimits converts them to radians before they reach a
        /// joint.
        /// </summary>
        private const float TONGUE_ANGLE_UPPER_LIMIT = -1.0f;

        private const float FRONT_LEG_TOP_ANGLE_LOWER_LIMIT = -20.0f;
        private const float FRONT_LEG_TOP_ANGLE_UPPER_LIMIT = 20.0f;

        private const float FRONT_LEG_BOTTOM_ANGLE_LOWER_LIMIT = -55.0f;
        private const float FRONT_LEG_BOTTOM_ANGLE_UPPER_LIMIT = 15.0f;

        private const float BACK_LEG_TOP_ANGLE_LOWER_LIMIT = -90.0f;
        private const float BACK_LEG_TOP_ANGLE_UPPER_LIMIT = 0.0f;

        private const float BACK_LEG_MIDDLE_ANGLE_LOWER_LIMIT = -10.0f;
        private const float BACK_LEG_MIDDLE_ANGLE_UPPER_LIMIT = 140.0f;

        private const float BACK_LEG_BOTTOM_ANGLE_LOWER_LIMIT = -135.0f;
        private const float BACK_LEG_BOTTOM_ANGLE_UPPER_LIMIT = 0.0f;

        // Textures
        private Texture2D torsoTexture;
        private Texture2D tongueTexture;
        private Texture2D tongueInsideTexture;
        private Texture2D frontLegTopTexture;
        private Texture2D frontLegBottomTexture;
        private Texture2D backLegTopTexture;
        private Texture2D backLegMiddleTexture;
        private Texture2D backLegBottomTexture;
        private Texture2D upperEyelidTexture;
        private Texture2D lowerEyelidTexture;
        private Texture2D lifeMeterLeft;
        private Texture2D lifeMeterCenter;
        private Texture2D lifeMeterRight;

        // Positions
        private Vector2 torsoCenter;

        /// <summary>
        /// Intermediate target the spring anchor moves toward while Jumping. At the Landing
        /// transition it is set equal to finalPos, so the next Leap compares its Y against the
        /// platform just landed on.
        /// </summary>
        private Vector2 nextPos;
        /// <summary>
        /// Platform the current leap ends on, chosen in Leap from platformPositions.
        /// </summary>
        private Vector2 finalPos;

        // States
        public enum State
        {
            Landed,
            Jumping,
            Landing,
            Dead,
            Destroyed
        }

        /// <summary>
        /// Lifecycle: Landed -&gt; Jumping (Leap) -&gt; Landing (torso within 80 of nextPos) -&gt;
        /// Landed (within 350 of finalPos). TakeHit sets Dead at zero health, and Update sets
        /// Destroyed once the falling body nears the scene bottom.
        /// </summary>
        private State state;

        public enum HitDisplayState
        {
            DisplayingHitNormal,
            DisplayingHitRed,
            Normal
        }

        /// <summary>
        /// Drives the red flashing. DisplayingHitRed tints the frog and health bar,
        /// DisplayingHitNormal draws untinted but keeps the eyelids displaced, and Normal ends the
        /// effect.
        /// </summary>
        private HitDisplayState hitDisplayState;

        // Time and flashing stuff
        private DateTime lastJumpTime;
        /// <summary>
        /// A hit counts only if more than HIT_INTERVAL ms have passed since this value. TakeHit
        /// resets it on every call, including ignored ones.
        /// </summary>
        private DateTime lastHitTime;
        /// <summary>
        /// Starts at DateTime's default value, so the elapsed time is far past HIT_DISPLAY_DURATION
        /// until the first hit and Update reports Normal.
        /// </summary>
        private DateTime hitDisplayBeginTime;
        private DateTime flashBeginTime;

        private Color hitColor;

        /// <summary>
        /// All three intervals are in milliseconds: hits at least 1 s apart, a 1.5 s flash
        /// sequence, and a colour toggle every 150 ms (about ten toggles per hit).
        /// </summary>
        private const float HIT_INTERVAL = 1000f;
        private const float HIT_DISPLAY_DURATION = 1500f;
        private const float FLASH_INTERVAL = 150f;

        // Randomizer
        private Random random;

        // Death... stuff...
        private float rotationUponDeath;

        // Health
        private const int MAX_FROG_HEALTH = 80;
        /// <summary>
        /// Starts at MAX_FROG_HEALTH (80) and drops by healthLoss per counted hit: 8 hits kill on
        /// Normal difficulty (10 each), 16 otherwise (5 each).
        /// </summary>
        private int health;

        private const int HEALTH_LOSS_PER_HIT = 5;

        // Health loss on normal difficulty
        private const int HEALTH_LOSS_PER_HIT_NORMAL = 10;

        /// <summary>
        /// Chosen once in the constructor from the first player's difficulty.
        /// </summary>
        private int healthLoss;

        // Jump directions
        private int previousPositionIndex;
        /// <summary>
        /// Incremented by every Leap call.
        /// </summary>
        private int jumps;

        // Player bird
        private PlayerBird playerBird;

        // Quake!!
        private bool firstImpact;

        #endregion

        #region Properties

        /// <summary>
        /// Reads and moves the torso body directly; the other parts follow only through their
        /// joints.
        /// </summary>
        public override Vector2 Position
        {
            get { return this.torsoBody.Position; }
            set { torsoBody.Position = value; }
        }

        public Vector2 Velocity
        {
            get { return torsoBody.LinearVelocity; }
        }

        public State CurrentState
        {
            get { return state; }
            set { state = value; }
        }

        public int Health
        {
            get { return health; }
            set { health = value; }
        }

        /// <summary>
        /// Lazily takes the first player bird from the scene manager on first access. This assumes
        /// the manager is a BennuSceneManager with at least one bird.
        /// </summary>
        protected PlayerBird PlayerBird
        {
            get
            {
                if (playerBird == null)
                {
                    this.playerBird = ((BennuSceneManager)sceneManager).PlayerBirds[0];
                }
                return playerBird;
            }
            set { playerBird = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// newPosition is the world position of the torso centre. Each part is placed at
        /// newPosition plus that part's pixel position in the torso artwork minus torsoCenter
        /// (184,114). For example, the tongue lands at newPosition + (291+4, 114) - (184,114) =
        /// newPosition + (111, 0).
        /// </summary>
        public FrogBoss(SceneManager newSceneManager, Vector2 newPosition)
            : base(newSceneManager, new string[][] {
				new string[] { "FrogTorso", "Content\\Textures\\Bosses\\Frog\\Torso" },
				new string[] { "FrogUpperEyelid", "Content\\Textures\\Bosses\\Frog\\UpperEyelid" },
				new string[] { "FrogLowerEyelid", "Content\\Textures\\Bosses\\Frog\\LowerEyelid" },
				new string[] { "FrogTongue", "Content\\Textures\\Bosses\\Frog\\Tongue" },
				new string[] { "FrogTongueInside", "Content\\Textures\\Bosses\\Frog\\TongueInside" },
				new string[] { "FrogFrontLegTop", "Content\\Textures\\Bosses\\Frog\\FrontLegTop" },
				new string[] { "FrogFrontLegBottom", "Content\\Textures\\Bosses\\Frog\\FrontLegBottom" },
				new string[] { "FrogBackLegTop", "Content\\Textures\\Bosses\\Frog\\BackLegTop" },
				new string[] { "FrogBackLegMiddle", "Content\\Textures\\Bosses\\Frog\\BackLegMiddle" },
				new string[] { "FrogBackLegBottom", "Content\\Textures\\Bosses\\Frog\\BackLegBottom" },
				new string[] { "LifeMeterLeft", "Content\\Textures\\Bosses\\Frog\\LifeMeterLeft" },
				new string[] { "LifeMeterCenter", "Content\\Textures\\Bosses\\Frog\\LifeMeterCenter" },
				new string[] { "LifeMeterRight", "Content\\Textures\\Bosses\\Frog\\LifeMeterRight" } })
        {
            // Textures
            torsoTexture = this.sceneManager.TextureCache["FrogTorso"];
            upperEyelidTexture = this.sceneManager.TextureCache["FrogUpperEyelid"];
            lowerEyelidTexture = this.sceneManager.TextureCache["FrogLowerEyelid"];
            tongueTexture = this.sceneManager.TextureCache["FrogTongue"];
            tongueInsideTexture = this.sceneManager.TextureCache["FrogTongueInside"];
            frontLegTopTexture = this.sceneManager.TextureCache["FrogFrontLegTop"];
            frontLegBottomTexture = this.sceneManager.TextureCache["FrogFrontLegBottom"];
            backLegTopTexture = this.sceneManager.TextureCache["FrogBackLegTop"];
            backLegMiddleTexture = this.sceneManager.TextureCache["FrogBackLegMiddle"];
            backLegBottomTexture = this.sceneManager.TextureCache["FrogBackLegBottom"];
            lifeMeterLeft = this.sceneManager.TextureCache["LifeMeterLeft"];
            lifeMeterCenter = this.sceneManager.TextureCache["LifeMeterCenter"];
            lifeMeterRight = this.sceneManager.TextureCache["LifeMeterRight"];

            // Body creations
            torsoCenter = new Vector2(184, 114);

            // Heavy torso (mass 10) with very high rotational drag so it resists spinning. Update
            // still applies its own righting torque.
            torsoBody = CreateBody("Torso", torsoCenter, newPosition, 10.0f, 5.0f);
            torsoBody.IsRemovable = false;
            torsoBody.RotationalDragCoefficient = 1000000f;

            // Tongue uses mass 1 and a collision grid cell size of 1; the other limbs use 5.
            tongueBody = CreateBody("Tongue", new Vector2(74, 36), newPosition + new Vector2(291, 114) + new Vector2(4, 0) - torsoCenter, 1.0f, 1.0f);
            tongueBody.IsRemovable = false;

            frontLegTopBody = CreateBody("FrontLegTop", new Vector2(24, 43), newPosition + new Vector2(177.0f, 171.6f) - torsoCenter, 1.0f, 5.0f);
            frontLegTopBody.IsRemovable = false;

            frontLegBottomBody = CreateBody("FrontLegBottom", new Vector2(53, 28), newPosition + new Vector2(206.4f, 222.6f) - torsoCenter, 1.0f, 5.0f);
            frontLegBottomBody.IsRemovable = false;
            // Lower-leg bodies get friction set here explicitly. CreateBody already assigns the
            // same value to the first geometry.
            frontLegBottomBody.Geometries[0].FrictionCoefficient = 0.5f;

            backLegTopBody = CreateBody("BackLegTop", new Vector2(49, 30), newPosition + new Vector2(75.0f, 168.6f) - torsoCenter, 2.0f, 5.0f);
            backLegTopBody.IsRemovable = false;

            backLegMiddleBody = CreateBody("BackLegMiddle", new Vector2(59, 24), newPosition + new Vector2(63.6f, 182.4f) - torsoCenter, 2.0f, 5.0f);
            backLegMiddleBody.IsRemovable = false;

            backLegBottomBody = CreateBody("BackLegBottom", new Vector2(62, 48), newPosition + new Vector2(63.6f, 206.4f) - torsoCenter, 2.0f, 5.0f);
            backLegBottomBody.IsRemovable = false;
            backLegBottomBody.Geometries[0].FrictionCoefficient = 0.5f;
            backLegBottomBody.IsRemovable = false;

            // Joint creations
            CreateJoints(tongueBody, torsoBody, new Vector2(236, 143) + new Vector2(-8, 0) - torsoCenter, out tongueJoint, out tongueAngleJoint);
            // Anchors are torso-artwork coordinates minus torsoCenter, and CreateJoints adds them
            // to the torso's current world position. This runs after every body is placed, so the
            // anchors line up with the parts.
            CreateJoints(frontLegTopBody, torsoBody, new Vector2(186, 142) - torsoCenter, out frontLegTopJoint, out frontLegTopAngleJoint);
            CreateJoints(frontLegBottomBody, frontLegTopBody, new Vector2(166, 209) - torsoCenter, out frontLegBottomJoint, out frontLegBottomAngleJoint);
            CreateJoints(backLegTopBody, torsoBody, new Vector2(38, 152) - torsoCenter, out backLegTopJoint, out backLegTopAngleJoint);
            CreateJoints(backLegMiddleBody, backLegTopBody, new Vector2(113, 195) - torsoCenter, out backLegMiddleJoint, out backLegMiddleAngleJoint);
            CreateJoints(backLegBottomBody, backLegMiddleBody, new Vector2(17, 174) - torsoCenter, out backLegBottomJoint, out backLegBottomAngleJoint);

            random = new Random();

            lastJumpTime = DateTime.Now;
            state = State.Landed;

            hitColor = new Color(255, 128, 128);

            health = MAX_FROG_HEALTH;
            // The first leap starts from platform 0's coordinates while previousPositionIndex
            // excludes platform 1, so the first target is platform 0 or 2, whichever is nearer the
            // player bird.
            nextPos = platformPositions[0];
            previousPositionIndex = 1;

            jumps = 0;

            // Difficulty...
            healthLoss = ((GameData.CurrentPlayers[0].CurrentDifficulty == Difficulty.Normal) ? HEALTH_LOSS_PER_HIT_NORMAL : HEALTH_LOSS_PER_HIT);
        }

        #endregion

        #region Body creation and joint creation/configuration
        /// <summary>
        /// Loads the polygon outline for one part from its .ai mesh file, centred on the given
        /// artwork point. It builds a body of the given mass and a matching geometry in collision
        /// category 5 that collides only with categories 1 to 3, then adds the body to the
        /// simulator. Every part's geometry reports collisions to OnGeometryCollision.
        /// </summary>
        private Body CreateBody(string partName, Vector2 center, Vector2 position, float mass, float collisionGridCellSize)
        {
            Body body;
            Geom geom;

            Vector2[] vertices = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\Bosses\\Frog\\" + partName + ".ai", center, false);

            body = BodyFactory.Instance.CreatePolygonBody(vertices, mass);
            body.Position = position;

            geom = GeomFactory.Instance.CreatePolygonGeom(body, vertices, collisionGridCellSize);
            geom.RestitutionCoefficient = 0.5f;
            geom.FrictionCoefficient = 0.5f;
            geom.CollisionCategories = CollisionCategories.Cat5;
            geom.CollidesWith = (CollisionCategories.Cat1 | CollisionCategories.Cat2 | CollisionCategories.Cat3);
            geom.Collision += OnGeometryCollision;

            this.sceneManager.PhysicsSimulator.Add(body);

            return body;
        }

        /// <summary>
        /// Creates a revolute joint at torsoBody.Position + anchor, so anchor must be an offset
        /// from the torso centre. It also creates an angle-limit joint with a zero range, which
        /// locks the relative angle until the limits are changed.
        /// </summary>
        private void CreateJoints(Body body1, Body body2, Vector2 anchor, out RevoluteJoint joint, out AngleLimitJoint AngleJoint)
        {
            joint = new RevoluteJoint(body1, body2, torsoBody.Position + anchor);
            this.sceneManager.PhysicsSimulator.Add(joint);

            AngleJoint = new AngleLimitJoint(body1, body2, 0, 0);
            this.sceneManager.PhysicsSimulator.Add(AngleJoint);
        }

        /// <summary>
        /// Takes limits in degrees, for example -55..15 becomes about -0.96..0.26 radians.
        /// </summary>
        private void SetJointLimits(AngleLimitJoint joint, float lowerLimit, float upperLimit)
        {
            joint.LowerLimit = MathHelper.ToRadians(lowerLimit);
            joint.UpperLimit = MathHelper.ToRadians(upperLimit);
        }
        #endregion

        #region Custom functions - Initializing frog's body for SceneObject, and Jump functions
        /// <summary>
        /// Opens every joint to its configured range so the limbs can swing during a jump.
        /// </summary>
        public void SetFlexibleJointLimits()
        {
            SetJointLimits(tongueAngleJoint, TONGUE_ANGLE_LOWER_LIMIT, TONGUE_ANGLE_UPPER_LIMIT);

            SetJointLimits(frontLegTopAngleJoint, FRONT_LEG_TOP_ANGLE_LOWER_LIMIT, FRONT_LEG_TOP_ANGLE_UPPER_LIMIT);
            SetJointLimits(frontLegBottomAngleJoint, FRONT_LEG_BOTTOM_ANGLE_LOWER_LIMIT, FRONT_LEG_BOTTOM_ANGLE_UPPER_LIMIT);

            SetJointLimits(backLegTopAngleJoint, BACK_LEG_TOP_ANGLE_LOWER_LIMIT, BACK_LEG_TOP_ANGLE_UPPER_LIMIT);
            SetJointLimits(backLegMiddleAngleJoint, BACK_LEG_MIDDLE_ANGLE_LOWER_LIMIT, BACK_LEG_MIDDLE_ANGLE_UPPER_LIMIT);
            SetJointLimits(backLegBottomAngleJoint, BACK_LEG_BOTTOM_ANGLE_LOWER_LIMIT, BACK_LEG_BOTTOM_ANGLE_UPPER_LIMIT);
        }

        /// <summary>
        /// Removes the previous spring, picks a new platform, computes an intermediate target, and
        /// starts the Jumping state with a new stiff spring (constants 500 and 50) anchored at the
        /// torso's current position. Update then moves that anchor toward nextPos. Update calls it
        /// every six seconds in any living state, including mid-jump.
        /// </summary>
        public void Leap()
        {
            this.jumps++;

            sceneManager.SoundManagerComponent.PlayFX("FrogJump");
            this.sceneManager.PhysicsSimulator.Remove(fixedLinearSpring);

            // Finding target position...
            Vector2 otherPos1;
            Vector2 otherPos2;
            // Collects the two platforms other than the one last chosen, so the frog never picks
            // the same platform twice in a row.
            if (this.previousPositionIndex == 0)
            {
                otherPos1 = platformPositions[1];
                otherPos2 = platformPositions[2];
            }
            else if (this.previousPositionIndex == 1)
            {
                otherPos1 = platformPositions[0];
                otherPos2 = platformPositions[2];
            }
            else
            {
                otherPos1 = platformPositions[0];
                otherPos2 = platformPositions[1];
            }

            int randomPositionIndex;
            Vector2 vector1 = otherPos1 - this.PlayerBird.Position;
            // Takes whichever candidate is closer to the player bird; on a tie the second
            // candidate wins.
            if (vector1.Length() < (otherPos2 - this.PlayerBird.Position).Length())
            {
                randomPositionIndex = Array.IndexOf(platformPositions, otherPos1);
            }
            else
            {
                randomPositionIndex = Array.IndexOf(platformPositions, otherPos2);
            }

            this.previousPositionIndex = randomPositionIndex;
            this.finalPos = platformPositions[randomPositionIndex];

            // Finding initial destination and speed - nextPos
            if (this.finalPos.Y <= this.nextPos.Y)
            {
                if (nextPos.Y == finalPos.Y)
                {
                    if (finalPos.X > torsoBody.Position.X)
                    {
                        nextPos = new Vector2(0f, -5);
                    }
                    else
                    {
                        nextPos = new Vector2(0f, -5);
                    }
                }
                else
                {
                    nextPos = Vector2.Zero;
                }
                nextPos += finalPos;

                if (finalPos.X > torsoBody.Position.X)
                {
                    nextPos -= new Vector2(350, 380);
                }
                else
                {
                    nextPos -= new Vector2(-320, 380);
                }
            }
            else
            {
                // Target is lower than the last platform: the intermediate point is a short hop up
                // and sideways from the torso, for example torso + (260,-100) when heading right.
                if (finalPos.X > torsoBody.Position.X)
                {
                    // Flying to the right
                    nextPos = torsoBody.Position + new Vector2(260, -100);
                }
                else
                {
                    // Flying to the left
                    nextPos = torsoBody.Position + new Vector2(-260, -120);
                }
            }

            state = State.Jumping;

            // Quake!
            firstImpact = true;

            this.SetFlexibleJointLimits();
            // Spring attaches at the torso's own local point, pulling toward the current world
            // position. Moving WorldAttachPoint later is what drags the frog along the jump.
            this.fixedLinearSpring = ControllerFactory.Instance.CreateFixedLinearSpring(this.sceneManager.PhysicsSimulator, torsoBody, torsoBody.GetLocalPosition(torsoBody.Position), torsoBody.Position, 500, 50);
        }

        /// <summary>
        /// Locks every joint back to a zero range and marks the frog Landed. The spring is left in
        /// place holding the torso.
        /// </summary>
        public void Land()
        {
            SetJointLimits(tongueAngleJoint, 0, 0);
            SetJointLimits(frontLegTopAngleJoint, 0, 0);
            SetJointLimits(frontLegBottomAngleJoint, 0, 0);
            SetJointLimits(backLegTopAngleJoint, 0, 0);
            SetJointLimits(backLegMiddleAngleJoint, 0, 0);
            SetJointLimits(backLegBottomAngleJoint, 0, 0);

            state = State.Landed;
        }

        /// <summary>
        /// Called every update while Landing. It shifts each limit by 0.05 x |initial degrees| /
        /// 150 radians: upward if the initial limit is negative, downward otherwise. Example: front
        /// lower leg lower limit -55 rises by about 0.018 rad per update, and its upper limit 15
        /// drops by 0.005. Zero limits do not change.
        /// </summary>
        private void HardenJoint(AngleLimitJoint joint, float initialLowerLimit, float initialUpperLimit)
        {
            float angleChange = 0.05f;
            float timeToChange = Math.Abs(FLASH_INTERVAL);

            joint.LowerLimit += (((initialLowerLimit < 0) ? angleChange : -angleChange) * (Math.Abs(initialLowerLimit))) / timeToChange;
            joint.UpperLimit += (((initialUpperLimit < 0) ? angleChange : -angleChange) * (Math.Abs(initialUpperLimit))) / timeToChange;
        }
        #endregion

        /// <summary>
        /// Per-frame driver. Destroyed does nothing; Dead runs the fall sequence. Otherwise it
        /// rights the torso, advances the hit flash, starts a leap every six seconds, and moves the
        /// spring anchor for the Jumping or Landing phase.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (this.state == State.Destroyed)
            {
                return;
            }

            if (this.state == State.Dead)
            {
                // Once the dead torso is within 100 units of the scene bottom, all seven bodies
                // leave the simulator and later updates return at the first check.
                if (this.torsoBody.Position.Y > this.sceneManager.PhysicsSimulator.SceneHeight - 100)
                {
                    this.sceneManager.PhysicsSimulator.Remove(torsoBody);
                    this.sceneManager.PhysicsSimulator.Remove(tongueBody);
                    this.sceneManager.PhysicsSimulator.Remove(frontLegTopBody);
                    this.sceneManager.PhysicsSimulator.Remove(frontLegBottomBody);
                    this.sceneManager.PhysicsSimulator.Remove(backLegTopBody);
                    this.sceneManager.PhysicsSimulator.Remove(backLegMiddleBody);
                    this.sceneManager.PhysicsSimulator.Remove(backLegBottomBody);

                    state = State.Destroyed;

                    return;
                }
                else if (torsoBody.Rotation < MathHelper.ToRadians(180))
                {
                    torsoBody.Rotation += 0.15f;
                }

                return;
            }

            // Rotate until you are straight...
            if (MathHelper.ToDegrees(torsoBody.Rotation) < 180)
            {
                torsoBody.ApplyTorque(-2000000 * torsoBody.Rotation);
            }
            else
            {
                torsoBody.ApplyTorque(2000000 * torsoBody.Rotation);
            }

            // Check if the displayhit time has passed and take care of the frog's eyelids as well...
            TimeSpan displayHitTimePassed = DateTime.Now - this.hitDisplayBeginTime;

            // Outside the hit display, the tongue's limits are forced to zero on every update. Any
            // wider tongue range lasts only until the next update.
            if (displayHitTimePassed.TotalMilliseconds > HIT_DISPLAY_DURATION)
            {
                this.hitDisplayState = HitDisplayState.Normal;

                this.tongueAngleJoint.LowerLimit = MathHelper.ToRadians(0);
                this.tongueAngleJoint.UpperLimit = MathHelper.ToRadians(0);
            }
            else
            {
                TimeSpan flashTime = DateTime.Now - flashBeginTime;

                // Toggles between red and untinted every 150 ms, restarting the flash timer at
                // each toggle.
                if (flashTime.TotalMilliseconds > FLASH_INTERVAL)
                {
                    if (this.hitDisplayState == HitDisplayState.DisplayingHitNormal)
                    {
                        this.hitDisplayState = HitDisplayState.DisplayingHitRed;
                    }
                    else
                    {
                        this.hitDisplayState = HitDisplayState.DisplayingHitNormal;
                    }

                    flashBeginTime = DateTime.Now;
                }
            }

            // Check if it's time to jump yet
            if ((DateTime.Now - lastJumpTime).TotalSeconds >= 6)
            {
                Leap();
                lastJumpTime = DateTime.Now;
            }

            if (this.state == State.Landed)
            {
                return;
            }

            if (this.state == State.Jumping)
            {
                // Jumping ends once the torso is within 80 units of the intermediate point. The
                // spring is then replaced by a softer one (100, 10) attached 10 units below the
                // torso centre, and the target becomes the final platform.
                Vector2 vector = torsoBody.Position - nextPos;
                if (vector.Length() < 80)
                {
                    // Transition to Landing (Soft landing...)
                    this.sceneManager.PhysicsSimulator.Remove(fixedLinearSpring);
                    this.fixedLinearSpring = ControllerFactory.Instance.CreateFixedLinearSpring(this.sceneManager.PhysicsSimulator, torsoBody, torsoBody.GetLocalPosition(torsoBody.Position + new Vector2(0, 10)), torsoBody.Position, 100, 10);

                    nextPos = finalPos;

                    state = State.Landing;

                    return;
                }

                // Moves the anchor 8 units per update toward nextPos. The torso follows through
                // the spring rather than being moved directly.
                Vector2 vectorDifference = this.nextPos - this.fixedLinearSpring.WorldAttachPoint;
                vectorDifference.Normalize();

                this.fixedLinearSpring.WorldAttachPoint += vectorDifference * 8;
            }
            else
            {
                // Once within 350 units of the platform, the spring's rest length and stiffness
                // are set to 120 and the joints lock via Land.
                if ((torsoBody.Position - finalPos).Length() < 350)
                {
                    // Hard landing...
                    fixedLinearSpring.RestLength = 120;
                    fixedLinearSpring.SpringConstant = 120;

                    Land();

                    return;
                }

                // Steadily increase the flexibility of your joints
                this.HardenJoint(tongueAngleJoint, TONGUE_ANGLE_LOWER_LIMIT, TONGUE_ANGLE_UPPER_LIMIT);

                this.HardenJoint(frontLegTopAngleJoint, FRONT_LEG_TOP_ANGLE_LOWER_LIMIT, FRONT_LEG_TOP_ANGLE_UPPER_LIMIT);
                this.HardenJoint(frontLegBottomAngleJoint, FRONT_LEG_BOTTOM_ANGLE_LOWER_LIMIT, FRONT_LEG_BOTTOM_ANGLE_UPPER_LIMIT);

                this.HardenJoint(backLegTopAngleJoint, BACK_LEG_TOP_ANGLE_LOWER_LIMIT, BACK_LEG_TOP_ANGLE_UPPER_LIMIT);
                this.HardenJoint(backLegMiddleAngleJoint, BACK_LEG_MIDDLE_ANGLE_LOWER_LIMIT, BACK_LEG_MIDDLE_ANGLE_UPPER_LIMIT);
                this.HardenJoint(backLegBottomAngleJoint, BACK_LEG_BOTTOM_ANGLE_LOWER_LIMIT, BACK_LEG_BOTTOM_ANGLE_UPPER_LIMIT);

                // Movement
                Vector2 vectorDifference = this.nextPos - this.fixedLinearSpring.WorldAttachPoint;
                vectorDifference.Normalize();

                this.fixedLinearSpring.WorldAttachPoint += vectorDifference * 4;
            }
        }

        // This is where everything gets resolved
        private bool OnGeometryCollision(Geom geometry1, Geom geometry2, ContactList contactList)
        {
            if (this.state != State.Landing && this.state != State.Landed)
            {
                return true;
            }

            SceneObject sceneObject2 = this.sceneManager.GetBodyOwner(geometry2.Body);

            if (sceneObject2 == null)
            {
                return true;
            }
            else if (sceneObject2 is PlayerBird && PlayerBird.Head.CurrentState != BirdHead.State.Normal)
            {
                return false;
            }
            else if (sceneObject2 is Obstacle)
            {
                // This will trigger it to fall . . . (bwahahaha)
                if (this.state == State.Landed && this.firstImpact)
                {
                    // See if player bird touched it...
                    SceneObject tailSceneObject = PlayerBird.Tail.ConnectedSceneObject;
                    // A tail attached to the touched obstacle or to the frog itself is destroyed
                    // before the trembling starts.
                    if (tailSceneObject != null && (tailSceneObject == sceneObject2 || tailSceneObject == this))
                    {
                        PlayerBird.Tail.Destroy();
                    }

                    ((BennuSceneManager)this.sceneManager).StartTrembling();
                    sceneManager.SoundManagerComponent.PlayFX("Quake");

                    firstImpact = false;
                }

                // ... and reduce impact in order to make him float to the platform
                if (this.state == State.Landed)
                {
                    // Each obstacle contact while Landed quarters the torso velocity, damping the
                    // bounce on the platform.
                    this.torsoBody.LinearVelocity = this.torsoBody.LinearVelocity / 4;
                }
            }

            return true;
        }

        /// <summary>
        /// Draws a texture centred on its body, in screen space (world minus ScreenOffset, rounded
        /// by Globals.ToIntVector), using the body's rotation and the hit tint.
        /// </summary>
        private void DrawTexture(SpriteBatch spriteBatch, Texture2D texture, Body body)
        {
            spriteBatch.Draw(texture, Globals.ToIntVector(body.Position - this.sceneManager.ScreenOffset),
                null, (this.hitDisplayState == HitDisplayState.DisplayingHitRed ? hitColor : Color.White), body.Rotation,
                new Vector2(texture.Width / 2f, texture.Height / 2f),
                body.Scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Places an eyelid from its point in torso-artwork coordinates. The offset from
        /// torsoCenter, plus the hit displacement during any hit display, is rotated by the torso
        /// rotation and added to the torso position.
        /// </summary>
        private Vector2 GetEyelidWorldPosition(Vector2 frogPosition, Vector2 hitDisplacement)
        {
            return Globals.ToIntVector(torsoBody.Position + Vector2.Transform(frogPosition - torsoCenter + ((this.hitDisplayState == HitDisplayState.Normal) ? Vector2.Zero : hitDisplacement), Matrix.CreateRotationZ(torsoBody.Rotation)) - sceneManager.ScreenOffset);
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (currentScreenLayer == ScreenLayer.Middle)
            {
                // Tongue inside is drawn before the torso and the outer tongue after it, so the
                // torso sits between the two tongue layers.
                DrawTexture(spriteBatch, tongueInsideTexture, tongueBody);
                DrawTexture(spriteBatch, torsoTexture, torsoBody);
                DrawTexture(spriteBatch, tongueTexture, tongueBody);
                DrawTexture(spriteBatch, frontLegTopTexture, frontLegTopBody);
                DrawTexture(spriteBatch, frontLegBottomTexture, frontLegBottomBody);
                DrawTexture(spriteBatch, backLegTopTexture, backLegTopBody);
                DrawTexture(spriteBatch, backLegMiddleTexture, backLegMiddleBody);
                DrawTexture(spriteBatch, backLegBottomTexture, backLegBottomBody);

                // Eyelids
                spriteBatch.Draw(upperEyelidTexture, GetEyelidWorldPosition(new Vector2(253, 27), new Vector2(0, -8)),
					null, (this.hitDisplayState == HitDisplayState.DisplayingHitRed ? hitColor : Color.White), torsoBody.Rotation,
					new Vector2(upperEyelidTexture.Width / 2f, upperEyelidTexture.Height / 2f),
					torsoBody.Scale, SpriteEffects.None, 0);
                spriteBatch.Draw(lowerEyelidTexture, GetEyelidWorldPosition(new Vector2(254, 50), new Vector2(0, 8)),
					null, (this.hitDisplayState == HitDisplayState.DisplayingHitRed ? hitColor : Color.White), torsoBody.Rotation,
					new Vector2(lowerEyelidTexture.Width / 2f, lowerEyelidTexture.Height / 2f),
					torsoBody.Scale, SpriteEffects.None, 0);
            }
            else if (currentScreenLayer == ScreenLayer.Overlay)
            {
                // Dark red background bar at full length (left cap plus 160 pixels of centre),
                // drawn with a slightly larger depth than the foreground pieces.
                spriteBatch.Draw(lifeMeterLeft, new Vector2(570, 15), null, Color.DarkRed, 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.911f);
                spriteBatch.Draw(lifeMeterCenter, new Vector2(591, 20), new Rectangle(0, 0, 160, 15), Color.DarkRed, 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.911f);

                // Foreground bar is 2 pixels per health point and shrinks from the left. At 50
                // health it starts at x = 591 + 2 x 30 = 651 with width 100, ending at the fixed
                // 751 like the full bar, and the left cap moves to 630.
                spriteBatch.Draw(lifeMeterLeft, new Vector2(570 + 2 * (MAX_FROG_HEALTH - health), 15), null, (this.hitDisplayState == HitDisplayState.DisplayingHitRed ? hitColor : Color.White), 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.910f);
                spriteBatch.Draw(lifeMeterCenter, new Vector2(591 + 2 * (MAX_FROG_HEALTH - health), 20), new Rectangle(0, 0, 2 * health, 15), (this.hitDisplayState == HitDisplayState.DisplayingHitRed ? hitColor : Color.White), 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.91f);
                spriteBatch.Draw(lifeMeterRight, new Vector2(750, 15), null, (this.hitDisplayState == HitDisplayState.DisplayingHitRed ? hitColor : Color.White), 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.91f);
            }
        }

        /// <summary>
        /// Ignores hits arriving within HIT_INTERVAL of the previous call. Otherwise it removes
        /// healthLoss, starts the 1.5 s flash, and twitches the tongue to a fixed limit, which
        /// Update resets after the flash. At zero or below it kills the frog instead of playing the
        /// hit sound.
        /// </summary>
        public void TakeHit()
        {
            if ((DateTime.Now - lastHitTime).TotalMilliseconds > HIT_INTERVAL)
            {
                health -= healthLoss;

                this.tongueAngleJoint.LowerLimit = MathHelper.ToRadians(FRONT_LEG_TOP_ANGLE_LOWER_LIMIT);
                this.tongueAngleJoint.UpperLimit = MathHelper.ToRadians(FRONT_LEG_TOP_ANGLE_LOWER_LIMIT);

                this.hitDisplayState = HitDisplayState.DisplayingHitRed;

                hitDisplayBeginTime = DateTime.Now;
                flashBeginTime = DateTime.Now;

                if (health <= 0)
                {
                    this.state = State.Dead;

                    // Turns off collision response on each part's first geometry so the corpse
                    // falls through the scene. It also removes the holding spring, so gravity
                    // takes over.
                    this.rotationUponDeath = this.torsoBody.Rotation;

                    // Collision response should no longer be resolved
                    this.torsoBody.Geometries[0].CollisionResponseEnabled = false;
                    this.tongueBody.Geometries[0].CollisionResponseEnabled = false;
                    this.frontLegTopBody.Geometries[0].CollisionResponseEnabled = false;
                    this.frontLegBottomBody.Geometries[0].CollisionResponseEnabled = false;
                    this.backLegTopBody.Geometries[0].CollisionResponseEnabled = false;
                    this.backLegMiddleBody.Geometries[0].CollisionResponseEnabled = false;
                    this.backLegBottomBody.Geometries[0].CollisionResponseEnabled = false;

                    this.sceneManager.PhysicsSimulator.Remove(fixedLinearSpring);

                    this.playerBird.Tail.Destroy();
                    this.attachable = false;

                    // On death every Building in the scene starts destroying itself from its first
                    // block.
                    foreach (SceneObject sceneObject in this.sceneManager.SceneObjects)
                    {
                        if (sceneObject is Building)
                        {
                            Building building = (Building)sceneObject;
                            building.DestroyBlocks(building.Blocks[0], null);
                            building.Blocks[0].StartDestroying();
                        }
                    }

                    sceneManager.SoundManagerComponent.PlayFX("FrogDeath");
                }
                else
                {
                    sceneManager.SoundManagerComponent.PlayFX("FrogHit");
                }
            }

            this.lastHitTime = DateTime.Now;
        }

        #region XML Loading
        /// <summary>
        /// Builds a frog from a scene XML node, reading its torso position from the optional "Pos"
        /// attribute and defaulting to (0,0) when the attribute is absent.
        /// </summary>
        public static FrogBoss FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            FrogBoss frogBoss;

            XmlAttribute positionAttribute = node.Attributes["Pos"];
            Vector2 position;
            if (positionAttribute != null)
            {
                position = SceneManagerFactory.ToVector2(positionAttribute.Value);
            }
            else
            {
                position = Vector2.Zero;
            }

            frogBoss = new FrogBoss(sceneManager, position);

            return frogBoss;
        }
        #endregion

        /// <summary>
        /// Reports this frog as the owner of any of its seven bodies, and returns null for any
        /// other body.
        /// </summary>
        public override SceneObject ContainsBody(Body body)
        {
            if (body == this.torsoBody || body == this.tongueBody || body == this.frontLegTopBody || body == this.frontLegBottomBody || body == this.backLegTopBody || body == this.backLegMiddleBody || body == this.backLegBottomBody)
            {
                return this;
            }

            return null;
        }
    }
}
