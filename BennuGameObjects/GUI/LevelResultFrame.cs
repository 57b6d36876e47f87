/*
 * Shows the end-of-level panel as an overlay. Display records whether the player won, picks a
 * headline and starts the frame, and the base frame's state then drives Update and Draw. On a win
 * the panel either grows a collected bird-part texture with a blood spatter behind it, or shows a
 * walking Isis puppet with the points total and the move lines from the scene manager's score
 * display. On a loss it shows a walking Set puppet and the loss reason. While the panel is
 * displaying, a pool of twenty drifting, growing CrazyLine words is kept alive in the background,
 * and the text alpha follows the frame's fade-in and fade-out states.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.Scene;
using BennuGameObjects.Data;
using BennuGameObjects.PuppetTheatre;
using BennuGameObjects.PuppetTheatre.Factories;
using BennuGameObjects.GUI.Points;
using ProjectGlobals;
using MercuryParticleEngine;

namespace BennuGameObjects.GUI
{
	public class LevelResultFrame : Frame
	{
		public Color TextColor
		{
			get { return this.textColor; }
			set { this.textColor = value; }
		}

		/// <summary>
		/// The puppet walks between these X bounds, and Update restarts its happy motion with
		/// different flags when it reaches either one.
		/// </summary>
		const float MAX_PUPPET_POSITION_X = 490.0f;
		const float MIN_PUPPET_POSITION_X = 210.0f;

		SetPuppetFactory setPuppetFactory;
		IsisPuppetFactory isisPuppetFactory;
		Puppet setPuppet;
		Puppet isisPuppet;

		ScoreDisplay scoreDisplay;

		Vector2 initialIsisPos;
		Vector2 initialSetPos;

		/// <summary>
		/// Headline pools: Display picks one entry at random only when no bird part or unlocked
		/// zone takes precedence.
		/// </summary>
		List<string> winLines;
		List<string> loseLines;
		string displayLine;
		string lossReason;
		Color textColor;
		/// <summary>
		/// Set in Display; Update and Draw use it to choose the win or lose branch and the word
		/// pool.
		/// </summary>
		bool playerWon;
		Texture2D birdPartTexture;
		Vector2 birdPartTextureOrigin;
		float birdPartScale;
		/// <summary>
		/// Enlarging lasts until birdPartScale reaches 1.0; in Displaying the blood spatter is also
		/// drawn behind the part.
		/// </summary>
		BirdPartDisplayState birdPartDisplayState;
		enum BirdPartDisplayState { Enlarging, Displaying }
		Texture2D bloodSpatterTexture;
		Vector2 bloodSpatterTextureOrigin;

		/// <summary>
		/// Live background words, one list per outcome; Update refills the active list to twenty
		/// entries on each Displaying frame.
		/// </summary>
		List<CrazyLine> crazyWinLines;
		List<CrazyLine> crazyLoseLines;
		List<string> crazyWinLineStrings;
		List<string> crazyLoseLineStrings;
		/// <summary>
		/// A single background word that drifts, spins and grows from almost nothing until its
		/// scale passes 3.0, then marks itself expired so the frame removes it.
		/// </summary>
		class CrazyLine
		{
			public bool expired;
			string line;
			Color textColor;
			Vector2 position;
			Vector2 direction;
			float rotation;
			float rotationIncrease;
			float scale;
			float scaleIncrease;

			public CrazyLine(string newLine, bool playerWon)
			{
				this.line = newLine;
				if (playerWon)
				{
					// Alpha starts at zero, and Update sets it from the scale on each step.
					this.textColor = new Color(255, 224, 208, 0);
				}
				else
				{
					this.textColor = new Color(148, 16, 16, 0);
				}
				// Random offset in [-res/2, res/2) on each axis around the screen center.
				this.position = Globals.ScreenCenter + new Vector2(GlobalSettings.Instance.Random.Next(GlobalSettings.SCREEN_RESOLUTION_X), GlobalSettings.Instance.Random.Next(GlobalSettings.SCREEN_RESOLUTION_Y))
					- new Vector2(GlobalSettings.SCREEN_RESOLUTION_X, GlobalSettings.SCREEN_RESOLUTION_Y) / 2.0f;
				// Next(5) minus 2.5 yields -2.5, -1.5, -0.5, 0.5 or 1.5 per axis, so a word never
				// stands still on either axis.
				this.direction = new Vector2((float)GlobalSettings.Instance.Random.Next(5) - 2.5f, (float)GlobalSettings.Instance.Random.Next(5) - 2.5f);
				this.rotation = 0.0f;
				this.scale = 0.01f;
				// Per-step spin between -0.05 and 0.04 radians.
				this.rotationIncrease = (GlobalSettings.Instance.Random.Next(10) - 5) / 100.0f;
				// Growth of 0.0125 to 0.0375 per step, so a word lives roughly 80 to 240 updates
				// before its scale passes 3.0.
				this.scaleIncrease = ((float)GlobalSettings.Instance.Random.NextDouble() + 0.5f) / 40.0f;
				this.expired = false;
			}

			public void Update()
			{
				this.position.X += this.direction.X;
				this.position.Y += this.direction.Y;

				this.rotation += this.rotationIncrease;

				this.scale += this.scaleIncrease;
				// Alpha ramps up with scale until 2.5, then falls back to zero at 3.0; for
				// example, scale 1.25 gives 127 and scale 2.75 also gives 127.
				if (this.scale > 3.0f)
				{
					this.expired = true;
				}
				else if (this.scale < 2.5f)
				{
					this.textColor.A = (byte)(this.scale * 255 / 2.5f);
				}
				else
				{
					this.textColor.A = (byte)(255 * (3.0f - this.scale) / 0.5f);
				}
			}

			public void Draw(SpriteBatch spriteBatch)
			{
				spriteBatch.DrawString(GameData.Fonts["Canaith"], this.line, this.position, this.textColor, this.rotation, Vector2.Zero, this.scale, SpriteEffects.None, 0.5f);
			}
		}

		const int SIZE_X = 31;
		const int SIZE_Y = 29;

		/// <summary>
		/// Builds both puppets once and preloads the textures; only the puppet that matches the
		/// outcome is later updated and drawn.
		/// </summary>
		public LevelResultFrame(SceneManager newSceneManager)
			: base(newSceneManager, new Vector2(150, 10), SIZE_X, SIZE_Y, 0.0f, 0.0f)
		{
			this.screenLayer = ScreenLayer.Overlay;

			// Set starts ten pixels lower than Isis, and each Y value is restored when its puppet
			// reaches the minimum X bound.
			this.initialSetPos = this.Position + new Vector2(22, 92);
			this.initialIsisPos = this.Position + new Vector2(22, 82);

			this.setPuppetFactory = new SetPuppetFactory();
			this.setPuppet = setPuppetFactory.CreatePuppet(sceneManager);
			this.setPuppetFactory.SetTextureProperties(this.setPuppet, ScreenLayer.Overlay, ScreenLayer.Overlay, 0.5f, true);
			this.setPuppet.Resize(-0.4f);
			this.setPuppet.Position = this.initialSetPos;

			this.isisPuppetFactory = new IsisPuppetFactory();
			this.isisPuppet = this.isisPuppetFactory.CreatePuppet(sceneManager);
			this.isisPuppetFactory.SetTextureProperties(this.isisPuppet, ScreenLayer.Overlay, ScreenLayer.Overlay, 0.5f, true);
			this.isisPuppet.Resize(-0.4f);
			this.isisPuppet.Position = this.initialIsisPos;

			// Alpha starts at zero so the fade-in state can raise it.
			this.textColor = new Color(255, 224, 208, 0);

			this.winLines = new List<string>()
			{
				"Japan!",
				"You... now with 87% more win!",
				"Are you cheating? Show me how!",
				"All your blocks are\nbelong to us.",
				"May Ra bestow you with...\nsomething.",
				"It was nice of you to let\nyour little brother have a go.",
				"It's good to see you can\nstop sucking for a while.",
				"I knew this level was too easy.",
				"Your life just peaked.",
				"You must be feeling elated.\nBuy Bennu merchandise!",
				"Would you like fries\nwith your McWin?",
				"May this victory be one\nof many. Or two at least.",
				"This is just a dream.\nIn real life you lost.",
				"rite now im at the beach\nso i cant cheer u - Isis"
			};

			this.loseLines = new List<string>()
			{
				"Darkness! Evil!",
				"The last guy played much better.",
				"YOU WIN... just kidding, you lose.",
				"You lose. Press Retry to lose again.",
				"It's not your fault,\nyou're a victim of society.",
				"I'm sure there's something\nyou're good at.",
				"You really should get out more.",
				"You had a long life,\nfor a decapitated bird head.",
				"I could let you go... But that\nwouldn't bring back my parents.",
				"Look on my works, ye Mighty,\nand despair!",
				"I do admire your persistency.\nSeriously.",
				"Everybody fails. You're just\nbetter at it than most.",
				"There's a tutorial, you know?",
				"This is just a dream.\nIn real life you won.",
				"Walk like an egyptian...\noh right, you can't.",
				"Who's next? Bueller... Bueller...\nBueller..."
			};

			this.crazyWinLineStrings = new List<string>()
			{
				"Positive thoughts",
				"Success",
				"Winner",
				"Victory",
				"Triumph",
				"Satisfaction",
				"Happiness",
				"Joy",
				"Good vibrations"
			};

			this.crazyLoseLineStrings = new List<string>()
			{
				"Negative thoughts",
				"This mortal coil",
				"Sadness",
				"Frustration",
				"Defeat",
				"Sorrow",
				"Darkness",
				"Evil",
				"Epic fail"
			};

			this.crazyWinLines = new List<CrazyLine>();
			this.crazyLoseLines = new List<CrazyLine>();

			// The count check lets this run with no current player; the extra lose line is added
			// only when the first player is on Normal difficulty.
			if (GameData.CurrentPlayers.Count > 0)
			{
				if (GameData.CurrentPlayers[0].CurrentDifficulty == Difficulty.Normal)
				{
					this.loseLines.Add("Have you tried easy mode?\nOh, there isn't an easier mode.");
				}
			}

			// Preloads a texture for each map location that has a bird part into the shared cache,
			// keyed by "BirdPart" plus the part name, and loads each name only once even across
			// several frames.
			foreach (MapLocation mapLocation in GameData.MapLocations)
			{
				if ((mapLocation.BirdPart != null) && !sceneManager.TextureCache.ContainsKey("BirdPart" + mapLocation.BirdPart))
				{
					sceneManager.TextureCache["BirdPart" + mapLocation.BirdPart] = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\MainMenu\BennuParts\" + mapLocation.BirdPart);
				}
			}
			// The spatter is cached the same way, and its origin is set to its center so it can be
			// drawn around the same screen point as the bird part.
			if (!sceneManager.TextureCache.ContainsKey("BloodSpatter"))
			{
				sceneManager.TextureCache["BloodSpatter"] = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\MainMenu\BennuParts\BloodSpatter");
			}
			this.bloodSpatterTexture = sceneManager.TextureCache["BloodSpatter"];
			this.bloodSpatterTextureOrigin = new Vector2(this.bloodSpatterTexture.Width, this.bloodSpatterTexture.Height) / 2.0f;
		}

		/// <summary>
		/// Must be called before the frame is shown, because it sets the outcome, headline, loss
		/// reason and, on a win, the score display that Draw reads; it ends by starting the base
		/// frame.
		/// </summary>
		public void Display(bool newPlayerWon, string newLossReason)
		{
			this.playerWon = newPlayerWon;
			if (this.playerWon)
			{
				// A non-negative CompletedWorld means a world was just finished, so that map
				// location's bird part is loaded; the value is reset to -1 so the part is
				// announced only once.
				if (GameData.CurrentPlayers[0].CompletedWorld >= 0)
				{
					this.birdPartTexture = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\MainMenu\BennuParts\" + GameData.MapLocations[GameData.CurrentPlayers[0].CurrentMapLocation].BirdPart);
					this.birdPartTextureOrigin = new Vector2(this.birdPartTexture.Width, this.birdPartTexture.Height) / 2.0f;
					this.displayLine = "You got a Bennu part!";
					GameData.CurrentPlayers[0].CompletedWorld = -1;
					this.birdPartScale = 0.0f;
					this.birdPartDisplayState = BirdPartDisplayState.Enlarging;
				}
				else if (GameData.CurrentPlayers[0].WorldUnblocked >= 0)
				{
					this.displayLine = "You unlocked a new zone!";
				}
				else
				{
					this.isisPuppetFactory.StartHappyMotion(this.isisPuppet, true, false);
					this.displayLine = this.winLines[GlobalSettings.Instance.Random.Next(this.winLines.Count)];
				}
				// Read only on a win; Draw uses it for the move lines in the branch without a bird
				// part.
				this.scoreDisplay = ((BennuSceneManager)sceneManager).PointsDisplay;
			}
			else
			{
				this.setPuppetFactory.StartHappyMotion(this.setPuppet, true, false);
				this.displayLine = this.loseLines[GlobalSettings.Instance.Random.Next(this.loseLines.Count)];
			}
			this.lossReason = newLossReason;
			this.Start();
		}

		/// <summary>
		/// Background words are drawn whenever the overlay layer is rendered and the frame is not
		/// hidden, before the check that returns early for other layers.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
		{
			base.Draw(spriteBatch, currentScreenLayer, gameTime);

			if (currentScreenLayer == ScreenLayer.Overlay && this.currentState != CurrentState.Hidden)
			{
				List<CrazyLine> crazyLines;
				if (this.playerWon)
				{
					crazyLines = this.crazyWinLines;
				}
				else
				{
					crazyLines = this.crazyLoseLines;
				}
				foreach (CrazyLine crazyLine in crazyLines)
				{
					crazyLine.Draw(spriteBatch);
				}
			}

			if (this.screenLayer != currentScreenLayer || this.currentState == CurrentState.Hidden)
			{
				return;
			}

			// The headline is drawn 22 pixels inside the frame's top-left corner at 1.4 scale.
			spriteBatch.DrawString(GameData.Fonts["Canaith"], this.displayLine, this.position + new Vector2(22, 22), this.textColor, 0.0f, Vector2.Zero, 1.4f, SpriteEffects.None, 0.7f);
			if (this.playerWon)
			{
				if (this.birdPartTexture != null)
				{
					// Both textures are centered on the fixed screen point (380, 275).
					spriteBatch.Draw(this.birdPartTexture, new Vector2(380.0f, 275.0f), null, Color.White, 0.0f, this.birdPartTextureOrigin * this.birdPartScale, this.birdPartScale, SpriteEffects.None, 0.7f);
					if (this.birdPartDisplayState == BirdPartDisplayState.Displaying)
					{
						spriteBatch.Draw(this.bloodSpatterTexture, new Vector2(380.0f, 275.0f), null, Color.White, 0.0f, this.bloodSpatterTextureOrigin, 1.0f, SpriteEffects.None, 0.6f);
					}
				}
				else
				{
					this.isisPuppet.Draw(spriteBatch, this.screenLayer, gameTime);

					// The shown total adds the level's running points to the player's banked
					// points.
					GamePlayer player = GameData.CurrentPlayers[0];
					spriteBatch.DrawString(GameData.Fonts["Canaith"], "Points: " + (player.Points + player.ScoreManager.CurrentLevelPoints),
						this.position + new Vector2(22, (this.sizeY - 2) * 16f - 6), this.textColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.7f);
					// Move lines stack upward 18 pixels apart from near the bottom of the frame;
					// if sizeY is 29, the first sits at Y offset (29-2)*16-2 = 430 and the second
					// at 412.
					for (int x = 0; x < this.scoreDisplay.MovesTextFrames.Count; x++)
					{
						spriteBatch.DrawString(GameData.Fonts["Canaith"], this.scoreDisplay.MovesTextFrames[x].TextLines[0],
							this.position + new Vector2(252, (this.sizeY - 2) * 16f - 2 - 18 * x), this.textColor, 0.0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0.7f);
					}
				}
			}
			else
			{
				this.setPuppet.Draw(spriteBatch, this.screenLayer, gameTime);

				// The loss reason is placed at Y offset 20*21 = 420 below the frame's top.
				spriteBatch.DrawString(GameData.Fonts["Canaith"], this.lossReason,
					this.position + new Vector2(22, 20 * 21f), this.textColor, 0.0f, Vector2.Zero, 1.4f, SpriteEffects.None, 0.7f);
				spriteBatch.DrawString(GameData.Fonts["Canaith"], this.lossReason,
					this.position + new Vector2(24, 20 * 21f + 1), Color.DarkRed, 0.0f, Vector2.Zero, 1.405f, SpriteEffects.None, 0.71f); // shadow
			}
		}

		/// <summary>
		/// The fade states here change only the text alpha, clamped to 0..255; the puppets, the
		/// bird part and the background words animate here only in the Displaying state.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			switch (this.currentState)
			{
				case CurrentState.FadingIn:
					this.textColor = new Color(this.textColor.R, this.textColor.G, this.textColor.B, (byte)Math.Min(
						this.textColor.A + this.fadeSpeedIn, 255.0f));
					break;
				case CurrentState.Displaying:
					// Forces full opacity, whatever value the fade-in left.
					this.textColor.A = 255;
					List<CrazyLine> crazyLines;
					List<string> crazyLineStrings;
					if (this.playerWon)
					{
						if (this.birdPartTexture != null)
						{
							if (this.birdPartDisplayState == BirdPartDisplayState.Enlarging)
							{
								// Grows by 0.02 per update, so it reaches 1.0 after 50 updates,
								// then clamps there and switches to Displaying.
								this.birdPartScale += 0.02f;
								if (this.birdPartScale >= 1.0f)
								{
									this.birdPartScale = 1.0f;
									this.birdPartDisplayState = BirdPartDisplayState.Displaying;
								}
							}
						}
						else
						{
							// At either bound the walk is stopped and the happy motion is
							// restarted with the other first flag; at the lower bound the Y is
							// also snapped back to its starting value.
							if (this.isisPuppet.Position.X >= MAX_PUPPET_POSITION_X)
							{
								this.isisPuppetFactory.StopWalkingMotion(this.isisPuppet);
								this.isisPuppetFactory.StartHappyMotion(this.isisPuppet, false, true);
							}
							else if (this.isisPuppet.Position.X <= MIN_PUPPET_POSITION_X)
							{
								this.isisPuppetFactory.StopWalkingMotion(this.isisPuppet);
								this.isisPuppetFactory.StartHappyMotion(this.isisPuppet, true, true);
								this.isisPuppet.Position = new Vector2(this.isisPuppet.Position.X, this.initialIsisPos.Y);
							}
							this.isisPuppet.Update(gameTime);
						}
						crazyLines = this.crazyWinLines;
						crazyLineStrings = this.crazyWinLineStrings;
					}
					else
					{
						// Same bounce handling as the Isis branch, applied to the Set puppet on a
						// loss.
						if (this.setPuppet.Position.X >= MAX_PUPPET_POSITION_X)
						{
							this.setPuppetFactory.StopWalkingMotion(this.setPuppet);
							this.setPuppetFactory.StartHappyMotion(this.setPuppet, false, true);
						}
						else if (this.setPuppet.Position.X <= MIN_PUPPET_POSITION_X)
						{
							this.setPuppetFactory.StopWalkingMotion(this.setPuppet);
							this.setPuppetFactory.StartHappyMotion(this.setPuppet, true, true);
							this.setPuppet.Position = new Vector2(this.setPuppet.Position.X, this.initialSetPos.Y);
						}
						this.setPuppet.Update(gameTime);
						crazyLines = this.crazyLoseLines;
						crazyLineStrings = this.crazyLoseLineStrings;
					}
					// Decrementing x after RemoveAt revisits the index the next word shifted into,
					// so no word misses its update.
					for (int x = 0; x < crazyLines.Count; x++)
					{
						crazyLines[x].Update();
						if (crazyLines[x].expired)
						{
							crazyLines.RemoveAt(x);
							x--;
						}
					}
					// Refilling here keeps the active pool at twenty words after each Displaying
					// update, each new one a random entry from the outcome's word list.
					while (crazyLines.Count < 20)
					{
						crazyLines.Add(new CrazyLine(crazyLineStrings[GlobalSettings.Instance.Random.Next(crazyLineStrings.Count)], this.playerWon));
					}
					break;
				case CurrentState.FadingOut:
					this.textColor = new Color(this.textColor.R, this.textColor.G, this.textColor.B, (byte)Math.Max(
						this.textColor.A - this.fadeSpeedOut, 0.0f));
					break;
			}
		}

		/// <summary>
		/// Disposes both puppets after the base frame and drops their references.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			this.setPuppet.Dispose();
			this.setPuppet = null;
			this.isisPuppet.Dispose();
			this.isisPuppet = null;
		}
	}
}
