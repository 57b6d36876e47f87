/*
 * A building that adds blocks one at a time along a list of points once it is made active. Each
 * Update runs the base update and then, if the building is active, no block is being spawned and
 * points remain, spawns a block from the newest block toward the next point. The path is read from
 * and written to a "Path" XML attribute of semicolon-separated points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace BennuGameObjects.Scene.Blocks
{
    public class PathBuilding : GameBuilding
    {
        private List<Vector2> path;
        /// <summary>
        /// Index of the next path point; it only grows, so the path is followed once.
        /// </summary>
        private Int32 pathIndex;
        private bool isActive;

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public PathBuilding(SceneManager newSceneManager, Vector2 newPosition, BlockDestructionMode newBlockDestructionMode, BlockExpansionMode newBlockExpansionMode, List<Vector2> newPath) :
            base(newSceneManager, newPosition, newBlockDestructionMode, newBlockExpansionMode)
        {
            path = newPath;
            pathIndex = 0;

            // Starts inactive, so no blocks spawn until IsActive is set.
            isActive = false;
        }

        private void SpawnBlocks()
        {
            // The spawningBlock check keeps spawning to one block at a time; a new one starts only
            // after the previous spawn clears.
            if (isActive && spawningBlock == null && pathIndex < path.Count)
            {
                // Needs at least one existing block, because blocks[blocks.Count - 1] is read.
                SpawnBlock(blocks[blocks.Count - 1], path[pathIndex++]);
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            SpawnBlocks();
        }

        public static new PathBuilding FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            PathBuilding building;
            Vector2 position;
            BlockExpansionMode blockExpansionMode;
            GetGenericAttributesFrom(node, out position, out blockExpansionMode);

            if (node.Attributes["Path"] == null)
            {
                throw new Exception("Path wasn't specified.");
            }

            List<Vector2> path = new List<Vector2>();
            String[] portals = node.Attributes["Path"].Value.Split(';');
            String[] values;

            foreach (String portal in portals)
            {
                // Only the part before the first '#' is used as the point; for example,
                // "10,20#a;30,40" gives (10,20) and (30,40).
                values = portal.Split('#');
                path.Add(SceneManagerFactory.ToVector2(values[0]));
            }

            // The destruction mode is always ColorSpreadTotal; the XML does not choose it.
            building = new PathBuilding(sceneManager, position, Building.BlockDestructionMode.ColorSpreadTotal, blockExpansionMode, path);
            building.BuildBlocksFrom(node);

            return building;
        }

        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            if (!base.SetXMLNode(document, xmlNode))
            {
                return false;
            }

            XmlAttribute positionX;
            StringBuilder pathMessage = new StringBuilder();

            foreach (Vector2 point in path)
            {
                // Each point is written with a leading ';', and the first one is stripped
                // afterwards, giving "x,y;x,y"; with an empty path nothing was appended, and
                // Remove(0, 1) throws.
                pathMessage.Append(";");
                // Invariant culture keeps '.' as the decimal mark, so it cannot clash with the ','
                // separator.
                pathMessage.Append(point.X.ToString(Globals.InvariantCultureInfo) + "," + point.Y.ToString(Globals.InvariantCultureInfo));
            }

            pathMessage = pathMessage.Remove(0, 1);
            positionX = document.CreateAttribute("Path");
            positionX.Value = pathMessage.ToString();
            xmlNode.Attributes.Append(positionX);

            return true;
        }
    }
}
