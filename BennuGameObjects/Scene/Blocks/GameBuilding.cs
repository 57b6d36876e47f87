#region File Description

//-----------------------------------------------------------------------------
// GameBuilding.cs
//-----------------------------------------------------------------------------

#endregion

#region Using Statements

using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;

using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;

using  BennuGameObjects.PlayerBirdObjects;
#endregion

namespace BennuGameObjects.Scene.Blocks
{

    /// <summary>
    /// Carries the building and the block involved in an event. Both are set once in the
    /// constructor and exposed read-only.
    /// </summary>
    public class GameBuildingEventArgs
    {
        private GameBuilding gameBuilding;
        private Block block;

        public GameBuilding GameBuilding
        {
            get { return gameBuilding; }
        }

        public Block Block
        {
            get { return block; }
        }

        public GameBuildingEventArgs(GameBuilding newGameBuilding, Block newBlock)
        {
            gameBuilding = newGameBuilding;
            block = newBlock;
        }
    }

    /// <summary>
    /// Adds the player bird and the contact list on top of the building and block.
    /// </summary>
    public class PlayerBirdGameBuildingEventArgs : GameBuildingEventArgs
    {
        private PlayerBird playerBird;
        private ContactList contactList;

        public PlayerBird PlayerBird
        {
            get { return playerBird; }
        }

        public ContactList ContactList
        {
            get { return contactList; }
        }

        public PlayerBirdGameBuildingEventArgs(GameBuilding newGameBuilding, Block newBlock,
            PlayerBird newPlayerBird, ContactList newContactList)
            : base(newGameBuilding, newBlock)
        {
            playerBird = newPlayerBird;
            contactList = newContactList;
        }
    }

    /// <summary>
    /// Game buildings are a collection of game blocks that can expand, and be destructed.
    /// </summary>
    public class GameBuilding : Building
    {
        #region Constants
        /// <summary>
        /// The default block spawn speed, the slower spawn speed used under Normal difficulty, and
        /// the default destruction speed.
        /// </summary>
        public const float DEFAULT_SPAWN_SPEED = 1f;
        public const float DEFAULT_NORMAL_SPAWN_SPEED = 0.7f;
        public const float DEFAULT_DESTRUCTION_SPEED = 2f;



        #endregion

        #region Events
        /// <summary>
        /// Raised once for each block that raises its own OnDisappearing, through
        /// OnBlockDisappearing. Dispose clears it.
        /// </summary>
        public event GameBuildingEvent OnBuildingBlockDisappearing;
        #endregion

        #region Event Handlers

        #region Spawning Variables
        private float spawnSpeed;
        private float normalSpawnSpeed;
        /// <summary>
        /// Set in BuildBlocksFrom and written back out by SetXMLNode, so a load followed by a save
        /// keeps the file's destruction speeds.
        /// </summary>
        private float destructionSpeed;
        private float normalDestructionSpeed;

        #endregion
        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new instance of GameBuilding.
        /// </summary>
        /// <param name="newSceneManager">The scene being added to.</param>
        public GameBuilding(SceneManager newSceneManager, Vector2 newPosition,
            BlockDestructionMode newBlockDestructionMode,
            BlockExpansionMode newBlockExpansionMode)
            : base(newSceneManager, newPosition, newBlockDestructionMode,
            newBlockExpansionMode)
        {
            // Buildings draw on the Middle layer.
            screenLayer = ScreenLayer.Middle;
        }


        /// <summary>
        /// Adds a block to the building.
        /// </summary>
        /// <param name="newBlock">The block being added.</param>
        public override void AddBlock(Block newBlock, bool addBuildingPosition,
            bool addToScene)
        {
            // Call base implementation.
            base.AddBlock(newBlock, addBuildingPosition, addToScene);

            // Add the event handlers
            newBlock.OnDisappearing +=
                     new BlockEvent(OnBlockDisappearing);
        }

        /// <summary>
        /// Spawns any blocks involved in the block expansion.
        /// </summary>
        private void SpawnBlocks()
        {
            // A new expansion starts only when no block is currently spawning; otherwise the call
            // does nothing this update.
            if (spawningBlock == null)
            {
                // Choose a stationary block
                List<Block> availableBlocks = new List<Block>();

                foreach (Block block in this.blocks)
                {
                    // A candidate must be Idle and have fewer than four neighbours.
                    if (block.CurrentState == Block.State.Idle
                        && block.AdjacentBlocks.Count < 4)
                        availableBlocks.Add(block);

                }

                // With no candidate the building stops growing until a block becomes available.
                if (availableBlocks.Count == 0)
                    return;

                // Picks uniformly from the candidates using the shared random generator.
                Block chosenBlock = availableBlocks[
                    ProjectGlobals.GlobalSettings.Instance.Random.Next(availableBlocks.Count)];

                // Find all of the edges that point away from adjacent blocks
                Geom geom = chosenBlock.Body.Geometries[0];

                // Collects one world-space edge normal per vertex index of the chosen block's
                // first geometry.
                List<Vector2> edgeNormals = new List<Vector2>();

                for (int i = 0; i < geom.worldVertices.Length; i++)
                {
                    Vector2 edgeNormal = Vector2.Zero;
                    VertexHelper.GetEdgeNormal(geom.worldVertices, i, ref edgeNormal);
                    edgeNormals.Add(edgeNormal);
                }

                // For each one, check to see if it points at a block on this one's adjacency list
                foreach (Vector2 edgeNormal in edgeNormals)
                {
                    // An edge is rejected if any neighbour lies less than 90 degrees from its
                    // normal, that is, at a positive dot product. With a neighbour directly to the
                    // right at (1,0), normal (1,0) is at 0 degrees and rejected, while normal
                    // (0,1) is at exactly 90 degrees and kept.
                    bool isValid = true;
                    for (int i = 0; i < chosenBlock.AdjacentBlocks.Count; i++)
                    {

                        Vector2 direction = (
                        chosenBlock.AdjacentBlocks[i].Position - chosenBlock.Position);
                        direction.Normalize();

                        if (MathHelper.ToDegrees((float)Math.Acos(Vector2.Dot(edgeNormal, direction)))
                            < 90f)
                        {
                            isValid = false;
                            break;
                        }
                    }

                    // The first valid normal in vertex order is used. If none is valid, nothing
                    // spawns now, and the next Update tries again with a fresh random choice.
                    if (isValid)
                    {
                        SpawnBlock(chosenBlock, edgeNormal);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the block disappearing event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void OnBlockDisappearing(BlockEventArgs args)
        {
            // Re-raises the block's event as a building-level event so listeners only need to
            // subscribe to the building.
            Block block = args.Block;
  
            if (OnBuildingBlockDisappearing != null)
                OnBuildingBlockDisappearing(new GameBuildingEventArgs
                    (this,block));
            
        }
        #endregion

        #region Update
        /// <summary>
        /// Updates the game building.
        /// </summary>
        /// <param name="gameTime">A snapshot of the game's timing state.</param>
        public override void Update(GameTime gameTime)
        {
            // The base update runs first. Then, in Random expansion mode only, a spawn is
            // attempted on every update.
            base.Update(gameTime);

            if (blockExpansionMode == BlockExpansionMode.Random)
                this.SpawnBlocks();
        }
        #endregion

        #region Cleanup
        public override void Dispose()
        {
            base.Dispose();

            // Drops all subscribers so the building no longer references their handlers.
            OnBuildingBlockDisappearing = null;
        }
        #endregion

        #region Accessor Methods

        /// <summary>
        /// Gets the game colors for this cluster of building blocks.
        /// </summary>
        public List<GameColor> GetGameColors()
        {
            // Returns the distinct colours of Idle blocks in first-seen order, skipping null
            // entries. The list is empty when no block is Idle.
            List<GameColor> values = new List<GameColor>();
            foreach (Block block in blocks)
            {
                if (block == null)
                    continue;

                if (block.CurrentState == Block.State.Idle &&
                    !values.Contains(block.GameColor))
                    values.Add(block.GameColor);

            }

            return values;

        }

        /// <summary>
        /// A linear search that returns the first block whose Body is this exact reference, or null
        /// when none matches.
        /// </summary>
        public override SceneObject  ContainsBody(Body body)
        {
            foreach (Block block in blocks)
            {
                if (block == null)
                    continue;

                if (block.Body == body)
                    return block;

            }

            return null;
        }
        #endregion

        #region RPG Methods
        /// <summary>
        /// Loads the generic properties from the xmlNode.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <param name="position">The position.</param>
        /// <param name="blockExpansionMode">The blockExpansionMode.</param>
        protected static bool GetGenericAttributesFrom(XmlNode node,
            out Vector2 position, out BlockExpansionMode blockExpansionMode)
        {
            // The out parameters are given defaults first so that the early return below still
            // leaves them assigned: Zero and None.
            position = Vector2.Zero; blockExpansionMode = BlockExpansionMode.None;


            XmlAttribute posNode = node.Attributes["Pos"];

            // Without a Pos attribute the method returns false and the mode is not read.
            if (posNode == null)
                return false;

            position = SceneManagerFactory.ToVector2(posNode.Value);
            // The mode is stored as its integer value. If the attribute is absent, the mode stays
            // None.
            if (node.Attributes["BlockExpansionMode"] != null)
            {
                blockExpansionMode =
                    (BlockExpansionMode)Convert.ToInt32(node.Attributes["BlockExpansionMode"].Value);
            }



            return true;

        }

        /// <summary>
        /// Builds the blocks of the game building from the specified XmlNode.
        /// </summary>
        /// <param name="node">A XmlNode.</param>
        protected void BuildBlocksFrom(XmlNode node)
        {
            // Reset to the default of 2 before the attribute can override it.
            destructionSpeed = DEFAULT_DESTRUCTION_SPEED;

            Block rpgBlock;
            // A local that hides the spawnSpeed field. It takes 0.7 when the first current player
            // is on Normal difficulty and 1 otherwise.
            float spawnSpeed = 
                (BennuGameObjects.Data.GameData.CurrentPlayers[0].CurrentDifficulty ==
                    Data.Difficulty.Normal) ? DEFAULT_NORMAL_SPAWN_SPEED :
                    DEFAULT_SPAWN_SPEED;

            if (node.Attributes["SpawnSpeed"] != null)
            {

                // Parsed with the invariant culture. A file value of exactly 1 under Normal
                // difficulty becomes 0.7, which matches SetXMLNode always writing 1. Any other
                // value is used as given.
                spawnSpeed =
                    Convert.ToSingle(node.Attributes["SpawnSpeed"].Value,
                    Globals.InvariantCultureInfo);

                // In case it is normal, make it normal spawn speed.
                if (spawnSpeed == DEFAULT_SPAWN_SPEED &&
                    (BennuGameObjects.Data.GameData.CurrentPlayers[0].CurrentDifficulty ==
                     Data.Difficulty.Normal))
                    spawnSpeed = DEFAULT_NORMAL_SPAWN_SPEED;
            
            }

            if (node.Attributes["DestructionSpeed"] != null)
                destructionSpeed =
                    Convert.ToSingle(node.Attributes["DestructionSpeed"].Value,
                    Globals.InvariantCultureInfo);

            // Falls back to the plain destruction speed when no Normal-specific value is given.
            if (node.Attributes["NormalDestructionSpeed"] != null)
                normalDestructionSpeed =
                    Convert.ToSingle(node.Attributes["NormalDestructionSpeed"].Value,
                    Globals.InvariantCultureInfo);

            else
                normalDestructionSpeed = destructionSpeed;

            

            // Each element child becomes one block; comments and whitespace nodes are skipped.
            // Every block gets the same spawn speed, and its destruction speed is chosen by the
            // first player's difficulty.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.NodeType != XmlNodeType.Element) continue;
                rpgBlock = Block.FromXmlNode(sceneManager, this, childNode);

                rpgBlock.SpawnSpeed = spawnSpeed;
                rpgBlock.DestructionSpeed = 
                    (BennuGameObjects.Data.GameData.CurrentPlayers[0].CurrentDifficulty ==
                     Data.Difficulty.Normal) ?
                     normalDestructionSpeed : destructionSpeed;


                // See if the sort depth is the highest
                if (rpgBlock.SortDepth > maxSortDepth)
                    maxSortDepth = rpgBlock.SortDepth;

                // Goes through the AddBlock override, so each block's OnDisappearing is also
                // hooked to this building.
                AddBlock(rpgBlock, true, true);

            }

            // Runs only after every block is added, so adjacency sees the whole building.
            // SpawnBlocks relies on the adjacency lists this produces.
            FindAdjacentBlocks();
        }


        /// <summary>
        /// Constructs a new GameBuilding from the specified XmlNode.
        /// </summary>
        /// <param name="sceneManager">The scene manager.</param>
        /// <param name="node">A XmlNode.</param>
        public static GameBuilding FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            GameBuilding gameBuilding = null;
            Vector2 position;
            BlockExpansionMode blockExpansionMode;

            // The return value is ignored. A node without Pos builds a building at Vector2.Zero
            // with expansion mode None.
            GetGenericAttributesFrom(node, out position, out blockExpansionMode);


          // Loaded buildings always use ColorSpreadTotal destruction, whatever the file contains.
          gameBuilding = new GameBuilding(sceneManager, position, BlockDestructionMode.ColorSpreadTotal,
              blockExpansionMode);
          gameBuilding.BuildBlocksFrom(node);


            return gameBuilding;
        }

        /// <summary>
        /// Sets an xmlNode from the selected object that should
        /// match the format outlined in the Bennu Game Engine documentation.
        /// </summary>
        /// <param name="document">The document to be used to
        /// create any new XML objects.</param>
        /// <param name="xmlNode">The xmlNode to be set.</param>
        /// <returns>True if the xml node was properly created,
        /// false otherwise.</returns>
        public override bool SetXMLNode(XmlDocument document,
            XmlNode xmlNode)
        {
            // Fails if the base fails or if the building has no blocks, so an empty building is
            // never written.
            if (!base.SetXMLNode(document, xmlNode))
                return false;

            // If the block has no attached blocks,
            //remove it.
            if (blocks.Count == 0)
                return false;


            XmlNode node;
            XmlAttribute attribute;

            // Writes the building-level attributes that BuildBlocksFrom and
            // GetGenericAttributesFrom read back.
            attribute = document.CreateAttribute("BlockExpansionMode");
            attribute.Value = Convert.ToString((int)blockExpansionMode);
            xmlNode.Attributes.Append(attribute);

            // spawn speed should always be default.
            attribute = document.CreateAttribute("SpawnSpeed");
            // Always writes the default value of 1, whatever speed is in use; on load under Normal
            // difficulty this maps back to 0.7.
            attribute.Value = (DEFAULT_SPAWN_SPEED).ToString();
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("DestructionSpeed");
            attribute.Value = destructionSpeed.ToString(Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("NormalDestructionSpeed");
            attribute.Value = normalDestructionSpeed.ToString(Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);

            
            // Sort depths are reassigned in list order, starting at .001 and stepping by .0001:
            // the first block gets .001, the second .0011, the third .0012. Saving therefore
            // changes the live blocks' depths.
            float depth = .001f;

            foreach (Block block in blocks)
                {

                    block.SortDepth = depth;

                    node = document.CreateNode(XmlNodeType.Element,
                     block.GetType().Name, "");

                    // The block's position is made relative to the building only while it is
                    // serialised. It is restored on both the failure path and the success path, so
                    // the live block ends where it started.
                    block.Position -= position;
                    if (!block.SetXMLNode(document, node))
                    {
                        block.Position += position;
                    // One failing block aborts the save, and child nodes already appended stay in
                    // xmlNode.
                    return false;
                    }
                    block.Position += position;



                    xmlNode.AppendChild(node);

                   depth += .0001f;
                    

                }


                // Reached only when every block serialised successfully.
                return true;

            
        }
        #endregion
    }
}
