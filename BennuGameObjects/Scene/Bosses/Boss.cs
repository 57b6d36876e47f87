/*
 * Contract for a boss exposing a Health value callers can read and set.
 */
namespace BennuGameObjects.Scene.Bosses
{
    public interface Boss
    {
        int Health
        {
            get;
            set;
        }
    }
}
