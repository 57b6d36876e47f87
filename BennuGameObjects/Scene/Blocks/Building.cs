using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame;
using ProjectGlobals;

namespace BennuGameObjects.Scene.Blocks {
    /// <summary>
    /// An edifice made up of blocks.
    /// </summary>
    public abstract class Building : SceneObject {

        /// <summary>
        /// The rate at which the building spins when blocks are added or removed.
        /// </summary>
        public const float ORIENTATION_INCREMENT = 0.1f;

        /// <summary>
        /// How hard the blocks collide with objects in the game world.
        /// </summary>
        public const float COLLISION_FORCE = 3E+3f;

        /// <summary>
        /// Describes the manner in which a block is destroyed.
        /// </summary>
        public enum BlockDestructionMode { ColorSpreadTotal, SingleBlock }

        /// <summary>
        /// Describes the manner in which a block spreads.
        /// </summary>
        public enum BlockExpansionMode { None, OnDifferentColor, Random, Path }

        /// <summary>
        /// Called when all blocks in the edifice have been destroyed.
        /// </summary>
        public event NoArgsEvent OnAllBlocksDestroyed;

        /// <summary>
        /// Called when Bird collides with a Block.
        /// </summary>
        public event PlayerGameBuildingEvent OnBirdDestroyingBlock;

        // the position of this building.
        protected Vector2 position;

        // the rotation of this building.
        protected float rotation;

        // the maximum depth of any block.
        protected float maxSortDepth;

        /// <summary>
        /// The transforms of this building, relative to the center position.
        /// </summary>
        internal List<Block> blocks;

        /// <summary>
        /// Reusable block objects that have been deactivated.
        /// </summary>
        internal Queue<Block> blockCache;

        // Internal variable for the block currently being spawned.
        internal Block spawningBlock;

        // The method in which a block is destroyed.
        internal BlockDestructionMode blockDestructionMode;

        // The method in which a block spreads.
        internal BlockExpansionMode blockExpansionMode;

        /// <summary>
        /// Gets the global position of this building.
        /// </summary>
        public override Vector2 Position { get { return position; } set { position = value; } }

        /// <summary>
        /// Gets the orientation of this building.
        /// </summary>
        public override float Rotation { get { return rotation; } set { rotation = value; } }

        /// <summary>
        /// Gets all blocks in this building.
        /// </summary>
        public List<Block> Blocks { get { return blocks; } }

        /// <summary>
        /// Gets the maximum depth of any block.
        /// </summary>
        public float MaxSortDepth { get { return maxSortDepth; } set { maxSortDepth = value; } }

        public Building(SceneManager newSceneManager, Vector2 newPosition,
            BlockDestructionMode newBlockDestructionMode, BlockExpansionMode newBlockExpansionMode) : base(newSceneManager) {

            // assign the parameters
            position = newPosition;
            rotation = 0;
            maxSortDepth = 0;
            blockDestructionMode = newBlockDestructionMode;
            blockExpansionMode = newBlockExpansionMode;
            spawningBlock = null;

            // initialize the containers we'll use to keep track of all of our blocks
            // set the size of our block cache
            System.Random random = new System.Random();
            blocks = new List<Block>();
            blockCache = new Queue<Block>();

            // create our object cache so that we don't keep recreating the same objects
            if (blockExpansionMode == BlockExpansionMode.OnDifferentColor ||
                blockExpansionMode == BlockExpansionMode.Random) {
                Block block;
                // Only the expanding modes pre-fill the cache with 200 Active blocks; other
                // buildings fill it only as blocks are destroyed or removed.
                for (int i = 0; i < 200; ++i) {
                    block = CreateActiveBlock();
                    blockCache.Enqueue(block);
                }
            }


            // listen for the removal of buildings from the scene manager
            sceneManager.OnRemoveSceneObject += new RemoveSceneObjectHandler(OnRemoveSceneObject);

            // listen for duplication of buildings
            sceneManager.OnDuplicateSceneObject += new DuplicateSceneObjectHandler(OnDuplicateSceneObject);
        }

        /// <summary>
        /// Creates an editable Block.
        /// </summary>
        private Block CreateActiveBlock() {
            // InitializeOnSpawn overwrites this colour and type when the block spawns.
            return new Block(sceneManager, this, GameColor.Blue, GlobalSettings.Instance.Random.Next(3) + 1, Block.Appearance.Active);
        }
        
        /// <summary>
        /// Adds a new block to the building.
        /// </summary>
        /// <param name="addBuildingPosition">Whether to add this building's position to the block.</param>
        /// <param name="addToScene">Whether to add the block instance to this 
        /// building's scene manager.</param>
        public virtual void AddBlock(Block newBlock, bool addBuildingPosition, bool addToScene) {
            // The offset is added to whatever position the block already has.
            if (addBuildingPosition) {
                newBlock.Position += position;
            }

            blocks.Add(newBlock);

            if (addToScene) {
                newBlock.AddToScene();
            }
        }

        /// <summary>
        /// Adds a new active block to this building, which attaches itself to its father block and expands.
        /// </summary>
        /// <param name="fatherBlock">The block that this Building will expand from.</param>
        /// <param name="spawnDirection">The vector direction to spawn and expand the block in.</param>
        public void SpawnBlock(Block fatherBlock, Vector2 spawnDirection) {
            // take a block from the cache, or create one if the cache is empty
            if (blockCache.Count > 0) {
                spawningBlock = blockCache.Dequeue();
            } else {
                spawningBlock = CreateActiveBlock();
            }
            // A spawned block takes its father's colour, so a burn spreading through the father
            // reaches it too.
            spawningBlock.InitializeOnSpawn(
                fatherBlock,
                fatherBlock.GameColor,
                GlobalSettings.Instance.Random.Next(3) + 1,
                spawnDirection
            );

            // add the block to the building
            AddBlock(spawningBlock, false, true);
        }

        private GameColor GenerateRandomColor(Random random) {
            return (GameColor)random.Next(3);
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime) {
            // if this building isn't on the current screen return
            if (currentScreenLayer != screenLayer) {
                return;
            }

            // draw all blocks
            foreach (Block block in blocks) {
                block.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
        }

        private static bool BlockIsColorAndState(Block block, GameColor color, Block.State state) {
            return block.GameColor == color && block.CurrentState == state;
        }

        /// <summary>
        /// Destroys a block and all its adjacent blocks of the same color, if they can be destroyed.
        /// </summary>
        public void DestroyBlocks(Block block, Block senderBlock) {
            // The two stacks are pushed and popped together, so each popped block pairs with the
            // block that reached it.
            Stack<Block> pendingDeletion = new Stack<Block>();
            Stack<Block> senders = new Stack<Block>();

            // start with the given starting block
            pendingDeletion.Push(block);
            senders.Push(senderBlock);

            // iterate through all blocks
            while (pendingDeletion.Count > 0) {
                block = pendingDeletion.Pop();
                senderBlock = senders.Pop();

                // stop the spawning process if the spawning block is being destroyed
                if (block == spawningBlock) {
                    spawningBlock = null;
                }

                // if our current mode is total, begin deletion of the first block
                if (blockDestructionMode == BlockDestructionMode.ColorSpreadTotal) {
                    // Marking a block as waiting makes it no longer destroyable, so each block is
                    // marked once and the loop ends; a block pushed twice is skipped the second
                    // time.
                    if (block.CanBeDestroyed()) {
                        if (senderBlock == null ||
                            block.GameColor == senderBlock.GameColor) {
                            block.WaitForDestruction(senderBlock);
                            if (senderBlock != null && senderBlock.AdjacentBlocks.Contains(block)) {
                                senderBlock.ChildBlocks.Add(block);
                            }
                        }
                    }
                }

                // in total mode, add all adjacent blocks of the same color to be destroyed
                for (int i=0; i < block.AdjacentBlocks.Count; ++i) {
                    Block blockNext = block.AdjacentBlocks[i];
                    if (blockDestructionMode == BlockDestructionMode.ColorSpreadTotal && blockNext.CanBeDestroyed() && blockNext.GameColor == block.GameColor) {
                        pendingDeletion.Push(blockNext);
                        senders.Push(block);
                    }
                }
            }
        }

        /// <summary>
        /// Adds any blocks to a block's list of adjacent draws if they are within its radius.
        /// </summary>
        public void FindAdjacentBlocks() {

            float smallestScale;
            // Adds without checking for duplicates, so this is meant to run once over blocks with
            // empty adjacency lists; every pair is visited twice, so links go both ways.
            foreach (Block block in blocks) {
                foreach (Block other in blocks) {
                    smallestScale = MathHelper.Min(block.Body.Scale, other.Body.Scale);

                    if (block != other) {
                        // Centres at most one block width apart share an edge, e.g. at scale 1
                        // side neighbours are 40 apart, while diagonal ones are about 56.6 apart
                        // and are left out.
                        if ((block.Position - other.Position).Length() <= 40 * smallestScale) {
                            block.AdjacentBlocks.Add(other);
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// Gets the block closest to the given point in the World space.
        /// </summary>
        /// <param name="pos">The point to check distances from.</param>
        /// <param name="smallestDistance">Outputs the smallest distance between the nearest block and the given point.</param>
        /// <returns>The block closest to the given point.</returns>
        public Block GetClosestBlock(ref Vector2 pos, out float smallestDistance) {
            Block closest = null;
            float currentDistance;
            smallestDistance = float.MaxValue;
            currentDistance = float.MaxValue;

            // find the blocks also colliding with the given block
            foreach (Block block in blocks) {
                currentDistance = Vector2.Distance(block.Position, pos);
                // Ties keep the earlier block; with no blocks the result is null and
                // float.MaxValue.
                if (closest != null && currentDistance >= smallestDistance) {
                    continue;
                }
                closest = block;
                smallestDistance = currentDistance;
            }

            return closest;
        }

        /// <summary>
        /// Updates this building's blocks.
        /// </summary>
        public override void Update(GameTime gameTime) {
            // stop spawning a block if its destroyed or if it has finished growing
            if (spawningBlock != null &&
                spawningBlock.CurrentState == Block.State.Idle) {
                // let the now-idle block know of which block it is connected to
                foreach (Block adjacentBlock in blocks) {
                    // Links are made in both directions, with the grown block's scale as the
                    // reach.
                    if (adjacentBlock != spawningBlock) {
                        if (Vector2.Distance(adjacentBlock.Body.Position, spawningBlock.Body.Position) <=
                            40 * spawningBlock.Body.Scale) {
                            if (!spawningBlock.AdjacentBlocks.Contains(adjacentBlock)) {
                                spawningBlock.AdjacentBlocks.Add(adjacentBlock);
                            }
                            if (!adjacentBlock.AdjacentBlocks.Contains(spawningBlock)) {
                                adjacentBlock.AdjacentBlocks.Add(spawningBlock);
                            }
                        }
                    }
                }
                // spawningBlock holds only the block from the latest SpawnBlock call; a block
                // replaced there before reaching Idle is never linked here.
                spawningBlock = null;
            }

            // alert game when the building has no more blocks
            if (spawningBlock == null &&
                blocks.Count == 0 &&
                OnAllBlocksDestroyed != null) {
                // This fires on every update while the building is empty and nothing is growing,
                // not just once.
                OnAllBlocksDestroyed();
            }


            // update our blocks
            Block block;
            for (int i=0; i < blocks.Count; ++i) {
                block = blocks[i];

                if (block != null) {
                    if (block.CurrentState == Block.State.Destroyed) {

                        // Neighbours drop the destroyed block; its own list is cleared when
                        // InitializeOnSpawn reuses it.
                        foreach (Block adjacentBlock in block.AdjacentBlocks) {
                            adjacentBlock.AdjacentBlocks.Remove(block);
                        }

                        block.RemoveFromScene();
                        blocks.RemoveAt(i);
                        // Destroyed blocks return to the cache for SpawnBlock to reuse.
                        blockCache.Enqueue(block);
                        
                        // Stepping back keeps the block shifted into slot i from being skipped.
                        --i;
                    } else {
                        block.Update(gameTime);
                    }
                }
            }
            
        }

        public override void Dispose() {
            base.Dispose();

            OnAllBlocksDestroyed = null;
            OnBirdDestroyingBlock = null;
            // A new delegate removes the earlier one because delegates with the same target and
            // method compare equal.
            sceneManager.OnRemoveSceneObject -= new RemoveSceneObjectHandler(OnRemoveSceneObject);
            sceneManager.OnDuplicateSceneObject -= new DuplicateSceneObjectHandler(OnDuplicateSceneObject);

            // dispose our constituent blocks
            if (blocks != null) {
                foreach (Block block in blocks) {
                    block.Dispose();
                }
                blocks = null;
            }
            foreach (Block block in blockCache) {
                block.Dispose();
            }
            blockCache = null;
        }

        /// <summary>
        /// Helper method called when we have duplicated a scene object.
        /// </summary>
        /// <param name="original">The original scene object.</param>
        /// <param name="duplicate">The duplicated scene object.</param>
        private void OnDuplicateSceneObject(SceneObject original, SceneObject duplicate) {
            if (original is Block &&
                blocks.Contains((Block)original)) {
                // A copy of one of this building's blocks joins it and the scene, but gets no
                // adjacency links.
                AddBlock((Block)duplicate, false, true);
            }
        }

        /// <summary>
        /// Helper method called when we have removed a scene object.
        /// </summary>
        /// <param name="sceneObject">The removed scene object.</param>
        private void OnRemoveSceneObject(SceneObject sceneObject) {
            if (sceneObject is Block) {
                Block block = (Block)sceneObject;
                if (blocks.Contains(block)) {
                    blocks.Remove(block);
                    // A removed block is cached for reuse, and every remaining block drops it from
                    // its adjacency and child lists, even when it came from another building.
                    blockCache.Enqueue(block);
                }

                // check if this block was removed for any adjacent lists
                foreach (Block currBlock in blocks) {
                    currBlock.CheckDeletedBlock(block);
                }
            }
        }

        /// <summary>
        /// Called when a block collides with the Bird avatar.
        /// </summary>
        /// <param name="args"></param>
        public void BirdDestroyingBlock(PlayerBirdGameBuildingEventArgs args) {
            if (OnBirdDestroyingBlock != null) {
                OnBirdDestroyingBlock(args);
            }
        }
    }
}
