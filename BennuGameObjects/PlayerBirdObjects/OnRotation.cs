/*
 * Callback for rotation with tail state, direction flag and float factor.
 */
namespace BennuGameObjects.PlayerBirdObjects
{
    public delegate void OnRotation(BirdTail.State state, bool clockwise, float factor);
}
