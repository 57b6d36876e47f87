namespace BennuGameObjects.Menu.Options
{
    /// <summary>
    /// The ids around the gamepad slider, which takes the keyboard slider's place and id.
    /// </summary>
    public enum SliderDirectionObject
    {
        /// <summary>
        /// These values share the id space used by GetIdForDirection and GetIdOwner.
        /// </summary>
        SlideRight = 4,
        Select = 6,
        SlideLeft = 9
    }
}
