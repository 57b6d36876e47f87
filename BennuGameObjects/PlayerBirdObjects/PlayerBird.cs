/*
 * Combines a BirdHead and a BirdTail into the player-controlled bird, with position and rotation
 * taken from the head. Input calls ToggleTail to add or remove the tail and ApplyRotationalForce
 * to turn the bird, and Update advances both parts each frame according to the head's state. Draw
 * puts the parts on the Middle and Front layers. On the Top layer it adds help textures for early
 * levels and tutorials, and an aiming pointer while the bird has no tail. The head body's physics
 * come from two sources: the CurrentInteraction setter changes drag and friction, and edit mode
 * changes make the body static and cancel its collisions.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;

using System.Xml;

using ProjectGlobals;

using BennuGameObjects.Data;
using BennuGameObjects.Modifiers;
using BennuGameObjects.PuppetTheatre;
using BennuGameObjects.Scene;

namespace BennuGameObjects.PlayerBirdObjects
{

    public class PlayerBird:SceneObject
    {

        public enum Interaction
        {
            None,   // no application
            Aiming, // to prevent dynamic rotation
            Sliding,// to allow for smooth sliding
            Swinging// to allow for smoothing swinging
        }

        public const float ATTACHED_TORQUE_INCREMENT = 15000;
        /// <summary>
        /// Base angular speed; ApplyRotationalForce multiplies it by the caller's factor.
        /// </summary>
        public const float ANGULAR_VELOCITY = 5f;

        private OnRotation onRotation;

        public event OnRotation OnRotationEvent
        {
            add
            {
                onRotation += value;
            }
            remove
            {
                onRotation -= value;
            }
        }

        private OnTailToggle onTailToggle;

        public event OnTailToggle OnTailToggleEvent
        {
            add
            {
                onTailToggle += value;
            }
            remove
            {
                onTailToggle -= value;
            }
        }

        /// <summary>
        /// Counter shared by all birds; FromXmlNode post-increments it, so each loaded bird gets
        /// the next index and its own pointer texture.
        /// </summary>
        public static int NextIndex;

        private BirdHead head;
        private BirdTail tail;
        private Texture2D pointerTexture;

        private Texture2D headHelpTexture;
        private Texture2D tailHelpTexture;

        private Vector2 pointerTextureOrigin;

        /// <summary>
        /// The constructor assigns this directly, so the head body keeps its own drag and friction
        /// until the CurrentInteraction setter is used.
        /// </summary>
        private Interaction currentInteraction;

        private bool rotatingClockwise;

        /// <summary>
        /// When false, Update returns at once and neither head nor tail advances.
        /// </summary>
        private bool update;

        private bool displayPointer;

        public override Vector2 Position
        {
            get
            {
                return head.Position;
            }
            set
            {
                head.Position = value;
            }
        }

        public override float Rotation
        {
            get
            {
                return head.Rotation;
            }
            set
            {
                head.Rotation = value;
            }
        }

        /// <summary>
        /// Whether the player is rotating this bird clockwise
        /// </summary>
        public bool RotatingClockwise
        {
            get
            {
                return rotatingClockwise;
            }
        }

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

        public BirdHead Head
        {
            get
            {
                return head;
            }
        }

        public BirdTail Tail
        {
            get
            {
                return tail;
            }
        }

        /// <summary>
        /// Depending on this value, the body of the head is set to different values
        /// </summary>
        public Interaction CurrentInteraction
        {
            get
            {
                return currentInteraction;
            }
            set
            {
                currentInteraction = value;
                // Only Sliding adds friction (0.7) and only Swinging adds rotational drag (0.01);
                // None and Aiming clear both. Every case uses the head's first geometry, so the
                // head body must have one.
                switch (currentInteraction)
                {
                    case Interaction.None:
                        head.Body.RotationalDragCoefficient = 0;
                        head.Body.Geometries[0].FrictionCoefficient = 0;
                        break;

                    case Interaction.Aiming:
                        head.Body.RotationalDragCoefficient = 0;
                        head.Body.Geometries[0].FrictionCoefficient = 0;
                        break;

                    case Interaction.Sliding:
                        head.Body.RotationalDragCoefficient = 0;
                        head.Body.Geometries[0].FrictionCoefficient = 0.7f;
                        break;

                    case Interaction.Swinging:
                        head.Body.RotationalDragCoefficient = 0.01f;
                        head.Body.Geometries[0].FrictionCoefficient = 0;
                        break;

                }
            }
        }

        public PlayerBird(SceneManager newSceneManager, Vector2 newPosition, BirdHead.ColorSwitchMode newColorSwitchMode,
            GameColor newGameColor, int newIndex, bool newDisplayPointer)
            : base(newSceneManager)
        {
            head = new BirdHead(newSceneManager, newPosition, newColorSwitchMode, newGameColor, newIndex);
            tail = new BirdTail(newSceneManager, head);
            displayPointer = newDisplayPointer;

            // The pointer texture name ends in the bird index, so index 2 loads Pointer2; the
            // origin is the texture centre, so the pointer rotates about its middle.
            pointerTexture = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\Pointer" + newIndex);
            pointerTextureOrigin = new Vector2(pointerTexture.Width, pointerTexture.Height) / 2f;

            headHelpTexture = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\BirdHeadHelp");
            tailHelpTexture = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\BirdTailHelp");

            update = true;

            // Subscribes first and then applies the current mode once, so the head body matches
            // the mode from the start.
            sceneManager.OnGameEditModeChange += OnGameEditModeChange;
            OnGameEditModeChange(sceneManager.GameEditMode);

            // set currentInteraction to the default value
            currentInteraction = Interaction.None;
        }

        /// <summary>
        /// Outside mode None the body is made dynamic; in None it stays as OnGameEditModeChange
        /// left it.
        /// </summary>
        public void StartUp()
        {
            if (sceneManager.GameEditMode != GameEditMode.None)
            {
                head.Body.IsStatic = false;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (currentScreenLayer == ScreenLayer.Middle || currentScreenLayer == ScreenLayer.Front)
            {
                head.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
            if (currentScreenLayer == ScreenLayer.Middle)
            {
                tail.Draw(spriteBatch, currentScreenLayer, gameTime);
            }

            // && binds tighter than ||, so help appears on the Top layer either in a tutorial
            // scene or, outside one, at map location 0 on levels below 4; it reads the first
            // current player, which must exist.
            if (currentScreenLayer == ScreenLayer.Top && GameData.CurrentPlayers[0].CurrentMapLocation == 0 &&
                GameData.CurrentPlayers[0].CurrentLevel < 4 && !(sceneManager is BennuGameObjects.CutSequences.TutorialSceneManager) ||
                currentScreenLayer == ScreenLayer.Top && sceneManager is BennuGameObjects.CutSequences.TutorialSceneManager)
            {
                if (tail.CurrentState == BirdTail.State.Created)
                {
                    Vector2 diffVector = tail.ConnectedPos - head.Body.Position;
                    diffVector.Normalize();
                    // The help arrow follows the head-to-tail direction minus a quarter turn: a
                    // tail straight below gives atan2(1, 0) = π/2, so the rotation is 0.
                    float helpRotation = (float)Math.Atan2(diffVector.Y, diffVector.X) - (float)Math.PI / 2;
                    spriteBatch.Draw(tailHelpTexture, Globals.ToIntVector(head.Body.Position - sceneManager.ScreenOffset),
                        null, head.TintColor, helpRotation, new Vector2(tailHelpTexture.Width, tailHelpTexture.Height) / 2,
                        head.Body.Scale, SpriteEffects.None, 0.5f);
                }
                else
                {
                    spriteBatch.Draw(headHelpTexture, Globals.ToIntVector(head.Body.Position - sceneManager.ScreenOffset),
                        null, head.TintColor, head.Body.Rotation, new Vector2(headHelpTexture.Width, headHelpTexture.Height) / 2,
                        head.Body.Scale, SpriteEffects.None, 0.5f);
                }
            }

            // The aiming pointer shows only while the bird has no tail and is not in a hippo.
            if (currentScreenLayer == ScreenLayer.Top && displayPointer && tail.CurrentState == BirdTail.State.Destroyed &&
                head.CurrentState != BirdHead.State.InHippo)
            {
                // A quarter turn past the body rotation gives the pointer's direction; the large
                // marker sits 285 units from the head and scales by 1 / (1 - Zoom), so a zoom of
                // 0.5 draws it at double size.
                float pointerRotation = head.Body.Rotation + (float)Math.PI / 2;
                spriteBatch.Draw(pointerTexture, Globals.ToIntVector(head.Body.Position - sceneManager.ScreenOffset) +
                    285f * new Vector2((float)Math.Cos(pointerRotation), (float)Math.Sin(pointerRotation)),
                    null, head.TintColor, head.Body.Rotation - (float)Math.PI, pointerTextureOrigin,
                    1 / (1 - GlobalSettings.Instance.Zoom), SpriteEffects.None, 0f);
                if (GameData.CurrentPlayers[0].CurrentDifficulty == Difficulty.Normal)
                {
                    // Steps of 47.5 place markers at 47.5, 95, 142.5, 190 and 237.5, five of them
                    // at 0.65 of the large marker's scale; 285 is excluded because the loop stops
                    // before it.
                    for (float i = 47.5f; i < 285f; i += 47.5f)
                    {
                        spriteBatch.Draw(pointerTexture, Globals.ToIntVector(head.Body.Position - sceneManager.ScreenOffset) +
                            i * new Vector2((float)Math.Cos(pointerRotation), (float)Math.Sin(pointerRotation)),
                            null, head.TintColor, head.Body.Rotation - (float)Math.PI, pointerTextureOrigin,
                            0.65f / (1 - GlobalSettings.Instance.Zoom), SpriteEffects.None, 0f);
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!update)
            {
                return;
            }

            switch (head.CurrentState)
            {
                case BirdHead.State.Normal:
                case BirdHead.State.InHippo:

                    // In None and Swinging the head's spin is cleared at the start of each update;
                    // only Aiming and Sliding keep angular velocity from one frame to the next.
                    if (currentInteraction == Interaction.None || currentInteraction == Interaction.Swinging)
                    {
                        head.Body.AngularVelocity = 0f;
                    }

                    head.Update(gameTime);

                    tail.Update(gameTime);

                    // if the head is inside the hippo and the tail is still existing,
                    // destroy the tail
                    if (head.CurrentState == BirdHead.State.InHippo && tail.CurrentState == BirdTail.State.Created)
                    {
                        tail.Destroy();
                    }

                    break;
                // While the head is being destroyed, only the head updates, and a tail that still
                // exists is destroyed.
                case BirdHead.State.Destroying:
                    head.Update(gameTime);
                    if (tail.CurrentState == BirdTail.State.Created)
                    {
                        tail.Destroy();
                    }
                    // Other head states, such as Destroyed, leave both parts untouched.
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes from the scene manager before the parts are disposed and nulled, so the
        /// edit-mode handler is no longer called on a null head.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            sceneManager.OnGameEditModeChange -= OnGameEditModeChange;
            head.Dispose();
            head = null;
            tail.Dispose();
            tail = null;
            onRotation = null;
            onTailToggle = null;
        }

        private void OnGameEditModeChange(GameEditMode editMode)
        {
            // Only Translate mode leaves the body dynamic; every other mode, None included, makes
            // it static.
            head.Body.IsStatic = editMode != GameEditMode.Translate;

            if (editMode == GameEditMode.None)
            {
                // In mode None a Collision handler that returns false is attached, so Farseer
                // ignores the head geometry's contacts; any other mode removes that handler.
                head.Body.Geometries[0].Collision += CancelGeometryCollision;
            }
            else
            {
                head.Body.Geometries[0].Collision -= CancelGeometryCollision;
            }

        }

        private bool CancelGeometryCollision(FarseerGames.FarseerPhysics.Collisions.Geom geometry1,
            FarseerGames.FarseerPhysics.Collisions.Geom geometry2, FarseerGames.FarseerPhysics.Collisions.ContactList contactList)
        {
            return false;
        }

        /// <summary>
        /// A hit on the head reports the whole bird, and a hit on the tail reports the tail itself.
        /// </summary>
        public override SceneObject ContainsBody(Body body)
        {
            if (head.ContainsBody(body) != null)
            {
                return this;
            }
            else if (tail.ContainsBody(body) != null)
            {
                return tail;
            }
            return null;
        }

        public void ToggleTail()
        {
            // Requires the scene manager to be a BennuSceneManager; the toggle is ignored unless
            // the level is playing and the head is not in a hippo, being destroyed or destroyed.
            if ((sceneManager as BennuSceneManager).LevelState != LevelState.Playing ||
                head.CurrentState == BirdHead.State.InHippo || head.CurrentState == BirdHead.State.Destroying ||
                head.CurrentState == BirdHead.State.Destroyed)
            {
                return;
            }

            // Flips the tail: creates it when destroyed, otherwise destroys it.
            if (tail.CurrentState == BirdTail.State.Destroyed)
            {
                tail.Create();
            }
            else
            {
                tail.Destroy();
            }

            if (tail.CurrentState == BirdTail.State.Destroyed)
            {
                head.Body.Geometries[0].FrictionCoefficient = 0;
            }
            else
            {
                head.Body.Geometries[0].FrictionCoefficient = 0;
            }

            // Listeners receive the tail state after the flip.
            if (onTailToggle != null)
            {
                onTailToggle(tail.CurrentState);
            }
        }

        /// <summary>
        /// The factor scales the turn; nothing happens unless the level is playing and the head is
        /// not in a hippo, being destroyed or destroyed.
        /// </summary>
        public void ApplyRotationalForce(bool clockwise, float factor)
        {
            // First do a couple of basic checks
            if ((sceneManager as BennuSceneManager).LevelState != LevelState.Playing ||
                head.CurrentState == BirdHead.State.InHippo || head.CurrentState == BirdHead.State.Destroying ||
                head.CurrentState == BirdHead.State.Destroyed)
            {
                return;
            }

            // If the player has no tail apply angular velocity only
            // to the head
            if (tail.CurrentState != BirdTail.State.Created)
            {
                // Without a tail, clockwise gives negative angular velocity: a factor of 0.5
                // clockwise sets -2.5.
                head.Body.AngularVelocity = factor * (clockwise ? -ANGULAR_VELOCITY : ANGULAR_VELOCITY);
            }
            else // apply force on both the tail and head
            {
                // The tail supplies the push direction; the head receives 3.4 times that force and
                // the tail receives the unscaled vector.
                Vector2 directionVector = tail.CalculateForceDirectionVector(clockwise);
                head.Body.ApplyForce(directionVector * 3.4f); 
                tail.ApplyDirectionalForce(directionVector);

                // With fewer than two tail balls the head's spin is also set, with the opposite
                // sign to the tailless case: a factor of 0.5 clockwise sets +2.5.
                if (tail.Balls.Count < 2)
                {
                    head.Body.AngularVelocity = factor * (clockwise ? ANGULAR_VELOCITY : -ANGULAR_VELOCITY);
                }
            }

            // Recorded only after the guard passes, so RotatingClockwise keeps the last accepted
            // direction.
            rotatingClockwise = clockwise;
            if (onRotation != null)
            {
                onRotation(tail.CurrentState, clockwise, factor);
            }
        }

        public static PlayerBird FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            // Pos is the only required attribute; without it no bird is created.
            XmlAttribute xmlAttribute = node.Attributes["Pos"];
            if (xmlAttribute == null)
            {
                return null;
            }

            Vector2 pos = SceneManagerFactory.ToVector2(xmlAttribute.Value);
            BirdHead.ColorSwitchMode newColorSwitchMode;
            xmlAttribute = node.Attributes["ColorSwitchMode"];
            if (xmlAttribute != null)
            {
                // ColorSwitchMode is read as the enum's integer value, the form SetXMLNode writes;
                // when absent the mode defaults to OnCollision, and a missing InitialColor
                // defaults to Red.
                newColorSwitchMode = (BirdHead.ColorSwitchMode)Convert.ToInt32(xmlAttribute.Value);
            }
            else
            {
                newColorSwitchMode = BirdHead.ColorSwitchMode.OnCollision;
            }

            GameColor newGameColor;
            xmlAttribute = node.Attributes["InitialColor"];
            if (xmlAttribute != null)
            {
                newGameColor = Globals.ToGameColor(xmlAttribute.Value);
            }
            else
            {
                newGameColor = GameColor.Red;
            }

            // Birds loaded from XML always display the aiming pointer.
            PlayerBird playerBird = new PlayerBird(sceneManager, pos, newColorSwitchMode, newGameColor, 
                PlayerBird.NextIndex++, true);
            return playerBird;
        }
        /// <summary>
        /// Adds ColorSwitchMode and InitialColor after the base attributes, using the names
        /// FromXmlNode reads back; always returns true.
        /// </summary>
        public override bool SetXMLNode(System.Xml.XmlDocument document, System.Xml.XmlNode xmlNode)
        {
            base.SetXMLNode(document, xmlNode);

            XmlAttribute xmlAttribute = document.CreateAttribute("ColorSwitchMode");
            xmlAttribute.Value = Convert.ToInt32(head.CurrentColorSwitchMode).ToString();
            xmlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = document.CreateAttribute("InitialColor");
            xmlAttribute.Value = head.GameColor.ToString();
            xmlNode.Attributes.Append(xmlAttribute);

            return true;
        }
    }
}
