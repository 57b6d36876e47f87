using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Xml;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;

namespace BennuGameObjects.Scene
{
    /// <summary>
    /// Class that represents a little rocky with lime stones.
    /// </summary>
    public class LimeStone : TexturedEditableSceneObject
    {
        private string typeName;
        private int typeIndex;

        /// <summary>
        /// Gets the SnappingGridSizeX.
        /// </summary>
        public override float GridSizeX
        {
            // The snapping step grows with the body, e.g. 32 at scale 2.
            get { return 16 * body.Scale; }
        }

        /// <summary>
        /// Gets the SnappingGridSizeY.
        /// </summary>
        public override float GridSizeY
        {
            get { return 16 * body.Scale; }
        }

        #region Constructor/Initialization Method

        /// <summary>
        /// Creates a new instance of the class 'LimeStone'.
        /// </summary>
        /// <param name="newSceneManager">The scene manager</param>
        /// <param name="newTypeIndex">The type index</param>
        public LimeStone(SceneManager newSceneManager, int newTypeIndex) : this(newSceneManager, "MossyStone", newTypeIndex)
        {
        }

        /// <summary>
        /// Creates a new instance of the class 'LimeStone'.
        /// </summary>
        /// <param name="newSceneManager">The scene manager</param>
        /// <param name="newTypeName">The type name</param>
        /// <param name="newTypeIndex">The type index</param>
        public LimeStone(SceneManager newSceneManager, string newTypeName, int newTypeIndex)
            : base(newSceneManager, "Content\\Textures\\Obstacles" + Path.DirectorySeparatorChar + newTypeName + newTypeIndex, ScreenLayer.Middle)
        {
            // The fields are set before FinalizeBody, so anything it calls already sees them.
            typeName = newTypeName;
            typeIndex = newTypeIndex;

            FinalizeBody();
        }

        #endregion

        #region Protected Methods

        protected override Body CreateBody()
        {
            // The body is sized to the texture and made static, so the simulation never moves it.
            Body newBody = BodyFactory.Instance.CreateRectangleBody(Texture.Width, Texture.Height, 0.1f);
            newBody.IsStatic = true;
            // The collision shape is a fixed 40 by 40, whatever the texture size.
            Geom newGeometry = GeomFactory.Instance.CreateRectangleGeom(newBody, 40, 40);           
            // At 0.8, contacts bounce back with most of their speed.
            newGeometry.RestitutionCoefficient = 0.8f;
            return newBody;
        }      

        #endregion

        #region Public Methods

        public override SceneObject Duplicate()
        {
            // The variant index is drawn again from 1 to 3 rather than copied, so the copy can
            // show a different texture.
            LimeStone limeStone = new LimeStone(sceneManager, typeName, new Random().Next(3) + 1);
            limeStone.Position = this.Position;
            limeStone.Rotation = this.Rotation;
            limeStone.body.Scale = this.body.Scale;
            return limeStone;
        }

        /// <summary>
        /// Reads the node from the XmlNode. Parses the xmlnode and creates the appropriate object. 
        /// </summary>
        public static LimeStone FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            XmlAttribute xmlAttribute = node.Attributes["TypeName"];
            // A missing attribute falls back to the same default as the two-argument constructor.
            string newTypeName = xmlAttribute != null ? xmlAttribute.Value : "MossyStone";

            // The index is not stored in the XML, so each load picks variant 1, 2 or 3 at random.
            LimeStone limeStone = new LimeStone(sceneManager, newTypeName, new Random().Next(3) + 1);
            limeStone.SetGenericAttributesFromXmlNode(node);
            return limeStone;
        }

        /// <summary>
        /// Sets the XmlNode.  Sets the xmlnode with the state of the current object.
        /// </summary>
        /// <returns>The created XmlNode</returns>
        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            // If the base could not write its part, TypeName is not added and false is passed on.
            if (!base.SetXMLNode(document, xmlNode))
            {
                return false;
            }
            XmlAttribute xmlAttribute = document.CreateAttribute("TypeName");
            // Only the type name is saved; typeIndex is not.
            xmlAttribute.Value = typeName;
            xmlNode.Attributes.Append(xmlAttribute);
            return true;
        }

        #endregion
    }
}
