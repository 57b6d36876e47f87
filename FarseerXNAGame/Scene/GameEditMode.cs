namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// How the scene is being edited: Release and StartLocation play it, the others edit it.
    /// </summary>
    public enum GameEditMode
    {
        /// <summary>
        /// Release comes first, so it is the default value of an unset GameEditMode.
        /// </summary>
        Release,
        None,
        Translate,
        GameEditor,
        StartLocation
    }
}
