using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Components.Input;
using ProjectGlobals;
using BennuGameObjects.GUI;
using FarseerGames.FarseerXNAGame.Utilities;

namespace BennuGameObjects.Menu
{
    /// <summary>
    /// This class represents a Button in the Main Menu
    /// <seealso cref="FarseerXNAGame.Scene.DirectionGuiSceneObject"/>
    /// </summary>
    public class MainMenuButton : SceneObject, DirectionGuiSceneObject
    {
        #region Constant
        /// <summary>
        /// Constant for the TorqueIncrement to Apply in the Head so that it Swing when changing menus
        /// </summary>
        public const float TORQUE_INCREMENT = 1 * 130000.0f;

        /// <summary>
        /// Constant for the TorqueIncrement to Apply in the Tail so that it Swing when changing menus
        /// </summary>
        public const float ATTACHED_TORQUE_INCREMENT = 1 * 15000.0f;

        /// <summary>
        /// Constant for the No Force Applied to the Buttons once the last button is destroyed
        /// </summary>
        public const float INITIAL_FORCE_APPLIED_ON_DESTRUCTION = 2.0f;
        #endregion Constant

        #region Private Instance Attributes

        /// <summary>
        /// Button Head, the bit with the word on
        /// </summary>
        private MainMenuButtonHead head;

        /// <summary>
        /// Button Tail, attached to the rest of the buttons
        /// </summary>
        private MainMenuButtonTail tail;

        /// <summary>
        /// Force Applied to Buttons once the last one is destroyed so that buttons fly out of screen
        /// </summary>
        private float forceAppliedOnDestruction;
        #endregion Private Instance Attributes

        #region Public Instance Attributes - Overriden

        /// <summary>
        /// Position of the Button, delegated to the Head and to the Tail if needed
        /// </summary>
        public override Vector2 Position
        {
            // Only the head holds a position. Setting it moves the head alone.
            get { return head.Position; }
            set { head.Position = value; }
        }

        /// <summary>
        /// Rotation of the Button, delegated to the Head and to the Tail if needed
        /// </summary>
        public override float Rotation
        {
            get { return head.Rotation; }
            set { head.Rotation = value; }
        }

        /// <summary>
        /// Hovering of the Button, delegated to the Head and to the Tail if needed
        /// </summary>
        public override bool Hovering
        {
            get { return hovering; }
            // Stored locally and forwarded to the head, which does the hover drawing.
            set { hovering = value; head.Hovering = value; }
        }

        #endregion Public Instance Attributes - Overriden

        #region Public Instance Properties
        /// <summary>
        /// Getter for the Head
        /// </summary>
        public MainMenuButtonHead Head
        {
            get { return head; }
        }

        /// <summary>
        /// Getter for the Tail
        /// </summary>
        public MainMenuButtonTail Tail
        {
            get { return tail; }
        }

        /// <summary>
        /// Getter/Setter for disabling the button, delegates to the head
        /// </summary>
        public Boolean Disabled
        {
            get
            {
                return head.Disabled;
            }
            set
            {
                head.Disabled = value;
            }
        }
        #endregion Public Instance Properties

        #region Constructors
        public MainMenuButton(SceneManager newSceneManager, Vector2 newPosition, MainButtonType newButtonType)
            : base(newSceneManager)
        {
            // The head must exist before the tail, because the tail is built from it.
            head = new MainMenuButtonHead(newSceneManager, newPosition, newButtonType);
            tail = new MainMenuButtonTail(newSceneManager, head);
            // The tail needs this explicit Create call after construction.
            tail.Create();
            type = Type.Interactive;
        }
        #endregion Constructors

        #region Public Instance Methods - Overriden

        protected override void PreloadTextures(Dictionary<string, Texture2D> textureCache)
        {
            base.PreloadTextures(textureCache);
            // Textures are loaded into the shared cache only once per key. Later buttons reuse the
            // same entries.
            if (!textureCache.ContainsKey("MainMenuButton"))
            {
                textureCache["MainMenuButton"] = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\MainMenu\\BackButton");
            }

            if (!textureCache.ContainsKey("MainMenuButtonRope"))
            {
                textureCache["MainMenuButtonRope"] = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\MainMenu\\Rope");
            }
        }

        /// <summary>
        /// Draws Head and Tail
        /// </summary>
        /// <param name="spriteBatch">the spriteBatch to be used for rendering</param>
        /// <param name="currentScreenLayer">current screen layer being drawn on</param>
        /// <param name="gameTime">the current gametimer</param>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Draws only on the Front layer. The tail goes first so the head is painted over it.
            if (currentScreenLayer != ScreenLayer.Front) return;

            tail.Draw(spriteBatch, currentScreenLayer, gameTime);
            head.Draw(spriteBatch, currentScreenLayer, gameTime);
        }

        /// <summary>
        /// Checks if Buttons contains body, delegates to Head
        /// </summary>
        /// <param name="body">Body to examine</param>
        /// <returns>The button if the head contains the body in question</returns>
        public override SceneObject ContainsBody(Body body)
        {
            // Only the head's bodies count as a hit on the button. Tail bodies return null.
            if (head.ContainsBody(body) != null)
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// Perfoms the update of the button, passing the command to its head and adding some force if needed
        /// </summary>
        /// <param name="gameTime">the current gameTimer</param>
        public override void Update(GameTime gameTime)
        {
            // While positive, pushes the head along its current velocity and decays by 0.1 per
            // update. From 2.0 this lasts about 20 updates. Update does nothing else here.
            if (forceAppliedOnDestruction > 0.0f)
            {
                head.Body.ApplyForce(head.Body.LinearVelocity * forceAppliedOnDestruction);
                forceAppliedOnDestruction -= 0.1f;
            }
        }

        /// <summary>
        /// Delegation of the MouseOver to the children. First it checks to see if the head is Disabled, if so, it does nothing
        /// </summary>
        /// <param name="mousePos">Position of the Mouse</param>
        public override void MouseOver(Vector2 mousePos)
        {
            // A disabled button ignores hover, so it shows no hover state.
            if (Disabled)
                return;
            base.MouseOver(mousePos);
        }

        /// <summary>
        /// Delegation of the MouseOut to the children. First it checks to see if the head is Disabled, if so, it does nothing
        /// </summary>
        /// <param name="mousePos">Position of the Mouse</param>
        public override void MouseOut(Vector2 mousePos)
        {
            if (Disabled)
                return;
            base.MouseOut(mousePos);
        }
        #endregion Public Instance Methods - Overriden

        #region IDirectionGUISceneObject

        /// <summary>
        /// Gets the ID's for the Buttons when working with DirectionGUI
        /// </summary>
        /// <param name="direction">Direction that we need the ID for</param>
        /// <returns>the ID for the direction specified by the parameter</returns>
        public int GetIdForDirection(Direction direction)
        {
            // Only the game and options buttons have neighbours. Every other button type and
            // direction gives -1.
            switch (head.ButtonType)
            {
                case MainButtonType.OnePlayerGame:
                case MainButtonType.TwoPlayerGame:
                    // If it's right it will be control # 600, which is the Zealousness Option
                    if (direction == Direction.Right)
                        return 600;

                    // If it's left it will be control #50, which is the Campaign Button
                    if (direction == Direction.Left)
                        return 50;
                    break;
                case MainButtonType.Options:
                    // If it's right or down it will be control #8, which is the Graphics Options
                    if (direction == Direction.Right || direction == Direction.Down)
                        return 8;
                    // If it's left it will be control #4, which is the ZealousnessDifficulty
                    if (direction == Direction.Left)
                        return 4;
                    break;
            }
            // Otherwise we don't have a defined id, return -1
            return -1;
        }

        /// <summary>
        /// Gets the SceneObject that has a given ID when working with DirectionGUI
        /// </summary>
        /// <param name="id">SceneObject ID that we need to know the owner of</param>
        /// <returns>SceneObject owner of the corresponding ID</returns>
        public SceneObject GetIdOwner(int id)
        {
            // As this is in the main menu, we only have one DirectionGUI control, id #1, which is the Button Lock, once this is unlocked
            // We need to inform the corresponding button that it should attach itself to the scene

            // Check which is the corresponding button as only one button will be claimed
            // by this ID
            if (id == 1 && ((MainMenuSceneManager)sceneManager).ClickedButton.Head.ButtonType == head.ButtonType)
            {
                // If it's this button we return this button as the Owner
                return this;
            }

            // Otherwise we don't have a defined id, return null
            return null;
        }
        #endregion IDirectionGuiSceneObject
    }
}
