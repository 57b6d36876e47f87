namespace ProjectGlobals
{
    /// <summary>
    /// Names the popups shown while a long process runs.
    /// </summary>
    public enum ProcessPopupNames
    {
        PLEASE_WAIT
    }

    /// <summary>
    /// Describes a popup shown while a long process runs: its name, its message and
    /// what is called when it closes.
    /// </summary>
    public class ProcessPopup
    {
        /// <summary>
        /// The values are set only by the constructor, so a popup does not change after creation.
        /// </summary>
        public ProcessPopupNames Name { get; private set; }
        public string Message { get; private set; }
        /// <summary>
        /// Stored as given, which may be null.
        /// </summary>
        public NoArgsEvent OnClose { get; private set; }

        public ProcessPopup(ProcessPopupNames name, string message, NoArgsEvent onClose)
        {
            Name = name;
            Message = message;
            OnClose = onClose;
        }
    }
}
