/*
 * Scores combo moves for one player. On a level not completed before, ChangeLevel subscribes to
 * the bird's rotation, tail-toggle, head-collision and hippo-grab events and to each building's
 * block-destroyed event, then zeroes every counter. The handlers grow or reset combo counters and
 * pass base points and a multiplier to RegisterMoveScore. RegisterMoveScore adds them to the level
 * total and queues a colored text frame on the scene's points display. LevelHasEnded adds
 * end-of-level bonuses and, like scoring, relies on the scene manager that ChangeLevel sets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerPhysics.Collisions;
using BennuGameObjects.Scene;
using BennuGameObjects.Scene.Blocks;
using BennuGameObjects.PlayerBirdObjects;
using BennuGameObjects.Data;
using ProjectGlobals;

namespace BennuGameObjects.GUI.Points
{
	public class ScoreManager
	{
		private BennuSceneManager sceneManager;
		private GamePlayer gamePlayer;

		private int currentLevelPoints;
		/// <summary>
		/// MinValue in either time means no earlier block counts toward that color combo, and the
		/// timing check is then skipped.
		/// </summary>
		private DateTime lastSameBlockDestroyedTime, lastDiffBlockDestroyedTime;
		private GameColor lastBlockColor;
		private Color positiveColor, negativeColor;

		/// <summary>
		/// Head rotation at the start of the current spin; a revolution is counted each time the
		/// head turns 2π away from it.
		/// </summary>
		private float previousTotalRotation;
		private int revolutions;
		private int beakBlocksDestroyed;
		private int sameColorBlocksDestroyed, diffColorBlocksDestroyed;
		private int sameRopeBlocksDestroyed, noRopeBlocksDestroyed;
		private bool rotatingClockwise;

		public int CurrentLevelPoints
		{
			get { return this.currentLevelPoints; }
			set { this.currentLevelPoints = value; }
		}

		public ScoreManager(GamePlayer newGamePlayer)
		{
			this.gamePlayer = newGamePlayer;
			this.positiveColor = Color.LightYellow;
			this.negativeColor = Color.Maroon;
		}

		private void RegisterMoveScore(int points, int multiplier, string moveName)
		{
			// Normal difficulty halves the base points with integer division before the multiplier
			// is applied, so -500 becomes -250 and 75 becomes 37.
			if (GameData.CurrentPlayers[0].CurrentDifficulty == Difficulty.Normal)
			{
				points = points / 2;
			}

			// The level total never drops below zero: with 100 points, a -250 move leaves 0, not
			// -150. MathHelper.Max works on floats, hence the cast back to int.
			this.currentLevelPoints = (int) MathHelper.Max(this.currentLevelPoints + (points * multiplier), 0);
			MoveScoreTextFrame mstf = new MoveScoreTextFrame(this.sceneManager, this.gamePlayer, points, multiplier, moveName);

			// Zero base points take the negative color.
			if (points > 0)
			{
				mstf.TextColor = this.positiveColor; //texto amarelo
			}
			else
			{
				mstf.TextColor = this.negativeColor; //texto vermelho
			}
				
			this.sceneManager.PointsDisplay.AddMovesTextFrame(mstf);
		}

		public void ChangeLevel(BennuSceneManager newSceneManager, PlayerBird playerBird)
		{
			this.sceneManager = newSceneManager;
			this.gamePlayer.PlayerBird = playerBird;

			// A level already completed gets no subscriptions and no reset, so replaying it scores
			// nothing and currentLevelPoints keeps its earlier value.
			if (!this.gamePlayer.CompletedCurrentLevelBefore())
			{
				playerBird.OnRotationEvent += new OnRotation(OnPlayerBirdRotation);
				playerBird.OnTailToggleEvent += new OnTailToggle(OnPlayerBirdTailToggle);
				playerBird.Head.Body.Geometries[0].Collision += new FarseerGames.FarseerPhysics.Collisions.Geom.CollisionEventHandler(OnPlayerBirdCollision);
				playerBird.Head.Hippo.OnGrab += new NoArgsEvent(OnHippoGrabbingBird);

				// Every GameBuilding reports to the same handler, which filters by bird.
				foreach (FarseerGames.FarseerXNAGame.Scene.SceneObject sceneObject in this.sceneManager.SceneObjects)
				{
					if (sceneObject is GameBuilding)
					{
						GameBuilding birdBuilding = (GameBuilding) sceneObject;
						birdBuilding.OnBirdDestroyingBlock += new PlayerGameBuildingEvent(OnBirdDestroyingBlock);
					}
				}

				this.currentLevelPoints = 0;
				this.previousTotalRotation = 0.0f;
				this.revolutions = 0;
				this.beakBlocksDestroyed = 0;
				this.sameColorBlocksDestroyed = 0;
				this.diffColorBlocksDestroyed = 0;
				this.sameRopeBlocksDestroyed = 0;
				this.noRopeBlocksDestroyed = 0;
				this.rotatingClockwise = true;
				// None as the last color makes the first destroyed block count as a change of
				// color.
				this.lastBlockColor = GameColor.None;
				this.lastSameBlockDestroyedTime = DateTime.MinValue;
				this.lastDiffBlockDestroyedTime = DateTime.MinValue;
			}
		}

		private void OnPlayerBirdRotation(BirdTail.State state, bool clockwise, float factor)
		{
			PlayerBird playerBird = this.gamePlayer.PlayerBird;

			// A change of spin direction, or a baseline still exactly zero as after ChangeLevel,
			// restarts the spin combo from the current rotation instead of scoring.
			if (playerBird.RotatingClockwise != this.rotatingClockwise || this.previousTotalRotation == 0.0f)
			{
				ResetPlayerBirdRotationCombo();
			}
			else
			{
				float difference = playerBird.Head.Body.TotalRotation - this.previousTotalRotation;
				// Example: baseline 1.0 and total rotation 7.4 give 6.4 ≥ 2π, so revolution 1
				// scores 20. The baseline then moves to 7.4, and the next full turn scores 20 × 2.
				if (difference >= MathHelper.TwoPi || difference <= -MathHelper.TwoPi)
				{
					this.revolutions++;
					RegisterMoveScore(20, this.revolutions, "Heavenly spin");
					this.previousTotalRotation = playerBird.Head.Body.TotalRotation;
				}
			}

			this.rotatingClockwise = playerBird.RotatingClockwise;
		}

		private void OnPlayerBirdTailToggle(BirdTail.State state)
		{
			// This is the only place the two rope counters are cleared.
			ResetSameRopeBlocksCombo();
			ResetNoRopeBlocksCombo();
		}

		private bool OnPlayerBirdCollision(FarseerGames.FarseerPhysics.Collisions.Geom geometry1, FarseerGames.FarseerPhysics.Collisions.Geom geometry2,
									  FarseerGames.FarseerPhysics.Collisions.ContactList contactList)
		{
			// Any contact of the head's first geometry breaks the spin combo; returning true lets
			// the collision itself go on.
			ResetPlayerBirdRotationCombo();
			return true;
		}

		private void OnBirdDestroyingBlock(PlayerBirdGameBuildingEventArgs args)
		{
			// Events from every building arrive here, so blocks destroyed by another bird are
			// ignored.
			if (args.PlayerBird != this.gamePlayer.PlayerBird)
			{
				return;
			}

			BirdHead birdHead = args.PlayerBird.Head;

			//*************************
			//check if is a beaking
			//*************************
			bool hasBeakedInBlock = false;

            FarseerGames.FarseerXNAGame.Scene.SceneObject block = args.Block;
            ContactList contactList = args.ContactList;
            int mostContactVertexIndex = -1;
			float distance;
			float allowedDistanceToGetPoint = 28.0f;
			// With a closest contact, the beak test looks for the head vertex nearest to it.
			// Without one, it compares beak vertices with block vertices instead.
			Contact? c = contactList.GetClosestContact();
			
			//TEST IF COLLIDED A LITTLE BIT AFTER MINIMUM LIMIT
			if (c != null)
			{
				//TRY TO GET VERTEX OF BIRD HEAD THAT COLLIDED
				float closestContactVertexDistance = float.MaxValue;
				for (int i = 0; i < birdHead.Body.Geometries[0].worldVertices.Length; i++)
				{
					Microsoft.Xna.Framework.Vector2 vertex = birdHead.Body.Geometries[0].worldVertices[i];
					distance = (c.Value.Position - vertex).Length();

					if (distance < closestContactVertexDistance)
					{
						closestContactVertexDistance = distance;
						mostContactVertexIndex = i;
					}
				}

				if (mostContactVertexIndex >= 0)
				{
					//COLLIDED IN PARTS OF THE BEAK OR ABOVE THE BEAK (A LITTLE BIT?!?!)
					if (mostContactVertexIndex == 11 || mostContactVertexIndex == 12)
					{
						hasBeakedInBlock = true;
					}
				}
			}
			else //IF NOT, CHECK IF DISTANCE BETWEEN BIRD HEAD BEAK VERTICES AND BLOCK VERTICES IS < 28
			{
				Microsoft.Xna.Framework.Vector2 beakLeftUp, beakRightDown;
				beakLeftUp = birdHead.Body.Geometries[0].worldVertices[11];
				beakRightDown = birdHead.Body.Geometries[0].worldVertices[12];

				foreach (Microsoft.Xna.Framework.Vector2 blockVertex in args.Block.Body.Geometries[0].worldVertices)
				{
					//TESTE COM PONTOS DE CIMA E DE BAIXO DO BICO, DISTANCIA TEM DE SER MENOR QUE 28
					if ((beakLeftUp - blockVertex).Length() < allowedDistanceToGetPoint ||
						(beakRightDown - blockVertex).Length() < allowedDistanceToGetPoint)
					{
						hasBeakedInBlock = true;
						break;
					}
				}
			}

			if (hasBeakedInBlock)
			{
				this.beakBlocksDestroyed++;
				// Consecutive beak hits raise the multiplier to 30, 60, 90 before halving, and any
				// destruction without the beak resets it.
				RegisterMoveScore(/*PONTOS POR*/30, /*FATOR MULTIPLIER*/this.beakBlocksDestroyed, "Beaking Beak");
			}
			else //RESET PLAYER BIRD BEAKING COMBO
			{
				ResetBeakCombo();
			}

			//*************************
			//check if destroyed with ropes
			//*************************
			if (this.gamePlayer.PlayerBird.Tail.CurrentState == BirdTail.State.Created)
			{
				this.sameRopeBlocksDestroyed++;
				if (this.sameRopeBlocksDestroyed > 1)
				{
					RegisterMoveScore(50, this.sameRopeBlocksDestroyed, "Sparing Chains");
				}
			}
			else
			{
				this.noRopeBlocksDestroyed++;
				if (this.noRopeBlocksDestroyed > 1)
				{
					RegisterMoveScore(75, this.noRopeBlocksDestroyed, "Unchained Melody");
				}
			}

			//*************************
			//detect color combos
			//*************************
			this.sameColorBlocksDestroyed++;
			if(this.lastSameBlockDestroyedTime != DateTime.MinValue && this.lastBlockColor == ((Block) block).GameColor)
			{
				TimeSpan elapsedTimeBetweenLastSameColor = DateTime.Now - this.lastSameBlockDestroyedTime;

				if (elapsedTimeBetweenLastSameColor.TotalMilliseconds < 2000)
				{
					RegisterMoveScore(50, this.sameColorBlocksDestroyed, "Symphony of Destruction");
				}
				else
				{
					// After a late repeat the counter is zero, so the next quick repeat scores
					// with multiplier 1.
					this.sameColorBlocksDestroyed = 0;
				}
			}
			this.lastSameBlockDestroyedTime = DateTime.Now;

			// Color-change trace: after the first block, whose previous color is None, the time is
			// kept. A second block of another color within 5000 ms scores 150 × 2, and a third
			// scores 150 × 3.
			this.diffColorBlocksDestroyed++;
			if(this.lastDiffBlockDestroyedTime != DateTime.MinValue && this.lastBlockColor != ((Block) block).GameColor)
			{
				TimeSpan elapsedTimeBetweenLastDiffColor = DateTime.Now - this.lastDiffBlockDestroyedTime;

				if (elapsedTimeBetweenLastDiffColor.TotalMilliseconds < 5000) //5 SEGUNDOS ENTRE COMBOS
				{
					RegisterMoveScore(150, this.diffColorBlocksDestroyed, "Rainbow Flash");
				}
				else
				{
					this.diffColorBlocksDestroyed = 0;
				}
			}
			this.lastDiffBlockDestroyedTime = DateTime.Now;

			// Each block breaks the opposite combo. A repeated color clears the change-of-color
			// counter and time, and a new color clears the same-color ones.
			if (this.lastBlockColor == ((Block) block).GameColor)
			{
				ResetDiffColorBlocksCombo();
			}
			else
			{
				ResetSameColorBlocksCombo();
			}

			this.lastBlockColor = ((Block) block).GameColor;
		}

		private void OnHippoGrabbingBird()
		{
			// This is the only penalty, and the zero clamp still applies.
			RegisterMoveScore(/*PONTOS POR*/-500, /*FATOR MULTIPLIER*/1, "Hippo Help");
		}

		private void ResetBeakCombo()
		{
			this.beakBlocksDestroyed = 0;
		}

		private void ResetPlayerBirdRotationCombo()
		{
			// A spin must now complete a full turn from this rotation to score.
			this.previousTotalRotation = this.gamePlayer.PlayerBird.Head.Body.TotalRotation;
			this.revolutions = 0;
		}
		
		private void ResetSameColorBlocksCombo()
		{
			this.sameColorBlocksDestroyed = 0;
			this.lastSameBlockDestroyedTime = DateTime.MinValue;
		}

		private void ResetDiffColorBlocksCombo()
		{
			this.diffColorBlocksDestroyed = 0;
			this.lastDiffBlockDestroyedTime = DateTime.MinValue;
		}

		private void ResetSameRopeBlocksCombo()
		{
			this.sameRopeBlocksDestroyed = 0;
		}

		private void ResetNoRopeBlocksCombo()
		{
			this.noRopeBlocksDestroyed = 0;
		}

		public void LevelHasEnded(double secondsElapsed, bool playerWon)
		{
			if (playerWon && !this.gamePlayer.CompletedCurrentLevelBefore())
			{
				this.sceneManager.PointsDisplay.MovesTextFrames.Clear(); //LIMPAR MENSAGENS ANTERIORES, SÓ FICA AS DE BONUS E DE SUCESSO

				// A Timeout of -1 skips both time bonuses. With Timeout 120, finishing in 90
				// seconds or less earns 5000, and finishing in 60 or less also earns 10000.
				if (this.sceneManager.Timeout != -1)
				{
					if (secondsElapsed <= this.sceneManager.Timeout * 0.75f)
					{
						RegisterMoveScore(5000, 1, "Speed Freak");
						if (secondsElapsed <= this.sceneManager.Timeout / 2)
						{
							RegisterMoveScore(10000, 1, "Faster than Sound");
						}
					}
				}

				// Winning without a single missed tail grab earns 5000 more.
				if (this.gamePlayer.PlayerBird.Tail.MissedGrabs == 0)
				{
					RegisterMoveScore(5000, 1, "Unbreakable Chains");
				}
			}
		}
	}
}
