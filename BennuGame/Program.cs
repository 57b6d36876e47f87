using System;

namespace BennuGame
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // The crashed game is disposed on leaving the using block, before the crash screen
                // starts.
                using (BennuGame game = new BennuGame())
                {
                    game.Run();
                }
            }
            catch (Exception ex)
            {
                // Written to standard error first, so the exception is still recorded if the crash
                // screen also fails.
                Console.Error.WriteLine(ex);
                // MonoGame would delete the disposed game's GL context in the next game's loop, after SDL has been restarted, and crash.
                ((System.Collections.IList)typeof(Microsoft.Xna.Framework.Graphics.GraphicsDevice).GetField("_disposeContexts",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();

                // A second Game instance runs in the same process to show the exception.
                using (DebugGame game = new DebugGame(ex))
                {
                    game.Run();
                }
            }
        }
    }
}
