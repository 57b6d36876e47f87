namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// The state of the game a SceneManager asks for; anything but Playing makes the game change its scene.
    /// </summary>
    public enum GameState
    {
        /// <summary>
        /// Playing comes first, so it is the default; a SceneManager also starts in Playing.
        /// </summary>
        Playing,
        TrailerIntroSequence,
        MainMenu,
        Level,
        Restart,
        EndSequence,
        Exit
    }
}
