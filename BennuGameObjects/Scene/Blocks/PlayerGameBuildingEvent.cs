/*
 * Handler signature whose sole argument is PlayerBirdGameBuildingEventArgs.
 */
namespace BennuGameObjects.Scene.Blocks
{
    public delegate void PlayerGameBuildingEvent(PlayerBirdGameBuildingEventArgs args);
}
