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
                using (BennuGame game = new BennuGame())
                {
                    game.Run();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);

                using (DebugGame game = new DebugGame(ex))
                {
                    game.Run();
                }
            }
        }
    }
}
