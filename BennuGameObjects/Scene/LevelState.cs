/*
 * Seven level states in declared order; FadingIn is zero, the default.
 */
namespace BennuGameObjects.Scene
{
    public enum LevelState
    {
        FadingIn,
        Travelling,
        Starting,
        Playing,
        PlayerWon,
        PlayerLost,
        Paused
    }
}
