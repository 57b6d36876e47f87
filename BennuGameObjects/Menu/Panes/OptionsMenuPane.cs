/*
 * Shows and hides one options object set as the pane enters and leaves. The set is built once,
 * added to the scene when entry starts and removed when exit ends, so it stays visible through
 * both transitions.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.Menu.Options;

namespace BennuGameObjects.Menu.Panes
{
    public class OptionsMenuPane : MainMenuPane
    {
        private OptionsObjects optionsObjects;
        public OptionsObjects OptionsObjects
        {
            get { return optionsObjects; }
        }

        public OptionsMenuPane(MainMenuSceneManager newMainMenuSceneManager)
            : base(newMainMenuSceneManager)
        {
            // Created once here and reused on every entry, so repeated visits share the same
            // objects.
            optionsObjects = 
                new OptionsObjects(mainMenuSceneManager);
        }


        public override void OnStartEnterPane()
        {
            optionsObjects.AddToScene();
            mainMenuSceneManager.SceneObjects.Add(optionsObjects);
        }

        /// <summary>
        /// Left empty so the options stay in the scene until the exit finishes.
        /// </summary>
        public override void OnStartExitPane()
        {
        }
        public override void OnEndExitingPane()
        {
            optionsObjects.RemoveFromScene();
            mainMenuSceneManager.SceneObjects.Remove(optionsObjects);
        }
    }
}
