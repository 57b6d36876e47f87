/*
 * Plays a queue of text frames one after another. Only the front frame is drawn, and once it
 * reports Hidden, Update moves it to a used list, starts the next and counts it in FramesShown.
 * Setting State to Showing puts the used frames back in front of the remaining ones and restarts
 * from the first, so the sequence can replay. At least one frame is needed, because it starts
 * textFrames[0].
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;
using ProjectGlobals;

namespace BennuGameObjects.GUI
{
	public class TextFrameSequence : SceneObject
	{
		public enum CurrentState { Stopped, Showing };

		public event NoArgsEvent OnDisplayTextSequence;
		public event NoArgsEvent OnHideTextSequence;

		private List<TextFrame> textFrames;
		private List<TextFrame> usedTextFrames;
		private TextFrameSequence.CurrentState currentState;
		private Vector2 position;
		private int framesShown;

		public override Vector2 Position
		{
			get { return position; }
			set { position = value; }
		}

		public TextFrameSequence.CurrentState State
		{
			get { return this.currentState; }
			set 
			{ 
				this.currentState = value;

				if (this.currentState == TextFrameSequence.CurrentState.Showing)
				{
					if(this.usedTextFrames.Count > 0)
					{
						// Used frames come first and unplayed ones follow, which keeps the
						// original order.
						this.usedTextFrames.AddRange(this.textFrames);
						this.textFrames = this.usedTextFrames;
						this.usedTextFrames = new List<TextFrame>();
					}

					this.framesShown = 0;
					this.textFrames[0].Start();
				}
			}
		}

		public List<TextFrame> TextFrames
		{
			get { return this.textFrames; }
		}

		public int FramesShown 
		{ 
			get { return framesShown; }
			set { framesShown = value; }
		}

		public TextFrameSequence(SceneManager newSceneManager, Vector2 newPosition) :
			base(newSceneManager)
		{
			this.position = newPosition;
			this.textFrames = new List<TextFrame>();
			this.usedTextFrames = new List<TextFrame>();
			this.currentState = TextFrameSequence.CurrentState.Stopped;
			this.screenLayer = ScreenLayer.Top;
		}

		public void AddTextFrame(TextFrame textFrame)
		{
			// Frame positions are relative to the sequence and become absolute here; moving the
			// sequence later does not move frames already added.
			textFrame.Position += this.position;

			// Only handlers subscribed to the sequence before a frame is added get attached to
			// that frame.
			if (OnDisplayTextSequence != null)
			{
				textFrame.OnDisplay += OnDisplayTextSequence;
			}

			if (OnHideTextSequence != null)
			{
				textFrame.OnHide += OnHideTextSequence;
			}

			this.textFrames.Add(textFrame);
		}

		public override void Update(GameTime gameTime)
		{
			if (this.currentState == TextFrameSequence.CurrentState.Showing && textFrames.Count > 0 &&
                textFrames[0].State == Frame.CurrentState.Hidden)
			{
				usedTextFrames.Add(textFrames[0]);
				textFrames.RemoveAt(0);

				if (textFrames.Count > 0)
				{
					textFrames[0].Start();
				}

				framesShown++;
			}
			
			// All queued frames are updated, even while Stopped; frames already moved to the used
			// list are not.
			foreach (TextFrame textFrame in this.textFrames)
			{
				textFrame.Update(gameTime);
			}
		}

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
		{
			if (screenLayer != currentScreenLayer || this.currentState != TextFrameSequence.CurrentState.Showing)
			{
				return;
			}

			if (textFrames.Count > 0)
			{
				textFrames[0].Draw(spriteBatch, currentScreenLayer, gameTime);
			}
		}

	}
}
