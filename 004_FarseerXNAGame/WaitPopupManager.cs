using System;
using ProjectGlobals;

namespace FarseerGames.FarseerXNAGame
{
    /// <summary>
    /// Shows the popup of a long process (such as "Loading Please Wait") while it runs.
    /// </summary>
    public class WaitPopupManager
    {
        private ProcessPopup currentPopup;

        public void StartPopup(ProcessPopup popup, bool modal, bool closeable, bool blockInput, bool showProgress)
        {
            currentPopup = popup;
            Console.WriteLine(popup.Message);
        }
    }
}
