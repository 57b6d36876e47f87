/*
 * Builds on-screen text out of translucent physics blocks, one block per '#' cell in a grid
 * pattern for each character. The patterns are loaded once from an XML file into a static table
 * that every instance shares. The constructor lays letters out left to right, remembers the first
 * block of each letter and links neighbouring blocks. Destroy only starts a timer: Update starts
 * breaking the blocks and raises OnDestroy once DISPLAY_TIME milliseconds have passed. Every frame
 * Update also moves all blocks by the screen scroll, so the text stays fixed on screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;

namespace BennuGameObjects.Scene.Blocks
{
    public class AlphabetBuilding : Building
    {
        /// <summary>
        /// Gap between letters before scaling; it is multiplied by scale during layout.
        /// </summary>
        public float LETTER_SEPARATION_X = 15f;
        /// <summary>
        /// Milliseconds that must pass after Destroy before the blocks start breaking.
        /// </summary>
        public float DISPLAY_TIME = 1000f;

        /// <summary>
        /// One character's pattern: each string is a row, and each '#' marks a cell that gets a
        /// block.
        /// </summary>
        public class AlphabetLetter
        {
            string[] blockPositions;

            public string[] BlockPositions
            {
                get { return blockPositions; }
                set { blockPositions = value; }
            }

            public AlphabetLetter(string[] newBlockPositions)
            {
                blockPositions = newBlockPositions;
            }
        }

        public event ProjectGlobals.NoArgsEvent OnDestroy;
        /// <summary>
        /// Static table filled on the first construction and shared by all instances.
        /// </summary>
        static Dictionary<char, AlphabetLetter> letters;
        /// <summary>
        /// The first block of each letter; destruction is started from these blocks.
        /// </summary>
        List<Block> blocksToDestroy;
        DateTime fadingEndTime;
        Vector2 previousScreenOffset;
        string blockString;
        float scale;
        bool isDestroying;

        public AlphabetBuilding(SceneManager newSceneManager, Vector2 newPosition, float newScale, string newBlockString)
            : base(newSceneManager, newPosition, Building.BlockDestructionMode.ColorSpreadTotal,
                   Building.BlockExpansionMode.None)
        {
            scale = newScale;
            blockString = newBlockString;

            // If loading fails, the table stays empty and the lookup below throws for any
            // character.
            if (letters == null)
                LoadLetters();

            blocksToDestroy = new List<Block>();
            AlphabetLetter letter;
            float pos = 0, longest;
            Block newBlock;
            bool first;
            for (int i = 0; i < blockString.Length; i++)
            {
                longest = 0;
                first = false;
                // Every character in the string, spaces included, needs an entry in the table.
                letter = letters[blockString[i]];
                for (int j = 0; j < letter.BlockPositions.Length; j++)
                {
                    for (int k = 0; k < letter.BlockPositions[j].Length; k++)
                    {
                        if (letter.BlockPositions[j][k] == '#')
                        {
                            newBlock = new Block(sceneManager, this, GameColor.Blank1, -1, Block.Appearance.Translucent);
                            // Depth grows with row and column, e.g. row 1, column 2 gives 0.03 +
                            // 0.001 × 102 = 0.132, so the cells of one letter get distinct depths.
                            newBlock.SortDepth = 0.03f + 0.001f * (j * 100 + k);
                            // Cells sit 40 units apart times scale, and pos is the running X of
                            // the current letter; adding the screen offset places the text
                            // relative to the current view.
                            newBlock.Position = Position + new Vector2(k * 40f * scale + pos, j * 40f * scale) + sceneManager.ScreenOffset;
                            newBlock.Resize(scale - 1f);
                            newBlock.UpdateScale();
                            AddBlock(newBlock, false, false);
                            if (!first)
                            {
                                // The block just added is the last one in blocks, so this records
                                // the first '#' of the letter.
                                blocksToDestroy.Add(blocks[blocks.Count - 1]);
                                first = true;
                            }
                        }
                        if (letter.BlockPositions[j].Length > longest)
                            longest = letter.BlockPositions[j].Length;
                    }
                }
                // The widest row sets the letter's width, e.g. scale 1 and a widest row of 3 cells
                // move pos by 3 × 40 + 15 = 135.
                pos += longest * 40f * scale + LETTER_SEPARATION_X * scale;
            }
            // Adjacency is worked out once, after every block of the string has been added.
            FindAdjacentBlocks();
            previousScreenOffset = sceneManager.ScreenOffset;
            screenLayer = ScreenLayer.Middle;
            // A far-future time keeps the display-time check false until Destroy sets it to now.
            fadingEndTime = new DateTime(9999, 1, 1);
        }

        public void Destroy()
        {
            // Starts the countdown; calling it again before destruction begins restarts it.
            fadingEndTime = DateTime.Now;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // isDestroying makes this block run only once.
            if ((DateTime.Now - fadingEndTime).TotalMilliseconds > DISPLAY_TIME && !isDestroying) 
            {
                foreach (Block block in blocksToDestroy)
                {
                    DestroyBlocks(block, null);
                    block.StartDestroying();
                }
                isDestroying = true;
                if (OnDestroy != null)
                     OnDestroy();
            }

            // Moves blocks by the scroll delta so the text keeps its screen position while the
            // view moves.
            Vector2 screenOffsetDiff = sceneManager.ScreenOffset - previousScreenOffset;
            if (screenOffsetDiff.Length() > 0f)
            {
                foreach (Block block in blocks)
                    block.Position += screenOffsetDiff;
                previousScreenOffset = sceneManager.ScreenOffset;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Clears subscribers so the event holds no handlers after disposal.
            OnDestroy = null;
        }

        public void LoadLetters()
        {
            letters = new Dictionary<char, AlphabetLetter>();
            try
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load("Content/Data/BlockAlphabet.xml");

                // ChildNodes[1] skips the first node, normally the XML declaration, to reach the
                // root element.
                System.Xml.XmlNode rootNode = xmlDoc.ChildNodes[1];
                string[] blockPositions;

                char letter;
                AlphabetLetter newLetter;
                foreach (System.Xml.XmlNode node in rootNode.ChildNodes)
                {
                    // Only the first character of Name is used, and a later node for the same
                    // character replaces the earlier one.
                    letter = node.Attributes["Name"].Value[0];
                    // Rows are split on '\n' only, so any '\r' or indentation stays inside the
                    // rows; those characters create no blocks but still count toward row width.
                    blockPositions = node.InnerText.Split('\n');

                    newLetter = new AlphabetLetter(blockPositions);
                    letters[letter] = newLetter;
                }
            }
            catch (Exception /*e*/)
            {
                // this will fail if the file hasn't been saved or the node has been corrupted
            }
        }

        /// <summary>
        /// A match on any block's body counts as belonging to this building.
        /// </summary>
        public override SceneObject ContainsBody(Body body)
        {
            foreach(Block block in blocks)
            {
                if(block != null && block.Body == body)
                    return this;
            }
            return null;
        }
    }
}
