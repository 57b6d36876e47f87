/*
 * Draws a moon sprite that slides along a fixed diagonal over a given number of seconds, a
 * backdrop that darkens as it goes, and the matching fire effect. The constructor derives a
 * per-second velocity from the start and end moon offsets and the timeout. Update advances the
 * offset by elapsed time, pauses while the level is Travelling, and on arrival switches
 * EclipseParticleFX to its finished look. Rollback sends the moon back the other way at ten times
 * the speed. A timeout of -1 hides the moon and turns the backdrop black.
 */
using System;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MercuryParticleEngine;

namespace BennuGameObjects.Scene
{
    /// <summary>
    /// Eclipse vua que se vai deslocando ate ao final e, depois de chegar ao diablo final, volta a afastar-se.
    /// </summary>
    public class Eclipse : DrawingSceneObject
    {
        #region constants
        /// <summary>
        /// Start and end of the moon offset, which is subtracted from the eclipse position when
        /// drawing.
        /// </summary>
        private const float INITIAL_MOON_POSITION_X = -5;
        private const float INITIAL_MOON_POSITION_Y = -5;
        private const float FINAL_MOON_POSITION_X = 21;
        private const float FINAL_MOON_POSITION_Y = 21;
        #endregion

        #region particle fxs
        PlayerBirdObjects.EclipseParticleFX eclipseParticleFX;
        #endregion

        #region backtexture
        private Texture2D backTexture;
        #endregion

        #region variables - Eclipse pra trocar 
        //guarda a posicao atual do eclipse durante o jogo.
        private Vector2 moonPosition;
        private Vector2 finalMoonPosition;
        /// <summary>
        /// Change of the moon offset per second.
        /// </summary>
        private Vector2 speedVector;
        /// <summary>
        /// Distance from the start offset to the end offset, about 36.77 for the (-5,-5) to (21,21)
        /// path; it scales the backdrop brightness.
        /// </summary>
        private float fullLength;
        private int timeout;
        private bool eclipseFinished;
        #endregion

        #region constructors
        public Eclipse(SceneManager newSceneManager, Vector2 newPosition, int newTimeout)
            : base(newSceneManager, "Eclipse", Vector2.Zero, false, Vector2.Zero)
        {
            Position = newPosition;
            this.timeout = newTimeout;
            screenLayer = ScreenLayer.Top;
            isFixed = true;

            eclipseParticleFX = new BennuGameObjects.PlayerBirdObjects.EclipseParticleFX(sceneManager.GuiParticleSystem, this);
            backTexture = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\EclipseBack");
            moonPosition = new Vector2(INITIAL_MOON_POSITION_X, INITIAL_MOON_POSITION_Y);
            finalMoonPosition = new Vector2(FINAL_MOON_POSITION_X, FINAL_MOON_POSITION_Y);
            // Normalizing and then multiplying by fullLength gives back the original difference,
            // so the speed is (26, 26) / timeout per second. A timeout of 60 gives about (0.433,
            // 0.433), with arrival after 60 seconds.
            speedVector = finalMoonPosition - moonPosition;
            fullLength = speedVector.Length();
            speedVector.Normalize();
            speedVector = (speedVector * fullLength) / timeout;
            eclipseFinished = false;
        }
        #endregion

        #region Draw
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
	        // The moon is drawn only in its own layer and only when timeout is not -1.
	        if(currentScreenLayer == screenLayer && timeout!=-1)
            {
                spriteBatch.Draw(
                    sceneManager.TextureCache["Eclipse"],
                    position - moonPosition,
                    null,
                    tintColor,
                    orientation,
                    Vector2.Zero,
                    scale,
                    SpriteEffects.None,
                    sortDepth);
            }

            //Back Texture
            if (currentScreenLayer == ScreenLayer.Front)
            {
                Color backColor;
                // Brightness is the remaining distance to the end as a fraction of fullLength: 255
                // at the start, about 127 halfway and 0 on arrival. Farther out than the start, as
                // after Rollback, it holds at 255.
                float currentLength = (finalMoonPosition - moonPosition).Length();
                byte colorComponent;
                if (currentLength > fullLength)
                    colorComponent = 255;
                else
                    colorComponent = (byte)((255 * currentLength) / fullLength);
                if (timeout != -1)
                    backColor = new Color(colorComponent, colorComponent, colorComponent, (byte)255);
                else
                    backColor = Color.Black;
                spriteBatch.Draw(
                    backTexture,
                    position.ToIntVector(),
                    null,
                    backColor,
                    orientation,
                    new Vector2(backTexture.Width / 2f, backTexture.Height / 2f),
                    scale,
                    SpriteEffects.None,
                    0);
            }
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime)
        {
            eclipseParticleFX.Update();

            // Movement pauses while the level is Travelling and stops once finished, until
            // Rollback clears the flag.
            if (!eclipseFinished && ((BennuSceneManager)sceneManager).LevelState != LevelState.Travelling)
            {
                // Scaled by elapsed seconds so the path takes the same time at any frame rate.
                moonPosition += speedVector * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0);
                // Within 0.1 units of the end offset the eclipse counts as finished, and the
                // effect is switched to its finished settings once.
                if ((moonPosition - finalMoonPosition).Length() < 0.1)
                {
                    eclipseFinished = true;
                    eclipseParticleFX.SetEclipseFinished();
                }
            }
        }
        #endregion

        #region Dispose
        public override void Dispose()
        {
            base.Dispose();

            // The effect releases its eclipse reference, then this object drops the effect.
            eclipseParticleFX.DisposeReferences();
            eclipseParticleFX = null;
        }
        #endregion

        #region Rollback
        public void Rollback()
        {
            // Reverses the motion at ten times the speed and clears the finished flag, so Update
            // moves the moon again, now away from the end offset.
            speedVector = -speedVector * 10;
            eclipseFinished = false;
        }
        #endregion

    }
}
