/*
 * Callback for a tail toggle, receiving the BirdTail.State involved.
 */
namespace BennuGameObjects.PlayerBirdObjects
{
    public delegate void OnTailToggle(BirdTail.State state);
}
