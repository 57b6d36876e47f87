/*
 * Callback for a roll; the flag says whether it goes right.
 */
namespace BennuGameObjects.PlayerBirdObjects
{
    public delegate void OnRoll(bool toTheRight);
}
