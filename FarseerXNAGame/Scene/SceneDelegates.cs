/*
 * Declares the handler signatures of scene events: mouse events on an object, an object's removal
 * or duplication, and edit mode changes.
 */
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerXNAGame.Scene
{
    public delegate void MouseEventHandler(SceneObject sceneObject, Vector2 mousePos);
    public delegate void RemoveSceneObjectHandler(SceneObject sceneObject);
    public delegate void DuplicateSceneObjectHandler(SceneObject original, SceneObject duplicate);
    public delegate void GameEditModeChangeHandler(GameEditMode gameEditMode);
}
