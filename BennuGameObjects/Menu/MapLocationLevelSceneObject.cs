/*
 * Marks one level on the level-selection map, linked to its parent map location. AddToScene places
 * it in a row using its id and the parent's index among the map's locations. Draw fades a frame
 * piece in or out, draws a selection sprite while hovered, and pulses the scale of levels not yet
 * completed. GetIdForDirection turns a direction into the id of the next item to select, and
 * GetIdOwner marks the object whose id matches as hovered.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics;
using FarseerXNAGame.Scene;

namespace BennuGameObjects.Menu
{
	public class MapLocationLevelSceneObject : TexturedEditableSceneObject, DirectionGuiSceneObject
	{
		public enum FadingState { FadingIn, FadingOut, Normal };

		const float FADING_SPEED = 12.0f;

		private MapLocationSceneObject mapLocationSceneObject;
		private MapLocationLevelSceneObject.FadingState fadingState;
		private int id;
		private int levelIndex;
		private bool isCompleted;
		private bool scaleIncreasing;

		public int Id { get { return id; } }
		public bool IsCompleted { get { return isCompleted; } }

		public MapLocationLevelSceneObject.FadingState CurrentFadingState 
		{
			get { return fadingState; }
			set { fadingState = value; }
		}

		public MapLocationLevelSceneObject(SceneManager newSceneManager, MapLocationSceneObject newMapLocationSceneObject,
										   int newId, int newLevelIndex, bool newIsCompleted) :
			base(newSceneManager, "Content\\Textures\\MainMenu\\LevelSelection\\Level" + (newLevelIndex + 1), ScreenLayer.Front)
		{
			mapLocationSceneObject = newMapLocationSceneObject;
			id = newId;
			levelIndex = newLevelIndex;
			isCompleted = newIsCompleted;
			fadingState = FadingState.Normal;
			this.hovering = false;

			if (isCompleted)
			{
				// Completed levels are drawn with a gray tint.
				this.tintColor = new Color(192, 192, 192);
			}

			//MAKE SURE IS ALWAYS A TINT COLOR WITH ALPHA = ZERO AT START
			this.tintColor.A = Byte.MinValue;
			// The body gets its position only in AddToScene.
			this.body = CreateBody();
		}

		protected override Body CreateBody()
		{
			Body newBody = BodyFactory.Instance.CreateCircleBody(this.sceneManager.PhysicsSimulator, 24.0f, 1.0f);
			// A static circle of radius 24 keeps the marker fixed in the simulation.
			newBody.IsStatic = true;
			GeomFactory.Instance.CreateCircleGeom(newBody, 24.0f, 16);
			return newBody;
		}

		public override void AddToScene()
		{
			base.AddToScene();
			
			int indexOfObject = mapLocationSceneObject.MapSceneObject.LocationObjects.IndexOf(mapLocationSceneObject);
			// X steps from the parent's level-selection position by an id-based offset times
			// (twice the texture origin's Y plus FADING_SPEED). Example: id 52 in the first
			// location with origin Y 16 gives (52 - 51 - 0) × 44 + 28 = 72.
			body.Position = mapLocationSceneObject.AbsLevelSelPos + new Vector2((id - 51 - 12 * indexOfObject) * (this.textureOrigin.Y * 2.0f + FADING_SPEED) + 28.0f,
																				this.textureOrigin.Y + 46.0f);

			// Completed levels are staggered 16 units down for even ids and 16 units up for odd
			// ids.
			if (this.isCompleted)
			{
				if (id % 2 == 0)
				{
					body.Position += new Vector2(0.0f, 16.0f);
				}
				else
				{
					body.Position += new Vector2(0.0f, -16.0f);
				}
			}
		}

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
		{
			if (this.screenLayer == currentScreenLayer)
			{
				// Alpha changes by 12 per Draw on this layer and is clamped to 0–255, so a fade in
				// from 0 reaches 255 on the 22nd call.
				if (this.fadingState == FadingState.FadingIn)
				{
					this.tintColor.A = (Byte)Math.Min(255.0f, tintColor.A + FADING_SPEED);
				}
				else if (this.fadingState == FadingState.FadingOut)
				{
					this.tintColor.A = (Byte)Math.Max(0.0f, tintColor.A - FADING_SPEED);
				}

				// The first level gets the start piece. The last level gets an end piece chosen by
				// whether the level count is even, and the others alternate top and bottom pieces
				// by index parity. Each piece is offset by the bottom piece's width per index.
				if (this.levelIndex == 0) //IS FIRST
				{
					spriteBatch.Draw(sceneManager.TextureCache["LevelFrameStart"], this.mapLocationSceneObject.AbsLevelSelPos + new Vector2(0.0f, 33.0f) - sceneManager.ScreenOffset, tintColor);
				}
				else if (this.levelIndex == this.mapLocationSceneObject.LevelObjects.Count - 1) //IS LAST
				{
					//HAVE TO CHECK IF LAST IS ON FIRST PART (BIG STRETCHED ON FIRST SIDE) OR ON SECOND PART (BIG STRETCHED ON SECOND SIDE)
					if (this.mapLocationSceneObject.LevelObjects.Count % 2 == 0) //IS ON FIRST PART
					{
						spriteBatch.Draw(sceneManager.TextureCache["LevelFrameEndTop"], this.mapLocationSceneObject.AbsLevelSelPos + new Vector2(
										 sceneManager.TextureCache["LevelFrameBottom"].Width * (this.mapLocationSceneObject.LevelObjects.Count - 1) + 6, 33.0f) - sceneManager.ScreenOffset, tintColor);
					}
					else //IS ON SECOND PART
					{
						spriteBatch.Draw(sceneManager.TextureCache["LevelFrameEndBottom"], this.mapLocationSceneObject.AbsLevelSelPos + new Vector2(
										 sceneManager.TextureCache["LevelFrameBottom"].Width*(this.mapLocationSceneObject.LevelObjects.Count - 1) + 6, 33.0f) - sceneManager.ScreenOffset, tintColor);
					}
				}
				else //IS ITERATOR
				{
					if (this.levelIndex % 2 == 0) //IS ON FIRST PART
					{
						spriteBatch.Draw(sceneManager.TextureCache["LevelFrameTop"], this.mapLocationSceneObject.AbsLevelSelPos + new Vector2(
										 sceneManager.TextureCache["LevelFrameBottom"].Width * this.levelIndex + 6, 30.0f) - sceneManager.ScreenOffset, tintColor);
					}
					else //IS ON SECOND PART
					{
						spriteBatch.Draw(sceneManager.TextureCache["LevelFrameBottom"], this.mapLocationSceneObject.AbsLevelSelPos + new Vector2(
										 sceneManager.TextureCache["LevelFrameBottom"].Width * this.levelIndex + 6, 30.0f) - sceneManager.ScreenOffset, tintColor);
					}
				}

				if (hovering)
				{
					// The selection sprite is snapped to whole pixels in screen space.
					spriteBatch.Draw(sceneManager.TextureCache["Selection"], FarseerGames.FarseerXNAGame.Globals.ToIntVector(body.Position
                                     - sceneManager.ScreenOffset) + new Vector2(-17.0f, FADING_SPEED), tintColor);
				}
			}

			base.Draw(spriteBatch, currentScreenLayer, gameTime);

			// Unfinished levels pulse between scale 0.95 and 1.05 in steps of 0.005 per Draw call,
			// reversing once a bound is reached.
			if (!this.isCompleted)
			{
				if (this.scaleIncreasing)
				{
					if (this.body.Scale < 1.05f)
					{
						this.body.Scale += 0.005f;
					}
					else
					{
						this.scaleIncreasing = !this.scaleIncreasing;
					}
				}
				else
				{
					if (this.body.Scale > 0.95f)
					{
						this.body.Scale -= 0.005f;
					}
					else
					{
						this.scaleIncreasing = !this.scaleIncreasing;
					}
				}
			}
		}

		public override void MouseOver(Vector2 mousePos)
		{
			base.MouseOver(mousePos);
			// Hovering a level asks the parent location to start fading in.
			this.mapLocationSceneObject.ChangeFadeState(MapLocationLevelSceneObject.FadingState.FadingIn);
		}

		public override void MouseOut(Vector2 mousePos)
		{
			base.MouseOut(mousePos);
			this.mapLocationSceneObject.CheckForLevelSelected();
		}

		public int GetIdForDirection(FarseerXNAGame.Scene.Direction direction)
		{
			MapLocationSceneObject mlso;
			int indexOfMapLocationObject;
			// Hover is cleared for every direction, including the default; GetIdOwner sets it on
			// the object whose id matches.
			this.hovering = false;

			switch (direction)
			{
				case Direction.Left:
					// Left and Right expect neighbouring levels in the parent's list to have
					// consecutive ids. At the first level Left returns 600, and at the last level
					// Right returns this id, so the selection stays put.
					if (this.mapLocationSceneObject.LevelObjects.IndexOf(this) > 0)
					{
						return id - 1;
					}
					else
					{
						return 600;
					}

				case Direction.Right:
					if(this.mapLocationSceneObject.LevelObjects.IndexOf(this) < this.mapLocationSceneObject.LevelObjects.Count - 1)
					{
						return id + 1;
					}
					else
					{
						return id;
					}

				case Direction.Up:
					// Up moves to the next location in the map's list, fading it in and returning
					// the level id that location picks; past the last location it returns 1.
					indexOfMapLocationObject = this.mapLocationSceneObject.MapSceneObject.LocationObjects.IndexOf(this.mapLocationSceneObject);
					if (indexOfMapLocationObject < this.mapLocationSceneObject.MapSceneObject.LocationObjects.Count - 1)
					{
						mlso = this.mapLocationSceneObject.MapSceneObject.LocationObjects[indexOfMapLocationObject + 1];
						mlso.ChangeFadeState(MapLocationLevelSceneObject.FadingState.FadingIn);
						return mlso.GetLevelIdToJumpTo();
					}
					else
					{
						return 1;
					}

				case Direction.Down:
					// Down does the same with the previous location; at the first location it
					// returns this id.
					indexOfMapLocationObject = this.mapLocationSceneObject.MapSceneObject.LocationObjects.IndexOf(this.mapLocationSceneObject);
					if (indexOfMapLocationObject > 0)
					{
						mlso = this.mapLocationSceneObject.MapSceneObject.LocationObjects[indexOfMapLocationObject - 1];
						mlso.ChangeFadeState(MapLocationLevelSceneObject.FadingState.FadingIn);
						return mlso.GetLevelIdToJumpTo();
					}
					else
					{
						return id;
					}

				default:
					return -1; //invalid...
			}
		}

		public SceneObject GetIdOwner(int idToSearch)
		{
			// A match also sets hovering, which makes Draw show the selection sprite; any other id
			// returns null and changes nothing.
			if (idToSearch == id)
			{
				this.hovering = true;
				return this;
			}

			return null;
		}
	}
}
