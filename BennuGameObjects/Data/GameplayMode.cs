/*
 * One or two player mode; MapLocation.LevelCount checks it through GameData.
 */
namespace BennuGameObjects.Data
{
    public enum GameplayMode
    {
        SinglePlayer, CoOp
    }
}
