/*
 * Holds two lists of score text frames, points frames and move frames, and draws them in the top
 * screen layer of the scene. Each frame is started as it is added and is pruned in Update once its
 * State reaches Hidden. Draw shows every points frame but stacks only the first three move frames
 * at a fixed screen spot. Dispose releases every frame along with the display.
 */
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework.Graphics;
using BennuGameObjects.Scene;

namespace BennuGameObjects.GUI.Points
{
    public class ScoreDisplay : SceneObject
    {
        List<PointsScoreTextFrame> pointsTextFrames;
        List<MoveScoreTextFrame> movesTextFrames;

        /// <summary>
        /// The display has no position of its own: the getter always yields zero and any assignment
        /// is ignored, so each frame carries its own position.
        /// </summary>
        public override Vector2 Position
        {
            get { return Vector2.Zero; }
            set { }
        }

        public List<PointsScoreTextFrame> PointsTextFrames
        {
            get { return pointsTextFrames; }
        }
        public List<MoveScoreTextFrame> MovesTextFrames
        {
            get { return movesTextFrames; }
        }

        public ScoreDisplay(SceneManager newSceneManager)
            : base(newSceneManager)
        {
            // Set up lists.
            pointsTextFrames = new List<PointsScoreTextFrame>();
            movesTextFrames = new List<MoveScoreTextFrame>();
            // Draw compares against this layer, so the whole display, points and moves alike,
            // draws only in the Top pass.
            screenLayer = ScreenLayer.Top;
        }

        public void AddPointsTextFrame(PointsScoreTextFrame newPointsTextFrame)
        {
            newPointsTextFrame.Start();
            pointsTextFrames.Add(newPointsTextFrame);
        }
        public void AddMovesTextFrame(MoveScoreTextFrame newMovesTextFrame)
        {
            newMovesTextFrame.Start();
            // This matches the layer the display draws in, since Draw passes the current layer on
            // to each frame; the low sort depth orders it within that layer.
            newMovesTextFrame.ScreenLayer = ScreenLayer.Top;
            newMovesTextFrame.SortDepth = 0.1f;
            movesTextFrames.Add(newMovesTextFrame);
        }

        public override void Update(GameTime gameTime)
        {
            // Iterating over a ToList copy lets Remove change the real list inside the loop
            // without breaking the enumeration.
            foreach (PointsScoreTextFrame textFrame in pointsTextFrames.ToList())
            {
                if (textFrame.State == Frame.CurrentState.Hidden)
                    pointsTextFrames.Remove(textFrame);
            }
            // For moves text frames.
            foreach (MoveScoreTextFrame textFrame in movesTextFrames.ToList())
            {
                // Each move frame is advanced before its Hidden check, so one that hides during
                // this update is dropped in the same pass.
                textFrame.Update(gameTime);
                if (textFrame.State == Frame.CurrentState.Hidden)
                    movesTextFrames.Remove(textFrame);
            }
        }

        /// <summary>
        /// Nothing is drawn outside the Top pass or once the level is won or lost; the scene
        /// manager must be a BennuSceneManager for the cast in this test.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Screen layer test.
            if (screenLayer != currentScreenLayer || ((BennuSceneManager)sceneManager).LevelState == LevelState.PlayerLost || ((BennuSceneManager)sceneManager).LevelState == LevelState.PlayerWon)
                return;

            foreach (PointsScoreTextFrame textFrame in pointsTextFrames)
            {
                textFrame.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
            // Only draws three.
            for (int i = 0; i < 3 && i < movesTextFrames.Count; i++)
            {
                MoveScoreTextFrame textFrame = movesTextFrames[i];
                textFrame.Position = new Vector2(450, 530 + i * 14);
                textFrame.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            foreach (PointsScoreTextFrame pointsTextFrame in pointsTextFrames)
            {
                pointsTextFrame.Dispose();
            }
            // Both lists are set to null after their frames are disposed, so Update and Draw must
            // not run on a disposed display.
            pointsTextFrames = null;
            foreach (MoveScoreTextFrame movesTextFrame in movesTextFrames)
            {
                movesTextFrame.Dispose();
            }
            movesTextFrames = null;
        }
    }
}
