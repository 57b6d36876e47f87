/*
 * Defines the shared base for main-menu panes: each pane keeps the scene manager it was built with
 * and offers empty enter, exit and per-frame hooks for subclasses to override.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.Menu.Panes
{
    public abstract class MainMenuPane
    {
        /// <summary>
        /// Assigned only in the constructor; subclasses read it to reach the manager and its scene.
        /// </summary>
        protected MainMenuSceneManager mainMenuSceneManager;
        #region Constructor
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="newMainMenuSceneManager"></param>
        public MainMenuPane(MainMenuSceneManager newMainMenuSceneManager)
        {
            mainMenuSceneManager = newMainMenuSceneManager;
        }

        #endregion // Constructor

        public virtual void OnStartEnterPane() { }
        public virtual void OnEndEnterPane() { }

        public virtual void OnStartExitPane() { }
        public virtual void OnEndExitingPane() { }

        /// <summary>
        /// The base version ignores both arguments.
        /// </summary>
        public virtual void Update(GameTime gameTime, MainMenuSceneManager.ViewState currentViewState) { }
    }
}
