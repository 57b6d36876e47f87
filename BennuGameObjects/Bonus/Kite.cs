/*
 * A kite scene object made of a head and a tail, where position and rotation are read from and
 * written to the head only. The head is built first so that the tail can be given a reference to
 * it. Drawing happens only on the middle screen layer, and each update runs the head before the
 * tail.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.Bonus
{
    public class Kite : SceneObject
    {
        /// <summary>
        /// Holds the kite's position and rotation. Built with the starting position passed to the
        /// constructor.
        /// </summary>
        private KiteHead head;
        private KiteTail tail;

        // ===== ===== ===== ===== ===== SceneObject abstract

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
        
        // ===== ===== =====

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


        // ===== ===== ===== ===== ===== Constructor

        public Kite(SceneManager newSceneManager, Vector2 newPosition) 
            : base(newSceneManager)
        {
            head = new KiteHead(newSceneManager, newPosition);
            // The tail takes the already built head, so these two lines cannot swap order.
            tail = new KiteTail(newSceneManager, head);
        }
        // ===== ===== ===== ===== ===== Draw

        public override void Draw(SpriteBatch spriteBatch,
                                  ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Other layers draw nothing, so a kite never shows on more than one layer per frame.
            if (currentScreenLayer != ScreenLayer.Middle)
            {
                return;
            }

            head.Draw(spriteBatch, currentScreenLayer, gameTime);
            // Drawn after the head, so the tail is painted over it wherever they overlap.
            tail.Draw(spriteBatch, currentScreenLayer, gameTime);
        }        

        // ===== ===== ===== ===== ===== Update

        public override void Update(GameTime gameTime)
        {
            head.Update(gameTime);           
            // Runs after the head's update, so within a frame the tail sees the head as already
            // updated.
            tail.Update(gameTime);
          
        }

    }
}
