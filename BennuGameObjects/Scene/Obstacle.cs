/*
 * Static level obstacle whose texture and collision shape are both chosen by a type name.
 * CreateBody loads polygon vertices from an Illustrator file named after the type; with a geometry
 * count above one, the collision shapes come instead from numbered files. FromXmlNode and
 * SetXMLNode store the type name and geometry count as attributes, which is enough to rebuild the
 * same obstacle.
 */
using System;
using System.Linq;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame.Utilities;
using Microsoft.Xna.Framework;
using System.Xml;

namespace BennuGameObjects.Scene
{
    public class Obstacle : TexturedEditableSceneObject
    {
        /// <summary>
        /// The name of the type of obstacle (ex: CommonGround, SnowGround, etc.)
        /// </summary>
        private String typeName;

        private int geometryCount;

        public String TypeName
        {
            get { return typeName; }
        }

        public Obstacle(SceneManager newSceneManager, String newTypeName)
            : this(newSceneManager, newTypeName, 1)
        { }

        /// <summary>
        /// The type name also selects the texture under Content\Textures\Obstacles.
        /// </summary>
        public Obstacle(SceneManager newSceneManager, String newTypeName, int newGeometryCount)
            : base(newSceneManager, "Content\\Textures\\Obstacles\\" + newTypeName, ScreenLayer.Front)
        {
            typeName = newTypeName;
            geometryCount = newGeometryCount;
            // typeName and geometryCount are set before FinalizeBody, since CreateBody depends on
            // both.
            FinalizeBody();
        }

        protected override Body CreateBody()
        {
            Body body;
            Vector2[] vertices = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\Obstacles\\" + typeName + ".ai", false);
            // The unnumbered file always shapes the body, with mass 1, even when the collision
            // geometry comes from the numbered files.
            body = BodyFactory.Instance.CreatePolygonBody(vertices, 1);

            body.IsStatic = true;

            if (geometryCount == 1)
            {
                GeomFactory.Instance.CreatePolygonGeom(body, vertices, 10);
            }
            else
            {
                // With geometryCount 3 and type Rock, geoms come from Rock1.ai, Rock2.ai and
                // Rock3.ai; a count of 0 or less creates no geom.
                for (int i = 1; i <= geometryCount; i++)
                {
                    vertices = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\Obstacles\\" + typeName + i + ".ai", false);
                    GeomFactory.Instance.CreatePolygonGeom(body, vertices, 10);
                }
            }
            return body;
        }

        public override SceneObject Duplicate()
        {
            // The copy is built from the type name and geometry count and takes only the current
            // position.
            Obstacle tmpObstacle = new Obstacle(sceneManager, typeName, geometryCount);
            tmpObstacle.Position = Position;
            return tmpObstacle;
        }

        public static Obstacle FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            Obstacle newObstacle;
            String typeName;
            XmlAttribute xmlAttribute = node.Attributes["TypeName"];
            if (xmlAttribute == null)
            {
                // Without TypeName no obstacle can be built, so null is returned.
                return null;
            }
            typeName = xmlAttribute.Value;
            xmlAttribute = node.Attributes["GeometryCount"];
            // GeometryCount defaults to 1, which gives a single geom from the main mesh file.
            if (xmlAttribute == null)
            {
                newObstacle = new Obstacle(sceneManager, typeName, 1);
            }
            else
            {
                newObstacle = new Obstacle(sceneManager, typeName, Convert.ToInt32(xmlAttribute.Value));
            }
            newObstacle.SetGenericAttributesFromXmlNode(node);
            return newObstacle;
        }

        public override Boolean SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            // When the base class declines to write the node, no obstacle attributes are added and
            // false is returned.
            if (!base.SetXMLNode(document, xmlNode))
            {
                return false;
            }

            XmlAttribute xmlAttribute = document.CreateAttribute("TypeName");
            xmlAttribute.Value = typeName;
            xmlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = document.CreateAttribute("GeometryCount");
            xmlAttribute.Value = geometryCount + "";
            xmlNode.Attributes.Append(xmlAttribute);

            return true;
        }
    }
}
