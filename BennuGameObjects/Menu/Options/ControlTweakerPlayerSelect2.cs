/*
 * Animates one menu gizmo that slides along a fixed -19.5° line from its anchor, and lets menu
 * navigation reach it. Update moves r between 2 and 38 according to CurrentState, then places the
 * physics body from ownerPosition, origin and r. Draw reads that position back, removes the
 * (50,-10) shift that Update added, and draws the gizmo and, when hovered, a selection highlight.
 * GetIdForDirection and GetIdOwner give the fixed ids for directional navigation.
 */
using System;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BennuGameObjects;
using FarseerGames.FarseerXNAGame;
using FarseerXNAGame.Scene;

namespace BennuGameObjects.Menu.Options
{
    public class ControlTweakerPlayerSelect2 : ControlTweakerPlayerSelect, DirectionGuiSceneObject
    {
        public ControlTweakerPlayerSelect2(SceneManager sceneManager, Vector2 ownerPosition)
            : base(sceneManager, ownerPosition)
        {
            // Anchor offset from ownerPosition. It works out to (7, 90).
            this.origin = new Vector2(-50+57, 90);

            // Starts fully retracted at the lower limit of r.
            r = 2;
            CurrentState = State.Retracted;
        }

        public override void Draw(SpriteBatch spriteBatch, FarseerGames.FarseerXNAGame.Scene.ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Converts the body position to screen space unless the object is fixed, snaps it to
            // whole pixels, and takes off the (50,-10) shift added in Update.
            Vector2 newPosition = (this.Position + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)).ToIntVector() - new Vector2(50, -10);

            if (currentScreenLayer == ScreenLayer.Front)
            {
                spriteBatch.Draw(sceneManager.TextureCache["ControlTweakerGizmo2"], newPosition, null, Color.White, 0, new Vector2(7, 59), 1, SpriteEffects.None, this.sortDepth);
            }

            if (currentScreenLayer == ScreenLayer.Top)
            {
                if (this.Hovering)
                {
                    // Highlight drawn on the Top layer only while hovered. It is rotated -120°,
                    // and its origin is moved 103 pixels from the texture centre.
                    spriteBatch.Draw(sceneManager.TextureCache["Selection"], newPosition + new Vector2(15, 10), null, Color.White, MathHelper.ToRadians(-120), new Vector2(sceneManager.TextureCache["Selection"].Width, sceneManager.TextureCache["Selection"].Height) / 2 + new Vector2(0,-103), 1, SpriteEffects.None,0);
                }
            }
        }

        /// <summary>
        /// r moves by GIZMO_SPEED each call. Starting at 2, it passes 38 after 52 steps (about
        /// 38.4), then flips to Extended. Retracting steps back down until r ≤ 2. Extended and
        /// Retracted leave r unchanged.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (CurrentState == State.Retracting)
            {
                if (r <= 2)
                {
                    CurrentState = State.Retracted;
                }
                else
                {
                    r -= GIZMO_SPEED;
                }
            }
            else if (CurrentState == State.Extending)
            {
                if (r >= 38)
                {
                    CurrentState = State.Extended;
                }
                else
                {
                    r += GIZMO_SPEED;
                }
            }

            // Places the body r units along -19.5°. At r = 38 the offset is about (35.8, -12.7),
            // and the extra (50,-10) is added.
            this.Position = ownerPosition + origin + new Vector2((float)(r * Math.Cos(MathHelper.ToRadians(-19.5F))), (float)(r * Math.Sin(MathHelper.ToRadians(-19.5F)))) + new Vector2(50, -10);
        }

        /// <summary>
        /// Returns a fixed id per direction, with Left and Up both giving 8. Any other value gives
        /// -1.
        /// </summary>
        public int GetIdForDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Left:
                    return 8;
                case Direction.Up:
                    return 8;
                case Direction.Right:
                    return 4;
                case Direction.Down:
                    return 6;
            }

            return -1;
        }

        /// <summary>
        /// This object answers only for id 9; every other id returns null.
        /// </summary>
        public SceneObject GetIdOwner(int id)
        {
            if (id == 9)
            {
                return this;
            }

            return null;
        }
    }
}
