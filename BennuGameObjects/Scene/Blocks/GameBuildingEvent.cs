/*
 * Handler signature taking one GameBuildingEventArgs and returning nothing.
 */
namespace BennuGameObjects.Scene.Blocks
{
    public delegate void GameBuildingEvent(GameBuildingEventArgs args);
}
