/*
 * Moves one menu gizmo in and out along a fixed 118.5 degree line from its owner's position, and
 * draws it with a glow while hovered. CurrentState is read and set here: Update steps the distance
 * r toward -10 while Extending or toward 30 while Retracting, switches to Extended or Retracted at
 * the bound, and then recomputes Position from r. Two small methods map directions to ids.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics.Collisions;
using ProjectGlobals;
using FarseerXNAGame;
using FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame;

namespace BennuGameObjects.Menu.Options
{
    public class ControlTweakerPlayerSelect1 : ControlTweakerPlayerSelect, DirectionGuiSceneObject
    {
        public ControlTweakerPlayerSelect1(SceneManager sceneManager, Vector2 ownerPosition)
            : base(sceneManager, ownerPosition)
        {
            origin = new Vector2(26f, 50f);
            // r is the distance along the slide line; -10 is the extended end, which matches the
            // Extended start state.
            r = -10;
            // Extended start
            CurrentState = ControlTweakerPlayerSelect.State.Extended;
        }
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // The screen offset is skipped for fixed gizmos, and subtracting (20,-50) undoes the
            // offset Update adds to Position.
            Vector2 positionCopy = Globals.ToIntVector(Position + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)) - new Vector2(20, -50);
            // The gizmo texture is drawn in the Front pass with pivot (26,82); the glow below is
            // drawn in the Top pass only while Hovering, turned -148 degrees.
            if (currentScreenLayer == ScreenLayer.Front)
                spriteBatch.Draw(sceneManager.TextureCache["ControlTweakerGizmo1"], positionCopy, null, Color.White, 0f, new Vector2(26f, 82f), 1f, SpriteEffects.None, sortDepth);
            // Glow ripple if appropriate
            if (currentScreenLayer == ScreenLayer.Top && Hovering)
                spriteBatch.Draw(sceneManager.TextureCache["Selection"], positionCopy + new Vector2(15, 10), null, Color.White, MathHelper.ToRadians(-148f),
                    new Vector2(sceneManager.TextureCache["Selection"].Width, sceneManager.TextureCache["Selection"].Height) / 2 + new Vector2(-20, -105), 1f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Position is the owner position plus origin plus r along 118.5 degrees (cos about -0.477,
        /// sin about 0.879) plus (20,-50); at r 30 the line part is about (-14.3, 26.4), at r -10
        /// about (4.8, -8.8).
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Change state
            if (CurrentState == State.Extending)
            {
                // The bound is checked before stepping by GIZMO_SPEED, so r can pass -10 or 30 by
                // up to one step before the state changes.
                if (r <= -10)
                {
                    CurrentState = State.Extended;
                }
                else
                    r -= GIZMO_SPEED;
            }
            else if (CurrentState == State.Retracting)
            {
                if (r >= 30)
                {
                    CurrentState = State.Retracted;
                }
                else
                    r += GIZMO_SPEED;
            }

            // Update position
            Position = ownerPosition + origin + new Vector2(r * (float)Math.Cos(MathHelper.ToRadians(118.5f)), r * (float)Math.Sin(MathHelper.ToRadians(118.5f))) + new Vector2(20, -50);
        }
        public int GetIdForDirection(Direction direction)
        {
            switch (direction)
            {
                // Up gives 1 and Right gives 9; every other direction gives -1.
                case Direction.Up:
                    return 1;
                case Direction.Right:
                    return 8 + 1;
                default:
                    return -1;
            }
        }
        public SceneObject GetIdOwner(int id)
        {
            // Only id 8 belongs to this gizmo; any other id gives null.
            if (id == 8)
                return this;
            else
                return null;
        }
    }
}
