/*
 * Main menu buttons numbered 1 to 5, so no member equals zero.
 */
namespace BennuGameObjects.Menu
{
    public enum MainButtonType
    {
        OnePlayerGame = 1,
        TwoPlayerGame = 2,
        Options = 3,
        Extras = 4,
        Exit = 5
    }
}
