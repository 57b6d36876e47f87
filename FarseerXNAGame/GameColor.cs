namespace FarseerGames.FarseerXNAGame
{
    /// <summary>
    /// The colours of the flames, dispensers and blocks. Saved in level files by name.
    /// </summary>
    public enum GameColor
    {
        /// <summary>
        /// Names are saved, so renaming a member breaks level files; RotateColor relies on the
        /// order up to White.
        /// </summary>
        Red,
        Blue,
        Yellow,
        Green,
        Orange,
        Purple,
        White,
        DarkGray,
        Blank1,
        None
    }
}
