/*
 * Two difficulty settings, Normal and Hard; Normal is the zero default.
 */
namespace BennuGameObjects.Data
{
    public enum Difficulty
    {
        Normal, Hard
    }
}
