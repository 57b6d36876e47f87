using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectGlobals;

namespace FarseerGames.FarseerXNAGame
{
    /// <summary>
    /// Shows the popup of a long process (such as "Loading Please Wait") while it runs.
    /// </summary>
    public class WaitPopupManager
    {
        /// <summary>
        /// The process runs within the same update, so the popup is drawn and shown at once, before it starts.
        /// </summary>
        public void StartPopup(ProcessPopup popup, bool modal, bool closeable, bool blockInput, bool showProgress)
        {
            // The graphics device is taken from the content manager's services.
            GraphicsDevice graphicsDevice = ((IGraphicsDeviceService)Globals.ContentManager.ServiceProvider
                .GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            SpriteFont font = Globals.ContentManager.Load<SpriteFont>("Content\\Fonts\\Canaith");

            // The frame is drawn and presented at once, so the message shows before the process
            // blocks the update loop.
            graphicsDevice.Clear(Color.Black);
            using (SpriteBatch spriteBatch = new SpriteBatch(graphicsDevice))
            {
                // The game's ScreenMatrix is used so the text follows the screen scale.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null,
                    GlobalSettings.Instance.ScreenMatrix);
                // The text is centred by taking half its measured size from ScreenCenter.
                spriteBatch.DrawString(font, popup.Message, Globals.ScreenCenter - font.MeasureString(popup.Message) / 2, Color.White);
                spriteBatch.End();
            }
            graphicsDevice.Present();
        }
    }
}
