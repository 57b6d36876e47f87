/*
 * Static scene object made of a base and a separately bodied top that bobs above it, plus a
 * particle effect in the scene's back particle system that shows its game colour. The Position,
 * Rotation, Translate, Rotate, Resize, Draw and removal overrides pass each change on to the top
 * or the effect, so all parts stay together. Update moves the top between two distances and
 * updates the particles; BeginColorChange blooms the particles, and EndColorChange records the
 * time. The colour is read from and written to a "Color" XML attribute.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Utilities;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics;
using System.Xml;
using FarseerGames.FarseerPhysics.Collisions;

namespace BennuGameObjects.Scene.Colors
{
    public class ColorDispenser : TexturedEditableSceneObject, ColorSwitcher
    {
        public const float INITIAL_TOP_DISTANCE = 33f;
        public const float MAX_TOP_DISTANCE = 45f;
        public const float TOP_FLOATING_SPEED = 0.3f;
        public const float RADIUS = 11f;

        /// <summary>
        /// Shared counter across all dispensers; each constructor passes the current value to its
        /// particle effect and then increments it, so the first dispenser gets 0.
        /// </summary>
        public static int index = 0;

        private ColorDispenserTop colorDispenserTop;
        private ColorDispenserParticleFX particleFX;
        private GameColor color;
        private DateTime lastColorChangeTime;
        private float currentTopDistance;
        private bool floatingAway;
        /// <summary>
        /// When false, Update returns at once, so the top stops bobbing and the particles stop
        /// updating.
        /// </summary>
        private bool update;

        public override Vector2 Position
        {
            set
            {
                base.Position = value;
                UpdateTopPosition();
            }
        }

        public override float Rotation
        {
            set
            {
                base.Rotation = value;
                colorDispenserTop.Rotation = value;
            }
        }

        public DateTime LastColorChangeTime
        {
            get { return lastColorChangeTime; }
        }

        public ColorDispenserTop Top
        {
            get { return colorDispenserTop; }
        }

        public GameColor GameColor
        {
            get { return color; }
        }

        public bool UpdateMe
        {
            get { return update; }
            set { update = value; }
        }

        public ColorDispenser(SceneManager newSceneManager, GameColor newColor) :
            base(newSceneManager, @"Content\Textures\Colors\ColorDispenserBase", ScreenLayer.Middle)
        {
            // Created before the rest of setup because the Position and Rotation overrides and
            // UpdateTopPosition use the top.
            colorDispenserTop = new ColorDispenserTop(sceneManager);
            FinalizeBody();

            color = newColor;
            // MinValue marks that no colour change has finished yet.
            lastColorChangeTime = DateTime.MinValue;

            currentTopDistance = INITIAL_TOP_DISTANCE;
            floatingAway = true;
            update = true;

            particleFX = new ColorDispenserParticleFX(sceneManager.BackParticleSystem, this, index);
            ColorDispenser.index++;
        }

        private void UpdateTopPosition()
        {
            // Offset (5, currentTopDistance), scaled and rotated by the body, is subtracted from
            // the base: with no rotation, scale 1 and distance 33, the top sits 5 less in X and 33
            // less in Y.
            colorDispenserTop.Position = Position - Vector2.Transform(new Vector2(5, currentTopDistance) * body.Scale, Matrix.CreateRotationZ(body.Rotation));
        }

        protected override Body CreateBody()
        {
            Body newBody;
            Geom geom;

            Vector2[] vertices = FarseerGeometryFactory.LoadVerticesFromIllustratorFile(@"Content\FarseerMeshes\Colors\ColorDispenser.ai", false);
            // Static, so physics does not move the base.
            newBody = BodyFactory.Instance.CreatePolygonBody(vertices, 1);
			newBody.IsStatic = true;

            geom = GeomFactory.Instance.CreatePolygonGeom(newBody, vertices, 5f);
            geom.RestitutionCoefficient = 0.2f;

            return newBody;
        }

        public override void Translate(Vector2 translation)
        {
            base.Translate(translation);

            UpdateTopPosition();
        }

        public override void Rotate(float angleDegrees)
        {
            base.Rotate(angleDegrees);
            colorDispenserTop.Rotate(angleDegrees);
        }

        public override void Resize(float percentage)
        {
            base.Resize(percentage);
            colorDispenserTop.Resize(percentage);
        }

        public override void RemoveFromScene()
        {
            base.RemoveFromScene();
            colorDispenserTop.RemoveFromScene();
            particleFX.Destroy();
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            base.Draw(spriteBatch, currentScreenLayer, gameTime);
            colorDispenserTop.Draw(spriteBatch, currentScreenLayer, gameTime);
        }

        public override void RotateColor()
        {
            color = Globals.RotateColor(color);
            particleFX.ChangeColor(color);
        }

        /// <summary>
        /// Copies only colour and position; rotation and size are not carried over, and the copy
        /// gets its own particle index.
        /// </summary>
        public override SceneObject Duplicate()
        {
            ColorDispenser duplicatedColorDispenser = new ColorDispenser(this.sceneManager, color);
            duplicatedColorDispenser.Position = Position;
            return duplicatedColorDispenser;
        }

        /// <param name="body">Body to be compared</param>
        /// <returns>The object of the body found or null</returns>
        public override SceneObject ContainsBody(Body body)
        {
            SceneObject bodyFound;
            if ((bodyFound = base.ContainsBody(body)) != null)
            {
                return bodyFound;
            }

            // Maps the top's body back to this dispenser, so a hit on the top resolves to the
            // whole object.
            if (body == colorDispenserTop.Body)
            {
                return this;
            }

            return null;
        }

        public override void Update(GameTime gameTime)
        {
            if (!update)
            {
                return;
            }

            // Update top distance from base
            if (floatingAway)
            {
                // The measured distance includes the X offset of 5, so with scale 1 rising stops
                // when sqrt(25 + d²) reaches 45 (d about 44.7), and falling stops at 33 (d about
                // 32.6), moving 0.3 per call.
                if ((Position - colorDispenserTop.Position).Length() < MAX_TOP_DISTANCE)
                {
                    currentTopDistance += TOP_FLOATING_SPEED;
                }
                else
                {
                    floatingAway = false;
                }
            }
            else
            {
                if ((Position - colorDispenserTop.Position).Length() > INITIAL_TOP_DISTANCE)
                {
                    currentTopDistance -= TOP_FLOATING_SPEED;
                }
                else
                {
                    floatingAway = true;
                }
            }

            // Applies this call's new distance straight away.
            UpdateTopPosition();
            particleFX.Update();
        }

        public override void Dispose()
        {
            base.Dispose();
            colorDispenserTop.Dispose();
            // After this, the Position and Rotation setters would fail because they use the top.
            colorDispenserTop = null;
        }

        public void BeginColorChange()
        {
            // Only starts the particle bloom; EndColorChange is what records the time.
            particleFX.Bloom();
        }

        public void EndColorChange()
        {
            lastColorChangeTime = DateTime.Now;
        }

        public static ColorDispenser FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            ColorDispenser dispenser;
            
            GameColor gameColor;
            XmlAttribute colorAttribute = node.Attributes["Color"];
            if (colorAttribute != null)
            {
                gameColor = Globals.ToGameColor(colorAttribute.Value);
            }
            else
            {
                // A missing Color attribute means White.
                gameColor = GameColor.White;
            }

            dispenser = new ColorDispenser(sceneManager, gameColor);
            dispenser.SetGenericAttributesFromXmlNode(node);

            return dispenser;
        }

        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            if (!base.SetXMLNode(document, xmlNode))
            {
                return false;
            }

            XmlAttribute colorAttribute = document.CreateAttribute("Color");
            colorAttribute.Value = color.ToString();
            xmlNode.Attributes.Append(colorAttribute);

            return true;
        }
    }
}
