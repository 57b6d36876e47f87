/*
 * Models a kite's tail as a list of physics bodies, each drawn with one shared texture and origin
 * on the middle screen layer. Position is forwarded to the kite head, so moving the tail moves the
 * head. Each update pushes tail bodies sideways with alternating signs, at right angles to the
 * head's direction. When the body count is odd, it also switches the starting body between calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Controllers;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Utilities;

namespace BennuGameObjects.Bonus
{
    public class KiteTail : SceneObject
    {
        private List<Body> bodies;
        private List<Joint> joints;

        private KiteHead kiteHead;
        private Vector2 origin;
        /// <summary>
        /// Flips on every Update. It only matters when the body count is odd, where it picks
        /// whether the pushed range starts at index 0 or 1.
        /// </summary>
        private bool startAtZero;

        Texture2D texture;

        public override Vector2 Position 
        {
            get { return this.kiteHead.Position; }
            set { this.kiteHead.Position = value; }
        }

        public KiteTail(SceneManager newSceneManager, KiteHead newKiteHead)
            : base(newSceneManager)
        {
            this.kiteHead = newKiteHead;
            this.bodies = new List<Body>();
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (currentScreenLayer != ScreenLayer.Middle) return;

            for (int i = 0; i < bodies.Count; i++)
            {
                spriteBatch.Draw(texture,
                    bodies[i].Position,
                    null,
                    Color.White,
                    bodies[i].Rotation,
                    origin,
                    1.0f,
                    SpriteEffects.None,
                    0.0f);
            }
        }

        public override void Update(GameTime gameTime)
        {
            Vector2 direction;
            int j, to;

            // The upper bound is exclusive, so the last body is never pushed. With 4 bodies,
            // indexes 0 to 2 are pushed. With 5, calls alternate between 0 to 2 and 1 to 3.
            if ((bodies.Count % 2) == 0)
            {
                j = 0;
                to = bodies.Count - 1;
            }
            else
            {
                if (startAtZero)
                {
                    j = 0;
                    to = bodies.Count - 2;
                }
                else
                {
                    j = 1;
                    to = bodies.Count - 1;
                }
            }

            this.startAtZero = !startAtZero;

            for (int i = j; i < to; i++)
            {
                direction = kiteHead.Direction;
                direction.Normalize();
                // Rotating the normalized head direction 90 degrees about Z gives a sideways unit
                // vector. Even indexes get +20 along it and odd indexes -20, since 1 - 2*(i%2) is
                // 1 or -1.
                direction = 20f * (1 + -2 * (i % 2)) * Vector2.Transform(direction, Matrix.CreateRotationZ(MathHelper.ToRadians(90f)));
                bodies[i].ApplyForce(direction);
            }
        }
    }
}
