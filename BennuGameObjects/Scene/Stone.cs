/*
 * Represents a static square stone obstacle that can be edited, saved to and loaded from XML, and
 * that sprays particles where Bennu touches it. OnBennuTouch aims the emitter from the contact
 * point toward Bennu and starts the Touched state. Update then triggers the emitter on every frame
 * until 500 ms of wall-clock time have passed, and afterwards returns to Normal. The texture path
 * and the XML attributes both come from the type name and type index.
 */
using System;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using MercuryParticleEngine.Modifiers;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine;
using ProjectGlobals;
using System.Xml;
using BennuGameObjects.Modifiers;

namespace BennuGameObjects.Scene
{
    public class Stone : TexturedEditableSceneObject
    {
        /// <summary>
        /// Type name and index pick the texture; for example, "Stone" and 2 give
        /// Content\Textures\Obstacles\Stone2.
        /// </summary>
        private string typeName;
        private int typeIndex;

        private SprayEmitter emitter;
        private FixedOffsetModifier offsetModifier;
        /// <summary>
        /// Wall-clock time of the latest touch. A new touch resets it and so extends the effect.
        /// </summary>
        private DateTime touchStartTime;
        private const float TOUCH_EFFECT_DURATION = 500; //In milliseconds

        public enum State
        {
            Normal,
            Touched
        }

        public State CurrentState { get; set; }

        public Stone(SceneManager newSceneManager, string newTypeName, int newTypeIndex, bool newAttachable) : base(newSceneManager, @"Content\Textures\Obstacles\" + newTypeName + newTypeIndex, ScreenLayer.Middle)
        {
            this.typeName = newTypeName;
            this.typeIndex = newTypeIndex;
            this.attachable = newAttachable;

            FinalizeBody();

            // Centre of the 40×40 texture, (20, 20), matching the size of the collision rectangle.
            this.textureOrigin = new Vector2(40, 40) / 2;

            //Initialize the emitter for the touch effect.
            emitter = new SprayEmitter(40, MathHelper.ToRadians(45), 3);
            emitter.ApplyModifier(new Scale2Modifier(0.08F, 0.04F));
            emitter.ParticleLifespan = 600;
            
            // Type names starting with "Red" get dark red particles; all other types get dark
            // green.
            if (typeName.StartsWith("Red"))
            {
                emitter.ParticleColor = new Color(92, 6, 6);
            }
            else
            {
                emitter.ParticleColor = new Color(8, 64, 8);
            }
            
            emitter.ParticleSpeed = 40;
            
            // The modifier keeps a fixed position that OnBennuTouch updates each time the emitter
            // moves.
            offsetModifier = new FixedOffsetModifier(sceneManager, emitter.Position);
            emitter.ApplyModifier(offsetModifier);
            sceneManager.MiddleParticleSystem.AddEmitter(emitter);

            this.CurrentState = State.Normal;
        }

        public void OnBennuTouch(Vector2 contactPosition, Vector2 bennuPosition)
        {
            this.emitter.Position = contactPosition;

            Vector2 relativePosition = bennuPosition - contactPosition;

            this.emitter.DischargeQuantity = 3;
            // Aims the spray toward Bennu. For example, with Bennu 10 units straight below in
            // screen coordinates the relative vector is (0, 10), and Atan2 gives π/2.
            this.emitter.Direction = (float)Math.Atan2(relativePosition.Y, relativePosition.X);
            
            offsetModifier.FixedPosition = emitter.Position;

            this.CurrentState = State.Touched;
            this.touchStartTime = DateTime.Now;

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (this.CurrentState == State.Touched)
            {
                // Elapsed time comes from DateTime.Now, not gameTime. The effect's length
                // therefore follows the system clock rather than game time.
                if ((DateTime.Now - this.touchStartTime).TotalMilliseconds < TOUCH_EFFECT_DURATION)
                    emitter.Trigger();
                else
                {
                    this.CurrentState = State.Normal;
                    // Discharge is set to 0 so that nothing more is released until the next touch
                    // sets it back to 3.
                    emitter.DischargeQuantity = 0;
                }
            }
        }

        protected override Body CreateBody()
        {
            // Static 40×40 rectangle body with low restitution (0.2), so contacts bounce only a
            // little.
            Body body = BodyFactory.Instance.CreateRectangleBody(40, 40, 0.1F);
            body.IsStatic = true;
            Geom geom = GeomFactory.Instance.CreateRectangleGeom(body, 40, 40, 16f);
            geom.RestitutionCoefficient = 0.2F;
            return body;
        }


        #region ICloneable Members

        public override SceneObject Duplicate()
        {
            // Keeps the type name and attachability but rolls a fresh index from 1 to 3, so the
            // copy may use a different texture. Position, rotation and body scale are copied after
            // construction.
            Stone duplicate = new Stone(this.sceneManager, this.typeName, new Random().Next(3) + 1, this.attachable);

            duplicate.Position = this.Position;
            duplicate.Rotation = this.Rotation;
            duplicate.body.Scale = this.body.Scale;

            return duplicate;
        }

        #endregion

        public static Stone FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            Stone newStone;
            string newTypeName;
            int newTypeIndex;
            bool newAttachable;

            // Missing attributes fall back to defaults: TypeName "Stone", a random TypeIndex from
            // 1 to 3, and Attachable true.
            XmlAttribute attribute = node.Attributes["TypeName"];
            if (attribute != null) newTypeName = attribute.Value;
            else newTypeName = "Stone";

            attribute = node.Attributes["TypeIndex"];
            // Convert.ToInt32 throws a FormatException on a non-numeric TypeIndex.
            if (attribute != null) newTypeIndex = Convert.ToInt32(attribute.Value);
            else newTypeIndex = GlobalSettings.Instance.Random.Next(3) + 1;

            attribute = node.Attributes["Attachable"];
            if (attribute != null)
            {
                // Convert.ToBoolean accepts "True" and "False" without regard to case, which
                // matches the text SetXMLNode writes.
                newAttachable = Convert.ToBoolean(attribute.Value);
            }
            else
                newAttachable = true;
            

            newStone = new Stone(sceneManager, newTypeName, newTypeIndex, newAttachable);
            newStone.SetGenericAttributesFromXmlNode(node);

            return newStone;
        }


        /// <summary>
        /// Writes TypeName, TypeIndex and Attachable after the base attributes. These are the three
        /// that FromXmlNode reads back.
        /// </summary>
        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            if (!base.SetXMLNode(document, xmlNode))
                return false;

            XmlAttribute typeAttribute = document.CreateAttribute("TypeName");
            typeAttribute.Value = this.typeName;
            xmlNode.Attributes.Append(typeAttribute);

            typeAttribute = document.CreateAttribute("TypeIndex");
            typeAttribute.Value = "" + this.typeIndex;
            xmlNode.Attributes.Append(typeAttribute);

            typeAttribute = document.CreateAttribute("Attachable");
            typeAttribute.Value = "" + this.attachable;
            xmlNode.Attributes.Append(typeAttribute);

            return true;
        }

        public override float GridSizeX
        {
            // Grid step grows with scale; for example, a scale of 2 gives 10.
            get { return 5 * this.body.Scale; }
        }

        public override float GridSizeY
        {
            get { return 5 * this.body.Scale; }
        }

        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
            }
        }
    }
}
