/*
 * A square, static physics block of a building that a bird head with a flame of the same colour
 * sets on fire. Its collision handler tells the building to spread the fire and starts its own
 * burn. Update moves it through its states with one progress value from 0 to 1: Spawning grows it
 * out of a father block, WaitingForDestruction waits for a sender block to burn far enough, and
 * Disappearing fades it with particles until it is Destroyed. InitializeOnSpawn reuses an existing
 * block and resets its links. Colour and TypeIndex are read from and written to level XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.PlayerBirdObjects;
using ProjectGlobals;

namespace BennuGameObjects.Scene.Blocks
{
    /// <summary>
    /// A square block of a building. A flame of its colour burns it, and the burning spreads to
    /// the adjacent blocks of the same colour.
    /// </summary>
    public class Block : EditableSceneObject
    {
        #region Constants and Enums

        /// <summary>
        /// Side length at scale 1; the collision square and the drawing both multiply it by
        /// body.Scale.
        /// </summary>
        private const float SIZE = 40f;

        // how far a block has burnt before the blocks waiting for it catch fire
        private const float CATCH_FIRE_PROGRESS = 0.5f;

        /// <summary>
        /// Only Idle and Spawning blocks can be set on fire; Destroyed blocks ignore collisions.
        /// </summary>
        public enum State { Idle, Spawning, WaitingForDestruction, Disappearing, Destroyed }

        /// <summary>
        /// Translucent blocks have collision turned off and are drawn pale white.
        /// </summary>
        public enum Appearance { Active, Translucent }

        /// <summary>
        /// Raised each time a block starts burning, whether from a bird or from a spreading fire.
        /// </summary>
        public event BlockEvent OnDisappearing;

        #endregion

        #region Fields

        private Building building;
        private GameColor gameColor;
        private int typeIndex;
        private Appearance appearance;
        private State state;
        private List<Block> adjacentBlocks;
        private List<Block> childBlocks;
        /// <summary>
        /// The block this one waits on before burning; null means start at the next update.
        /// </summary>
        private Block senderBlock;
        /// <summary>
        /// The block a spawning block grows out of.
        /// </summary>
        private Block fatherBlock;
        /// <summary>
        /// Multiplied by the block size, so (1,0) ends exactly one block to the right of the
        /// father.
        /// </summary>
        private Vector2 spawnDirection;
        private Texture2D texture;
        private Vector2 textureOrigin;
        private Color tintColor;
        private float spawnSpeed;
        private float destructionSpeed;
        /// <summary>
        /// Shared by spawning and burning, and reset to 0 at the start of each.
        /// </summary>
        private float progress;
        /// <summary>
        /// Created at the first burn and reused when the block burns again.
        /// </summary>
        private BlockParticleFX particleFX;

        #endregion

        #region Properties

        public GameColor GameColor
        {
            get { return gameColor; }
        }

        public State CurrentState
        {
            get { return state; }
        }

        public List<Block> AdjacentBlocks
        {
            get { return adjacentBlocks; }
        }

        /// <summary>
        /// The blocks that catch fire from this one.
        /// </summary>
        public List<Block> ChildBlocks
        {
            get { return childBlocks; }
        }

        public float SpawnSpeed
        {
            set { spawnSpeed = value; }
        }

        public float DestructionSpeed
        {
            set { destructionSpeed = value; }
        }

        #endregion

        #region Initialization

        public Block(SceneManager newSceneManager, Building newBuilding, GameColor newGameColor, int newTypeIndex, Appearance newAppearance)
            : base(newSceneManager)
        {
            building = newBuilding;
            appearance = newAppearance;
            adjacentBlocks = new List<Block>();
            childBlocks = new List<Block>();
            spawnSpeed = GameBuilding.DEFAULT_SPAWN_SPEED;
            destructionSpeed = GameBuilding.DEFAULT_DESTRUCTION_SPEED;

            // the body joins the simulator only when the block is added to the scene
            body = CreateBody();
            SetLook(newGameColor, newTypeIndex);
            state = State.Idle;
        }

        /// <summary>
        /// A static body, so the simulator does not move the block; spawning moves it by setting
        /// its position.
        /// </summary>
        protected override Body CreateBody()
        {
            Body newBody = BodyFactory.Instance.CreateRectangleBody(SIZE, SIZE, 1f);
            newBody.IsStatic = true;
            CreateGeom(newBody);
            return newBody;
        }

        /// <summary>
        /// The square follows the body's current scale, and each new geometry gets its own
        /// OnCollision handler, which is why UpdateScale rebuilds it.
        /// </summary>
        private void CreateGeom(Body newBody)
        {
            Geom geom = GeomFactory.Instance.CreateRectangleGeom(newBody, SIZE * newBody.Scale, SIZE * newBody.Scale);
            geom.CollisionEnabled = appearance == Appearance.Active;
            geom.Collision += OnCollision;
        }

        /// <summary>
        /// Type 0 or lower uses the "Block1" texture. Textures are cached per scene manager, so
        /// each one loads once. Translucent blocks get white at alpha 96, and the rest get their
        /// game colour.
        /// </summary>
        private void SetLook(GameColor newGameColor, int newTypeIndex)
        {
            gameColor = newGameColor;
            typeIndex = newTypeIndex;
            string key = "Block" + Math.Max(typeIndex, 1);
            if (!sceneManager.TextureCache.ContainsKey(key))
            {
                sceneManager.TextureCache[key] = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\Blocks\\" + key);
            }
            texture = sceneManager.TextureCache[key];
            textureOrigin = new Vector2(texture.Width, texture.Height) / 2f;
            tintColor = appearance == Appearance.Translucent ? new Color(255, 255, 255, 96) : Globals.TranslateGameColor(gameColor);
        }

        /// <summary>
        /// Makes a cached block grow out of its father block in the given direction.
        /// </summary>
        public void InitializeOnSpawn(Block father, GameColor newGameColor, int newTypeIndex, Vector2 direction)
        {
            // Links are cleared because the block is reused. It starts at the father's position
            // with progress 0 and depth matching the father's.
            fatherBlock = father;
            spawnDirection = direction;
            SetLook(newGameColor, newTypeIndex);
            adjacentBlocks.Clear();
            childBlocks.Clear();
            senderBlock = null;
            sortDepth = father.SortDepth;
            body.Position = father.Position;
            progress = 0f;
            state = State.Spawning;
        }

        /// <summary>
        /// Applies the body's scale to the block's collision square.
        /// </summary>
        public void UpdateScale()
        {
            // Call this after changing body.Scale; every geometry is dropped and one is made at
            // the new size.
            body.Geometries.Clear();
            CreateGeom(body);
        }

        #endregion

        #region Destruction

        /// <summary>
        /// Blocks that are waiting, burning or destroyed are not set on fire again.
        /// </summary>
        public bool CanBeDestroyed()
        {
            return state == State.Idle || state == State.Spawning;
        }

        /// <summary>
        /// Marks the block to catch fire once the given block has burnt far enough.
        /// </summary>
        public void WaitForDestruction(Block sender)
        {
            // Update starts the burn once the sender is null, destroyed, or at least half burnt.
            senderBlock = sender;
            state = State.WaitingForDestruction;
        }

        public void StartDestroying()
        {
            // Progress restarts at 0 so it now measures the burn.
            state = State.Disappearing;
            progress = 0f;
            if (particleFX == null)
            {
                particleFX = new BlockParticleFX();
            }
            particleFX.Initialize(this);

            if (OnDisappearing != null)
            {
                OnDisappearing(new BlockEventArgs(this));
            }
        }

        /// <summary>
        /// Forgets a block that left the building.
        /// </summary>
        public void CheckDeletedBlock(Block block)
        {
            // Removing a block that is not in a list leaves that list unchanged.
            adjacentBlocks.Remove(block);
            childBlocks.Remove(block);
        }

        private bool OnCollision(Geom geometry1, Geom geometry2, ContactList contactList)
        {
            // Returning false skips the contact for a destroyed block; every other case returns
            // true, so the contact stays.
            if (state == State.Destroyed)
            {
                return false;
            }

            // a bird head with a flame of this block's colour sets it on fire
            PlayerBird playerBird = sceneManager.GetBodyOwner(geometry2.Body) as PlayerBird;
            // The other geometry must belong to the head body itself, the block must be Idle or
            // Spawning, the colours must match, and the head must be Normal.
            if (playerBird != null && geometry2.Body == playerBird.Head.Body && CanBeDestroyed() &&
                playerBird.Head.GameColor == gameColor && playerBird.Head.CurrentState == BirdHead.State.Normal)
            {
                // The building hears of the hit first, then the head, then the fire spreads
                // through DestroyBlocks before this block starts burning.
                building.BirdDestroyingBlock(new PlayerBirdGameBuildingEventArgs(building as GameBuilding, this, playerBird, contactList));
                playerBird.Head.OnBlockCollision(this);
                building.DestroyBlocks(this, null);
                StartDestroying();
            }

            return true;
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            // Example: at spawnSpeed 2 and 1/60 s per frame, progress gains about 0.033 per frame
            // and spawning takes 30 frames. Math.Min caps progress at exactly 1, so the equality
            // checks end each phase.
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            switch (state)
            {
                case State.Spawning:
                    progress = Math.Min(progress + spawnSpeed * elapsedSeconds, 1f);
                    // Slides the block from the father's position to one scaled block length along
                    // the spawn direction.
                    body.Position = fatherBlock.Position + spawnDirection * SIZE * body.Scale * progress;
                    if (progress == 1f)
                    {
                        state = State.Idle;
                    }
                    break;

                case State.WaitingForDestruction:
                    if (senderBlock == null || senderBlock.state == State.Destroyed ||
                        senderBlock.state == State.Disappearing && senderBlock.progress >= CATCH_FIRE_PROGRESS)
                    {
                        StartDestroying();
                    }
                    break;

                // Particles update every frame of the burn and are removed when it reaches 1.
                case State.Disappearing:
                    progress = Math.Min(progress + destructionSpeed * elapsedSeconds, 1f);
                    particleFX.Update();
                    if (progress == 1f)
                    {
                        state = State.Destroyed;
                        particleFX.Remove(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// A texture 80 wide at scale 1 is drawn at 0.5, so it covers 40 units. The position is
        /// rounded to whole pixels.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // the building draws its blocks on its own layer; a burning block darkens and fades
            spriteBatch.Draw(texture, Globals.ToIntVector(body.Position - sceneManager.ScreenOffset), null,
                state == State.Disappearing ? tintColor * (1f - progress) : tintColor,
                body.Rotation, textureOrigin, body.Scale * SIZE / texture.Width, SpriteEffects.None, sortDepth);
        }

        #endregion

        #region Level Files

        public static Block FromXmlNode(SceneManager sceneManager, Building building, XmlNode node)
        {
            // Color is required. TypeIndex is optional, and a missing one picks 1, 2 or 3 at
            // random, since Next(3) gives 0 to 2.
            XmlAttribute typeIndexAttribute = node.Attributes["TypeIndex"];
            Block block = new Block(sceneManager, building, Globals.ToGameColor(node.Attributes["Color"].Value),
                typeIndexAttribute != null ? Convert.ToInt32(typeIndexAttribute.Value) : GlobalSettings.Instance.Random.Next(3) + 1,
                Appearance.Active);
            block.SetGenericAttributesFromXmlNode(node);
            return block;
        }

        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            base.SetXMLNode(document, xmlNode);

            // Both attributes are written so that reloading the level keeps the block's colour and
            // texture.
            XmlAttribute attribute = document.CreateAttribute("Color");
            attribute.Value = gameColor.ToString();
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("TypeIndex");
            attribute.Value = typeIndex.ToString();
            xmlNode.Attributes.Append(attribute);

            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Drops every OnDisappearing handler so the block holds no subscribers.
            OnDisappearing = null;
        }

        #endregion
    }
}
