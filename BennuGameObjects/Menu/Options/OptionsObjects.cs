/*
 * Groups the options-screen controls: a control tweaker, a sound-level tweaker and a screen-size
 * tweaker, all built in the constructor. Draw and Update pass to all three. AddToScene,
 * RemoveFromScene and ContainsBody pass only to the control and sound-level tweakers, and KeyDown
 * only to the control tweaker. Lookups ask the tweakers in a fixed order and return the first
 * non-null answer.
 */
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerXNAGame;
using FarseerXNAGame.Scene;
using BennuGameObjects.Data;
using BennuGameObjects.GUI;

namespace BennuGameObjects.Menu.Options
{
    public class OptionsObjects : SceneObject, DirectionGuiSceneObject
    {
        ControlTweaker controlTweaker;
        public SoundLevelTweaker soundLevelTweaker;
        ScreenSizeTweaker screenSizeTweaker;

        /// <summary>
        /// The group has no position of its own: it reports zero and ignores assignments.
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return Vector2.Zero;
            }
            set
            {
                //Nothing to do here
            }
        }

        public OptionsObjects(SceneManager newSceneManager) : base(newSceneManager)
        {
            controlTweaker = new ControlTweaker(sceneManager);
            soundLevelTweaker = new SoundLevelTweaker(sceneManager);
            screenSizeTweaker = new ScreenSizeTweaker(sceneManager);
        }

        public void AddToScene()
        {
            controlTweaker.AddToScene();
            soundLevelTweaker.AddToScene();
        }

        public void RemoveFromScene()
        {
            controlTweaker.RemoveFromScene();
            soundLevelTweaker.RemoveFromScene();
        }
        
        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            controlTweaker.Draw(spriteBatch, currentScreenLayer, gameTime);
            soundLevelTweaker.Draw(spriteBatch, currentScreenLayer, gameTime);
            screenSizeTweaker.Draw(spriteBatch, currentScreenLayer, gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            soundLevelTweaker.Update(gameTime);
            controlTweaker.Update(gameTime);
            screenSizeTweaker.Update(gameTime);
        }

        /// <summary>
        /// The control tweaker is asked before the sound-level tweaker; null means neither owns the
        /// body.
        /// </summary>
        public override SceneObject ContainsBody(Body body)
        {
            SceneObject so = controlTweaker.ContainsBody(body);
            if (so != null) return so;
            so = soundLevelTweaker.ContainsBody(body);
            if (so != null) return so;

            return null;
        }

        /// <summary>
        /// Returns whatever the control tweaker reports for the key.
        /// </summary>
        public bool KeyDown(Keys key)
        {
            return controlTweaker.KeyDown(key);
        }

        #region Directional GUI SceneObject

        /// <summary>
        /// The group itself offers no navigation neighbours, so every direction yields -1.
        /// </summary>
        public int GetIdForDirection(Direction direction)
        {
            return -1;
        }

        /// <summary>
        /// The id is offered to the control, sound-level and screen-size tweakers in turn, and the
        /// first to claim it wins.
        /// </summary>
        public SceneObject GetIdOwner(int id)
        {
            SceneObject so = controlTweaker.GetIdOwner(id);
            if (so != null) return so;
            so = soundLevelTweaker.GetIdOwner(id);
            if (so != null) return so;
            so = screenSizeTweaker.GetIdOwner(id);
            if (so != null) return so;

            return null;
        }
        #endregion
    }
}
