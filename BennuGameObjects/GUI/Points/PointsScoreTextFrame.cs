/*
 * A floating "+N" points label that drifts by a fixed step on each update. Its text and display
 * time go to the base score frame. The font size is picked once in the constructor from the number
 * of points.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.Data;

namespace BennuGameObjects.GUI.Points
{
    public class PointsScoreTextFrame : ScoreTextFrame
    {
        /// <summary>
        /// The distance moved per update call for each unit of the float direction. It does not
        /// depend on elapsed game time.
        /// </summary>
        public const float FLOATING_SPEED = 0.1f;
        public const int DISPLAY_TIME = 1000;

        // ===== ===== ===== ===== Vector2 floatDirection

        private Vector2 floatDirection;

        // ===== ===== ===== ===== Constructor

        public PointsScoreTextFrame(SceneManager newSceneManager, 
                                    GamePlayer newOwnerPlayer,
                                    Vector2 newPosition, 
                                    Vector2 newFloatDirection,
                                    int newPoints)
                                    : base(newSceneManager, 
                                           newOwnerPlayer, 
                                           newPosition, 
                                           "+" + newPoints, 
                                           DISPLAY_TIME)
        {
            floatDirection = newFloatDirection;

            // The thresholds are strict: 300 points gives 0.8, 100 gives 0.75, and exactly 50 (or
            // 250) falls to the lower scale, giving 0.7 (or 0.75).
            if (newPoints > 250)
            {
                fontScale = 0.8f;
            }
            else if (newPoints > 50)
            {
                fontScale = 0.75f;
            }
            else
            {
                fontScale = 0.7f;
            }
        }

        // ===== ===== ===== ===== Update

        public override void Update(GameTime gameTime)
        {
            // The base update runs first, then the label moves. With direction (0, -1), the label
            // rises 0.1 per call.
            base.Update(gameTime);

            // ----- floatDirection
            position += floatDirection * FLOATING_SPEED;

        }
    }
}
