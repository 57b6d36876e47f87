/*
 * Contract for objects with a GameColor that change it through a Begin/End call pair and report
 * when their last color change happened.
 */
using System;

using FarseerGames.FarseerXNAGame;

namespace BennuGameObjects.Scene.Colors
{
    public interface ColorSwitcher
    {
        GameColor GameColor
        {
            get;
        }

        DateTime LastColorChangeTime
        {
            get;
        }

        void BeginColorChange();
        void EndColorChange();
    }
}
