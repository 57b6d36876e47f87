/*
 * Holds a completed level number and the points earned on it, both fixed at construction and
 * exposed read-only.
 */
#region Using Statements

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace BennuGameObjects.Data
{
    public class GamePlayerCompletedLevel
    {            
        long points;
        int level;
        public int Level
        { get { return level; } }
        public long Points
        { get { return points; } }

        public GamePlayerCompletedLevel(int newLevel, long newPoints)
        {
            level = newLevel;
            points = newPoints;
        }
    }
}
