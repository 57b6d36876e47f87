/*
 * Handler signature taking a single BlockEventArgs and returning nothing.
 */
namespace BennuGameObjects.Scene.Blocks
{
    public delegate void BlockEvent(BlockEventArgs args);
}
