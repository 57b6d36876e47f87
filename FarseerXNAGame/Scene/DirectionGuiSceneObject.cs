using FarseerGames.FarseerXNAGame.Scene;

namespace FarseerXNAGame.Scene
{
    /// <summary>
    /// The directions a GUI selection moves in.
    /// </summary>
    public enum Direction
    {
        Up,
        Right,
        Down,
        Left
    }

    /// <summary>
    /// A GUI scene object that can be reached with the gamepad: it names the id of the element
    /// that lies in each direction and finds the element (itself or a child) that has an id.
    /// </summary>
    public interface DirectionGuiSceneObject
    {
        /// <summary>
        /// Returns -1 when nothing lies that way; GetSceneObjectByID answers null for it.
        /// </summary>
        int GetIdForDirection(Direction direction);
        /// <summary>
        /// Null when neither the object nor any of its children has the id.
        /// </summary>
        SceneObject GetIdOwner(int id);
    }
}
