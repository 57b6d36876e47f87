/*
 * Shows an exception's text in a windowed game as white text on a black screen. The constructor
 * turns the exception into one string, cutting long lines and stopping once MAX_LINES is passed.
 * Draw then writes that string at (30, 30) every frame, using the font loaded in LoadContent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ProjectGlobals;

namespace BennuGame
{
    public class DebugGame : Game
    {    	
		#region Constants
        const int MAX_CHARS_PER_LINE = 90;
		const int MAX_LINES = 32;
		#endregion
		
		#region Declarations		
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
		private SpriteFont spriteFont;
		private string exceptionStr;        
		#endregion
		
		#region Constructors & Finalizers
        public DebugGame(Exception exception)
            : base()
        {
			this.exceptionStr = "";
			int lineCount = 0;
			// Each source line is cut into 90-character pieces, then the remainder is added, then
			// a blank line follows. Every piece, remainder and blank line counts toward MAX_LINES.
			// For example, a 200-character line adds pieces of 90, 90 and 20 characters plus a
			// blank line, using four of the 32 lines.
			foreach (var exceptionLine in exception.ToString().Split('\n'))
			{				
				string newLine = exceptionLine;
				while (newLine.Length > MAX_CHARS_PER_LINE)
				{
					this.exceptionStr += newLine.Substring(0, MAX_CHARS_PER_LINE) + "\n";
					if (newLine.Length > MAX_CHARS_PER_LINE )
						newLine = newLine.Substring(MAX_CHARS_PER_LINE);
					
					lineCount++;
					// This break only leaves the inner loop; the checks below it then end the
					// outer loop.
					if (lineCount > MAX_LINES) break;
				}			
				
				if (newLine.Length > 0)
				{
					lineCount++;
					if (lineCount > MAX_LINES) break;
						
					this.exceptionStr += newLine + "\n";	
				}
				
				lineCount++;
                if (lineCount > MAX_LINES)
                    break;
				this.exceptionStr += "\n";
			}
			
            graphics = new GraphicsDeviceManager(this);
				
			graphics.PreferredBackBufferWidth = GlobalSettings.SCREEN_RESOLUTION_X; 
            graphics.PreferredBackBufferHeight = GlobalSettings.SCREEN_RESOLUTION_Y;
            // Runs in a window, unlike the full-screen main game.
            graphics.IsFullScreen = false;
			this.IsMouseVisible = true;			
        }
		#endregion

		#region Inherited Methods
        protected override void Initialize()
        {		
            base.Initialize();

            spriteBatch = new SpriteBatch(this.graphics.GraphicsDevice);
			
			foreach (var gameComponent in this.Components)
			{
				gameComponent.Initialize();
			}	
        }

        protected override void LoadContent()
        {
			this.spriteFont = this.Content.Load<SpriteFont>("Content\\Fonts\\CourierNew");
            base.LoadContent();
        }

        protected override void Draw(GameTime gameTime)
        {			
            graphics.GraphicsDevice.Clear(Color.Black);
			base.Draw(gameTime);
            spriteBatch.Begin();
			
			// The whole message is drawn as one string, and its newline characters give the line
			// breaks.
			spriteBatch.DrawString(spriteFont, this.exceptionStr, new Vector2(30, 30), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
			
			spriteBatch.End();
        }
		#endregion
    }
}
