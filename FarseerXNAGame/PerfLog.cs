namespace FarseerGames.FarseerXNAGame
{
    /// <summary>
    /// The engine's performance log. The level loader reaches the engine's types through it.
    /// </summary>
    public class PerfLog
    {
    }
}
