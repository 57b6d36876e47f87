/*
 * A static tree trunk scene object whose texture and collision mesh are both picked by a numeric
 * type index, and which is saved to and loaded from XML. The base constructor gets the texture
 * path built from the index, and CreateBody builds the matching mesh path from the stored
 * typeIndex. FromXmlNode reads the Pos and TypeIndex attributes. SetXMLNode writes TypeIndex after
 * the base attributes, so a saved trunk can be read back.
 */
using System;
using System.Linq;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame.Utilities;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace BennuGameObjects.Scene
{
    /// <summary>
    /// This class represents the trunk of a tree
    /// </summary>
    public class TreeTrunk :
        TexturedEditableSceneObject
    {

        #region Attributes

        /// <summary>
        /// Tree Type index
        /// </summary>
        private int typeIndex;

        #endregion

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newSceneManager"></param>
        /// <param name="newPosition"></param>
        /// <param name="newTypeIndex"></param>
        public TreeTrunk(SceneManager newSceneManager, Vector2 newPosition, int newTypeIndex) :
            base(newSceneManager, "Content\\Textures\\Tree" + newTypeIndex, ScreenLayer.Middle)
        {
            // The index is stored so CreateBody can use it to load the matching mesh: index 2
            // pairs the Tree2 texture with the Tree2.ai mesh.
            typeIndex = newTypeIndex;
            FinalizeBody(newPosition);
        }

        /// <summary>
        /// Create the body
        /// </summary>
        /// <returns></returns>
        protected override Body CreateBody()
        {
            // Mass 1, with inertia taken from the texture's pixel width and height.
            Body body = BodyFactory.Instance.CreateBody(1, BodyFactory.MOIForRectangle(Texture.Width, Texture.Height, 1));
            body.IsStatic = true;

            Geom geom;
            Vector2[] vertices;
            // The collision shape comes from the mesh file's vertices, not from the texture's
            // bounds.
            vertices = FarseerGeometryFactory.LoadVerticesFromIllustratorFile(@"Content\FarseerMeshes\Tree" + typeIndex + ".ai", false);
            geom = GeomFactory.Instance.CreatePolygonGeom(body, vertices, 10);
            // A restitution of 0.8 makes objects bounce back with much of their speed.
            geom.RestitutionCoefficient = 0.8f;
            return body;
        }

        #endregion

        #region Save & Load

        /// <summary>
        /// Static constructor
        /// </summary>
        /// <param name="sceneManager"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static TreeTrunk FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            XmlAttribute att;

            att = node.Attributes["Pos"];
            // A missing attribute returns null instead of throwing, so callers must check the
            // result.
            if (att == null)
                return null;
            Vector2 newPosition = SceneManagerFactory.ToVector2(att.Value);

            att = node.Attributes["TypeIndex"];
            if (att == null)
                return null;
            // Convert.ToInt32 throws if the attribute text is not an integer.
            int newTypeIndex = Convert.ToInt32(att.Value);
            
            return new TreeTrunk(sceneManager, newPosition, newTypeIndex);
        }
        
        /// <summary>
        /// Setting the Xml node
        /// </summary>
        /// <param name="document"></param>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            // If the base fails, nothing is added and false is passed on.
            if (!base.SetXMLNode(document, xmlNode))
                return false;
            
            XmlAttribute newAtt = document.CreateAttribute("TypeIndex");
            // Concatenating with "" writes the index as decimal text, which FromXmlNode parses
            // back.
            newAtt.Value = "" + typeIndex;
            xmlNode.Attributes.Append(newAtt);

            return true;
        }
        #endregion
    }
}
