/*
 * A main menu button that is also a physics object: each one is a circular Farseer body whose
 * texture is picked from its button type. The Exit button gets a smaller radius, a lighter mass
 * and its own texture origin. The scene manager sets CurrentViewState, and Draw reads it each
 * frame to cross-fade between the button's own texture and the shared "MainMenuButton" texture
 * while the menu moves between Top and Down. The radius sizes the body and the collision circle,
 * and it places the hover highlight. A collision handler on the geometry plays a bump sound,
 * throttled by the time of the last contact.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;

namespace BennuGameObjects.Menu
{
    public class MainMenuButtonHead : TexturedEditableSceneObject
    {
        #region Constants

        /// <summary>
        /// RADIUS applies to every button type except Exit, which uses EXIT_RADIUS; the chosen
        /// value sizes both the body and the collision circle in CreateBody.
        /// </summary>
        private const float RADIUS = 59f, EXIT_RADIUS = 41.3f;
        private const float COLOR_CHANGE_TIME = 8000f; // in milliseconds

        #endregion

        #region Member variables

        // Button member variables
        MainButtonType buttonType;
        MainMenuSceneManager.ViewState currentViewState;
        /// <summary>
        /// Time of the most recent contact. It starts at DateTime.MinValue so that the very first
        /// contact is far more than 500 ms later and plays the sound.
        /// </summary>
        DateTime lastCollisionTime;
        /// <summary>
        /// Tint of the overlay drawn on top of the button during a transition; only its alpha
        /// changes from frame to frame, and its RGB is copied from tintColor.
        /// </summary>
        Color backTintColor;
        /// <summary>
        /// Running alpha of the fade, kept as a float and clamped into 0..255 when copied into
        /// backTintColor. Changing the view state does not reset it, so each fade carries on from
        /// the current value.
        /// </summary>
        float translucency;
        float radius;

        // Only used by the map pane
        bool disabled;

        #endregion

        #region Public properties
        
        public MainButtonType ButtonType { get { return buttonType; } }

        public float Radius { get { return radius; } }

        /// <summary>
        /// When set, Draw tints the button Silver instead of White.
        /// </summary>
        public bool Disabled { set { disabled = value; } get { return disabled; } }

        // Current view state of the button (in relation to other objects)
        public MainMenuSceneManager.ViewState CurrentViewState
        {
            set
            {
                currentViewState = value;
                // Only the two transition states seed the overlay alpha: GoingDown starts it
                // transparent and GoingTop starts it opaque, so the fade in Draw runs from the
                // matching end. Top and Down leave backTintColor as it is.
                switch (currentViewState)
                {
                    case MainMenuSceneManager.ViewState.GoingDown:                        
                        backTintColor = new Color(tintColor.R, tintColor.G, tintColor.B, (byte)0);
                        break;
                    case MainMenuSceneManager.ViewState.GoingTop:                        
                        backTintColor = new Color(tintColor.R, tintColor.G, tintColor.B, (byte)255);
                        break;
                }
            }
            get { return currentViewState; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The texture path ends with the numeric value of the button type, so a type whose value
        /// is 3 loads Button3. radius and textureOrigin are assigned ahead of FinalizeBody, because
        /// the CreateBody override sizes the body from radius.
        /// </summary>
        public MainMenuButtonHead(SceneManager newSceneManager, Vector2 newPosition, MainButtonType newButtonType) :
            base(newSceneManager, "Content\\Textures\\MainMenu\\Button" + (int)newButtonType, 
                 ScreenLayer.Front)
        {
            buttonType = newButtonType;
            currentViewState = MainMenuSceneManager.ViewState.Top;   
            lastCollisionTime = DateTime.MinValue;

            if (buttonType == MainButtonType.Exit)
            {
                radius = EXIT_RADIUS;
                textureOrigin = new Vector2(46, 42);
            }
            else
            {
                radius = RADIUS;
                textureOrigin = new Vector2(66, 60);
            }

            FinalizeBody(newPosition);
        }            

        #endregion

        #region BodyObject methods

        /// <summary>
        /// Builds a circle body with mass 0.7 for Exit and 1.0 for every other type, plus a 32-edge
        /// circle geometry of the same radius. The geometry has restitution 0.3, sits in Cat1,
        /// collides only with Cat1 and calls OnGeometryCollision on each contact.
        /// </summary>
        protected override Body CreateBody()
        {
            Body body;
            if (buttonType == MainButtonType.Exit)
                body = BodyFactory.Instance.CreateCircleBody(radius, 0.7f);
            else
                body = BodyFactory.Instance.CreateCircleBody(radius, 1.0f);

            Geom geom = GeomFactory.Instance.CreateCircleGeom(sceneManager.PhysicsSimulator, body, radius, 32, 10.0f);
            geom.RestitutionCoefficient = 0.3f;
            geom.CollisionCategories = CollisionCategories.Cat1;
            geom.CollidesWith = CollisionCategories.Cat1;
            geom.Collision += OnGeometryCollision;

            return body;
        }

        #endregion

        #region SceneObject methods
        
        /// <summary>
        /// Beyond the view-state drawing, a hovered button gets the Selection texture centred
        /// radius + 12 pixels below its body centre: 71 pixels for a regular button and 53.3 for
        /// Exit.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Draw is called once per screen layer; returning early on the other layers means the
            // fade below advances only once per pass.
            if (currentScreenLayer != screenLayer)
                return;

            // tintColor is recomputed on every draw from disabled, and the overlay colours below
            // reuse its RGB.
            tintColor = disabled ? Color.Silver : Color.White;

            // Top draws only the button's own texture and Down only the shared MainMenuButton
            // texture. The two transition states draw both, with the overlay's alpha changing.
            switch (currentViewState)
            {
                case MainMenuSceneManager.ViewState.Top :                        
                    base.Draw(spriteBatch, currentScreenLayer, gameTime);
                    break;
                case MainMenuSceneManager.ViewState.Down:                        
                    spriteBatch.Draw(sceneManager.TextureCache["MainMenuButton"], (body.Position - sceneManager.ScreenOffset).ToIntVector(), null,
                            tintColor, body.Rotation, textureOrigin, body.Scale, SpriteEffects.None, 0.0f);
                    break;
                case MainMenuSceneManager.ViewState.GoingDown:
                case MainMenuSceneManager.ViewState.GoingTop:
                    // The fade moves per draw call, not per elapsed time. Going down adds 2 per
                    // call, so from 0 it passes 255 after 128 calls and is clamped there; going up
                    // subtracts 3, so from 255 it reaches exactly 0 after 85 calls.
                    if (currentViewState == MainMenuSceneManager.ViewState.GoingDown)
                    {
                        // Fade in until its alpha is fully on
                        if (backTintColor.A < 255)
                            translucency += 2f;
                        else
                            translucency = 255;

                        backTintColor = new Color(tintColor.R, tintColor.G, tintColor.B, (byte)MathHelper.Min(translucency, 255));
                    }
                    else
                    {
                        // Fade the color out.
                        if (backTintColor.A > 0)
                            translucency -= 3f;
                        else
                            translucency = 0;

                        backTintColor = new Color(tintColor.R, tintColor.G, tintColor.B, (byte)MathHelper.Max(translucency, 0));
                    }                    
                    
                    // The button texture is drawn first and the overlay on top of it, so as alpha
                    // rises the shared texture covers the button's own.
                    base.Draw(spriteBatch, currentScreenLayer, gameTime);
                    spriteBatch.Draw(sceneManager.TextureCache["MainMenuButton"], (body.Position - sceneManager.ScreenOffset).ToIntVector(), null,
                            backTintColor, body.Rotation, textureOrigin, body.Scale, SpriteEffects.None, 0.0f);
                    break;
            }

            // Draw the selection highlight below if selected.
            if (hovering)
                spriteBatch.Draw(sceneManager.TextureCache["Selection"],
                                 (body.Position - sceneManager.ScreenOffset).ToIntVector() + new Vector2(0, radius + 12), null, 
                                 Color.White, 0.0f, 
                                 new Vector2(sceneManager.TextureCache["Selection"].Width, sceneManager.TextureCache["Selection"].Height) / 2,
                                 1f, SpriteEffects.None, 0.0f);                        
        }
        
        #endregion

        #region Event handlers

        /// <summary>
        /// Plays the sound only when more than 500 ms have passed since the previous contact. The
        /// timestamp is refreshed on every contact, including silent ones, so bodies that stay in
        /// contact stay quiet. Returning true lets the collision stand.
        /// </summary>
        private bool OnGeometryCollision(Geom geometry1, Geom geometry2, ContactList contactList)
        {
            if ((DateTime.Now - lastCollisionTime).TotalMilliseconds > 500)
                sceneManager.SoundManagerComponent.PlayFX("MainButtonCollision");

            lastCollisionTime = DateTime.Now;

            return true;
        }

        #endregion        
    }
}
