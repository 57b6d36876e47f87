/*
 * Builds a score popup for a named move that stays fixed on screen, with the multiplier and the
 * signed total in its label. The font grows with the size of that total.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.Data;

namespace BennuGameObjects.GUI.Points
{
	public class MoveScoreTextFrame : ScoreTextFrame
	{		
		public const int DISPLAY_TIME = 1000;
		
		private string moveName;
		public string MoveName
		{
			get { return moveName; }
		}

		/// <summary>
		/// For move "Flip", 30 points and multiplier 2, the label is "Flip x2 +60". A multiplier of
		/// 1 leaves out the "x" part, and a negative total carries its own minus sign.
		/// </summary>
		public MoveScoreTextFrame(SceneManager newSceneManager, GamePlayer newOwnerPlayer, int newPoints, int newMultiplier, string newMoveName) : base (newSceneManager, newOwnerPlayer, Vector2.Zero, newMoveName + " " + (newMultiplier != 1 ? "x" + newMultiplier + " " : "") + (newPoints > 0 ? "+" : "") + (newPoints * newMultiplier), DISPLAY_TIME)
		{
			moveName = newMoveName;
			
			// The thresholds apply to the multiplied total. With 60, the absolute value is over 50
			// but not over 250, so the scale is 0.85.
			newPoints = newPoints * newMultiplier;
			if (Math.Abs(newPoints) > 250)
			{
				this.fontScale = 1F;
			}
			else if (Math.Abs(newPoints) > 50)
			{
				this.fontScale = 0.85F;
			}
			else
			{
				this.fontScale = 0.75F;
			}
		
			this.isFixed = true;
		}	
	}
}
