namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// The layers a SceneManager draws, from the back to the front.
    /// Top and Overlay hold the GUI.
    /// </summary>
    public enum ScreenLayer
    {
        /// <summary>
        /// Keep this order, since it is the back-to-front drawing order.
        /// </summary>
        Back,
        Middle,
        Front,
        Top,
        Overlay
    }
}
