namespace BennuGameObjects.Menu
{
    /// <summary>
    /// The ids of the buttons around the player labels: the new/ok button above them,
    /// the clicked main button and the delete/cancel button.
    /// </summary>
    public enum MainMenuSelectables
    {
        /// <summary>
        /// Ids used by the directional GUI; ControlTweaker's Up returns 1 and Right returns 4.
        /// </summary>
        BackButton = 1,
        StartGameButton = 3,
        ChangeControlsButton = 4
    }
}
