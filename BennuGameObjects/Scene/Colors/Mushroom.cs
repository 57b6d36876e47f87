/*
 * Static, colour-tinted scene object whose look and collision shape are chosen by typeIndex, which
 * selects the head and stem textures and the polygon mesh file. It is loaded from and saved to XML
 * through TypeIndex and Color attributes, on top of the base object's generic attributes. It can
 * also be duplicated or have its colour cycled.
 */
using System;
using System.Linq;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame.Utilities;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace BennuGameObjects.Scene.Colors
{
    public class Mushroom : EditableSceneObject
    {
        Texture2D headTexture, stemTexture;
        GameColor color;
        /// <summary>
        /// Suffix appended to the texture and mesh paths, so a matching MushroomHead, MushroomStem
        /// and Mushroom .ai asset must exist for each value.
        /// </summary>
        int typeIndex;
        
        public GameColor GameColor
        {
            get
            {
                return color;
            }
        }

        public Mushroom(SceneManager newSceneManager, int newTypeIndex, GameColor newColor)
            : base(newSceneManager)
        {
            typeIndex = newTypeIndex;
            color = newColor;

            headTexture = FarseerGames.FarseerXNAGame.Globals.ContentManager.Load<Texture2D>("Content\\Textures\\MushroomHead" + typeIndex);
            stemTexture = FarseerGames.FarseerXNAGame.Globals.ContentManager.Load<Texture2D>("Content\\Textures\\MushroomStem" + typeIndex);

            // CreateBody reads both textures' sizes, so the textures are loaded before the body is
            // finalised.
            FinalizeBody();
        }

        protected override Body CreateBody()
        {
            // The moment of inertia uses a rectangle made of the summed texture widths and summed
            // heights, with mass 1.
            Body b = BodyFactory.Instance.CreateBody(1, BodyFactory.MOIForRectangle((float)(headTexture.Width + stemTexture.Width), (float)(headTexture.Height + stemTexture.Height), 1));
            b.IsStatic = true;
            Geom geom;
            Vector2[] verts = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\Mushroom" + typeIndex + ".ai", true);

            geom = GeomFactory.Instance.CreatePolygonGeom(b, verts, 10);
            // A restitution of 0.8 makes colliding objects bounce back with most of their speed.
            geom.RestitutionCoefficient = 0.8f;
            return b;
        }

        //Draws the mushroom.
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (currentScreenLayer != ScreenLayer.Middle)
                return;
            // The stem sits 10 units below the body centre and the head 12 above. Both offsets are
            // scaled and rotated with the body so the parts stay joined, and only the head takes
            // the game colour.
            spriteBatch.Draw(stemTexture, body.Position + Vector2.Transform(new Vector2(0f, 10f) * body.Scale, Matrix.CreateRotationZ(body.Rotation)), null, Color.White, body.Rotation, new Vector2((float)stemTexture.Width / 2f, (float)stemTexture.Height / 2f), body.Scale, SpriteEffects.None, 0f);
            spriteBatch.Draw(headTexture, body.Position + Vector2.Transform(new Vector2(0f, -12f) * body.Scale, Matrix.CreateRotationZ(body.Rotation)), null, Globals.TranslateGameColor(color), body.Rotation, new Vector2((float)headTexture.Width / 2, (float)headTexture.Height / 2), body.Scale, SpriteEffects.None, 0f);
        }

        public override void RotateColor()
        {
            color = Globals.RotateColor(color);
        }

        public override SceneObject Duplicate()
        {
            // Copies only type, colour and position into a freshly built mushroom.
            Mushroom mushyRoom = new Mushroom(sceneManager, typeIndex, color);
            mushyRoom.Position = Position;
            return mushyRoom;
        }

        public static Mushroom FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            // A missing TypeIndex or Color attribute yields null instead of a mushroom; a
            // non-numeric TypeIndex makes Convert.ToInt32 throw.
            XmlAttribute att = node.Attributes["TypeIndex"];
            if (att == null)
                return null;
            int typeIndex = Convert.ToInt32(att.Value);

            att = node.Attributes["Color"];
            if (att == null)
                return null;
            GameColor col = Globals.ToGameColor(att.Value);

            Mushroom mushroom = new Mushroom(sceneManager, typeIndex, col);
            mushroom.SetGenericAttributesFromXmlNode(node);

            return mushroom;
        }

        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            // If the base attributes cannot be written, no mushroom attributes are added and false
            // is returned.
            if (!base.SetXMLNode(document, xmlNode))
                return false;

            XmlAttribute att = document.CreateAttribute("TypeIndex");
            att.Value = "" + typeIndex;
            xmlNode.Attributes.Append(att);

            att = document.CreateAttribute("Color");
            // Written with ToString so that FromXmlNode can read it back through
            // Globals.ToGameColor.
            att.Value = color.ToString();
            xmlNode.Attributes.Append(att);

            return true;
        }
    }
}
