/*
 * Moves a puppet along a polyline of points by a fixed step per Update. Each segment is walked
 * along whichever axis spans more, and the other coordinate is computed from the line's slope.
 * When the puppet is within 3 units of a segment's end, the next segment is loaded; after the last
 * point, Update does nothing.
 */
using System;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;

namespace BennuGameObjects.PuppetTheatre.Modifiers
{
    public class PathModifier : PuppetModifier
    {
        public const float DEFAULT_SPEED = 2f;

        private Vector2[] points;
        private Vector2 previousPoint;
        private Vector2 currentPoint;
        private Vector2 nextPoint;
        private float slope;
        private float speed;
        private Int32 currentIndex;
        private bool useX;

        public PathModifier(Vector2[] newPoints) : this(newPoints, DEFAULT_SPEED)
        {
        }

        /// <summary>
        /// Needs at least two points; with fewer, points[1] throws.
        /// </summary>
        public PathModifier(Vector2[] newPoints, float newSpeed)
        {
            points = newPoints;
            speed = newSpeed;
            currentIndex = 0;
            previousPoint = points[0];
            nextPoint = points[1];
            InitializeLineVariables();
        }

        private void InitializeLineVariables()
        {
            // For a vertical segment the slope is infinite, but useX is then false, and dividing
            // by that slope yields 0, so X stays at previousPoint.X; a horizontal segment has
            // slope 0 and uses X.
            slope = (nextPoint.Y - previousPoint.Y) / (nextPoint.X - previousPoint.X);
            currentPoint = previousPoint;
            // Example: for (0,0) to (10,30), useX is false and slope is 3, so a step of 2 in Y
            // gives X = 2/3.
            useX = Math.Abs(nextPoint.X - previousPoint.X) >= Math.Abs(nextPoint.Y - previousPoint.Y);
        }

        public override void Update(PuppetSceneObject puppetSceneObject, GameTime gameTime)
        {
            if (currentIndex >= points.Length - 1)
            {
                return;
            }

            // Stepping stops within 3 units of the segment end; the puppet keeps the last computed
            // point rather than being placed exactly on nextPoint.
            if ((nextPoint - currentPoint).Length() > 3)
            {
                if (useX)
                {
                    currentPoint.X += speed * (previousPoint.X < nextPoint.X ? 1 : -1);
                    currentPoint = new Vector2(currentPoint.X, slope * (currentPoint.X - previousPoint.X) + previousPoint.Y);
                }
                else
                {
                    currentPoint.Y += speed * (previousPoint.Y < nextPoint.Y ? 1 : -1);
                    currentPoint = new Vector2((currentPoint.Y - previousPoint.Y) / slope + previousPoint.X, currentPoint.Y);
                }

                puppetSceneObject.Position = currentPoint;
            }
            else
            {
                // Advances to the next segment; once the index reaches the last point, the check
                // at the top of Update returns early on all later calls.
                if (++currentIndex < points.Length - 1)
                {
                    previousPoint = new Vector2(points[currentIndex].X, points[currentIndex].Y);
                    nextPoint = new Vector2(points[currentIndex + 1].X, points[currentIndex + 1].Y);

                    InitializeLineVariables();
                }
                else
                {
                    nextPoint = Vector2.Zero;
                }
            }
        }
    }
}
