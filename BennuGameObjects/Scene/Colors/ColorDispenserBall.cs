/*
 * Represents a colour ball in the scene, built from a polygon physics body, a GameColor and a
 * floating particle effect in the back particle system. Collision handling moves the ball one way
 * from Normal to FallingInWater to Wet: the first deep water contact pushes it up, and a later one
 * turns it DarkGray and asks the scene manager to recheck available colours. Update runs the
 * particle effect only in the Normal state and clamps the speed, and Draw overlays a filter
 * texture on the middle layer. The colour is read from and written to a Color attribute in level
 * XML.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Utilities;
using FarseerGames.FarseerXNAGame.Scene;
using MercuryParticleEngine.Emitters;
using BennuGameObjects.Scene.Blocks;
using BennuGameObjects.Scene.Colors;

namespace BennuGameObjects.Scene.Colors
{
    public class ColorDispenserBall : TexturedEditableSceneObject, ColorSwitcher, MultiEmitterObject
    {
        #region Constant

        /// <summary>
        /// States only advance: collisions move Normal to FallingInWater to Wet, and nothing here
        /// moves back.
        /// </summary>
        public enum State
        {
            Normal, FallingInWater, Wet
        }

        public const float INITIAL_TOP_DISTANCE = 33;
        public const float MAX_TOP_DISTANCE = 45;
        public const float TOP_FLOATING_SPEED = 0.30f;
        public const float RADIUS = 8;
        public const float MAX_SPEED = 350;

        #endregion

        #region Fields

        /// <summary>
        /// Incremented once per constructor call, duplicates included, and never reset in this
        /// class, so each ball's particle effect receives a distinct number within a run.
        /// </summary>
        public static int index = 0;

        //Farseer components
        private Body body;

        //Floating emitter
        private ColorDispenserBallParticleFX particleFX;

        //Color of this bubble
        private GameColor color;

        //Last change color time
        private DateTime lastColorChangeTime;

        //Filter texture
        private Vector2 filterTextureOrigin;

        //Current state
        private State currentState;

        //Update this object or not
        private bool update;
        #endregion

        #region Properties

        /// <summary>
        /// Reads as screen coordinates, the scene position minus the scene manager's ScreenOffset,
        /// while the setter assigns the scene position unchanged.
        /// </summary>
        public Vector2 EmitterPosition
        {
            get
            {
                return Position - sceneManager.ScreenOffset;
            }
            set
            {
                Position = value;
            }
        }

        public DateTime LastColorChangeTime
        {
            get
            {
                return lastColorChangeTime;
            }
        }

        public GameColor GameColor
        {
            get
            {
                return color;
            }
        }

        /// <summary>
        /// When false, Update returns at once, skipping both the particle update and the speed
        /// clamp.
        /// </summary>
        public bool UpdateMe
        {
            get
            {
                return update;
            }
            set
            {
                update = value;
            }
        }
        #endregion

        #region Constructors

        public ColorDispenserBall(SceneManager newSceneManager, GameColor newColor)
            : base(newSceneManager, @"Content\Textures\Colors\ColorDispenserBall", ScreenLayer.Middle)
        {
            FinalizeBody();

            color = newColor;

            lastColorChangeTime = DateTime.Now;

            currentState = State.Normal;

            update = true;

            // Created after colour and state are set; index is read before the increment below, so
            // the first ball gets 0.
            particleFX = new ColorDispenserBallParticleFX(sceneManager.BackParticleSystem, this, index);

            index++;

            //Load filter without bloom for the sake of enriching
            if (!sceneManager.TextureCache.ContainsKey(@"Content\Textures\Colors\ColorDispenserBallFilter"))
                sceneManager.TextureCache[@"Content\Textures\Colors\ColorDispenserBallFilter"] = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\Colors\ColorDispenserBallFilter");

            // The filter texture is loaded once and cached under its path in the TextureCache. Its
            // origin is its centre, so a 64 by 48 texture gives (32, 24), and Draw rotates and
            // scales it around the body position.
            filterTextureOrigin = new Vector2(
                sceneManager.TextureCache[@"Content\Textures\Colors\ColorDispenserBallFilter"].Width,
                sceneManager.TextureCache[@"Content\Textures\Colors\ColorDispenserBallFilter"].Height) / 2;
        }

        #endregion

        #region Creating Physics Body

        /// <summary>
        /// The body and geometry share the vertices read from the Illustrator mesh. The high
        /// rotational drag keeps the ball from spinning freely, and the collision handler is
        /// attached to the single geometry created here, which Dispose later clears.
        /// </summary>
        protected override FarseerGames.FarseerPhysics.Dynamics.Body CreateBody()
        {
            //Load body
            Vector2[] vertices = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\Colors\\ColorDispenserBall.ai", false);

            body = BodyFactory.Instance.CreatePolygonBody(vertices, 1);

            //To prevent rotational probems
            body.RotationalDragCoefficient = 1000;

            //Add physics geometry to detect collision
            Geom geom = GeomFactory.Instance.CreatePolygonGeom(body, vertices, 1);
            geom.RestitutionCoefficient = 0.50f;
            geom.FrictionCoefficient = 0.25f;
            geom.Collision += new Geom.CollisionEventHandler(OnGeometryCollision);

            return body;
        }

        #endregion

        #region Responding to collision

        /// <summary>
        /// Returning false makes Farseer skip the collision, so the ball passes through objects
        /// with no scene owner and through destroyed blocks. Every other contact, water included,
        /// returns true and collides normally.
        /// </summary>
        private bool OnGeometryCollision(Geom geometry1, Geom geometry2, ContactList contactList)
        {
            //If collides with something
            SceneObject sceneObject = sceneManager.GetBodyOwner(geometry2.Body);

            if (sceneObject == null)
                return false;

            //If the block is destroyed, then ingore it
            if (sceneObject is Block)
            {
                Block block = (Block)sceneObject;
                if (block.CurrentState == Block.State.Destroyed)
                    return false;
            }

            //If collides with Water
            if (sceneObject is Water)
                foreach (Contact contact in contactList)
                {
                    //Change state if appropriate
                    if (contact.Separation < -25)
                    {
                        //If first time touched water
                        if (currentState == State.Normal)
                        {
                            //Apply force
                            body.ApplyForce(new Vector2(0, -30000));

                            // Only contacts deeper than 25 units, with Separation below -25,
                            // count. The first one applies an upward force of 30000 and moves to
                            // FallingInWater; the next deep contact makes the ball Wet, even when
                            // it is later in the same contact list.
                            currentState = State.FallingInWater;
                        }
                        //Already fell in water, so the ball gets wet
                        else if (currentState != State.Wet)
                        {
                            // A wet ball becomes DarkGray and sets CheckAvailableColors, which
                            // needs the scene manager to be a BennuSceneManager; once Wet, further
                            // contacts change nothing.
                            color = GameColor.DarkGray;
                            ((BennuSceneManager)sceneManager).CheckAvailableColors = true;

                            currentState = State.Wet;
                        }
                    }
                }

            return true;
        }
        #endregion

        #region Overriding Methods

        /// <summary>
        /// Advances the colour through Globals.RotateColor and passes the result to the particle
        /// effect, so the floating particles match the ball.
        /// </summary>
        public override void RotateColor()
        {
            color = Globals.RotateColor(color);

            particleFX.ChangeColor(color);
        }

        /// <summary>
        /// The copy is built through the constructor, so it gets its own particle effect and the
        /// next index; only colour and position carry over.
        /// </summary>
        public override SceneObject Duplicate()
        {
            ColorDispenserBall node = new ColorDispenserBall(sceneManager, color);
            node.Position = Position;

            return node;
        }

        #endregion

        #region Overriding Update and Draw

        /// <summary>
        /// Updates the state of this object.
        /// </summary>
        /// <remarks>When overriding it's important to call the base method!</remarks>
        public override void Update(GameTime gameTime)
        {
            if (!update)
                return;

            //Update floating fx
            if (currentState == State.Normal)
                particleFX.Update();

            //Limit speed
            if (body.LinearVelocity.Length() > MAX_SPEED)
            {
                //Normalize velocity
                Vector2 normalizedVelocity = body.LinearVelocity;
                // Example: a velocity of (300, 400) has length 500, above MAX_SPEED of 350, so it
                // becomes (0.6, 0.8)*350 = (210, 280), keeping its direction.
                normalizedVelocity.Normalize();

                //Set velocity
                body.LinearVelocity = normalizedVelocity * MAX_SPEED;
            }
        }

        /// <summary>
        /// Draws this instance.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <remarks>When overriding always, always call base.draw();</remarks>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            base.Draw(spriteBatch, currentScreenLayer, gameTime);

            // Drawn only on the middle layer, centred on the body and shifted by the screen offset
            // unless the object is fixed, with the body's rotation and scale and the current tint.
            if (currentScreenLayer == ScreenLayer.Middle)
                spriteBatch.Draw(sceneManager.TextureCache[@"Content\Textures\Colors\ColorDispenserBallFilter"],
                    Globals.ToIntVector(body.Position + (isFixed ? Vector2.Zero : - sceneManager.ScreenOffset)),
                    null,
                    tintColor,
                    body.Rotation,
                    filterTextureOrigin,
                    body.Scale,
                    SpriteEffects.None,
                    0);
        }

        #endregion

        #region Disposing

        /// <summary>
        /// Clears the handler that CreateBody attached to the first geometry, the only one it adds.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            //Remove collision handlers
            body.Geometries[0].Collision = null;
        }

        #endregion

        #region Special

        /// <summary>
        /// BeginColorChange only makes the particles bloom; LastColorChangeTime is stamped by
        /// EndColorChange when the change finishes.
        /// </summary>
        public void BeginColorChange()
        {
            particleFX.Bloom();
        }

        public void EndColorChange()
        {
            lastColorChangeTime = DateTime.Now;
        }

        #endregion

        #region Xml/File Managing

        /// <summary>
        /// A missing Color attribute yields Red; the node's generic attributes are applied after
        /// construction.
        /// </summary>
        public static ColorDispenserBall FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            XmlAttribute attribute = node.Attributes["Color"];
            GameColor color;

            if (attribute != null)
                color = Globals.ToGameColor(attribute.Value);
            else
                color = GameColor.Red;

            ColorDispenserBall newBubble = new ColorDispenserBall(sceneManager, color);
            newBubble.SetGenericAttributesFromXmlNode(node);

            return newBubble;
        }

        /// <summary>
        /// Appends the Color attribute only when the base class wrote its own attributes. The value
        /// is the enum name from ToString, the text that FromXmlNode hands to Globals.ToGameColor.
        /// </summary>
        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            if (!base.SetXMLNode(document, xmlNode))
                return false;

            //Set this object specifie's attributes
            XmlAttribute attribute = document.CreateAttribute("Color");
            attribute.Value = color.ToString();
            xmlNode.Attributes.Append(attribute);

            return true;
        }

        #endregion
    }
}
