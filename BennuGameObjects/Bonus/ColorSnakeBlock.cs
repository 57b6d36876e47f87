/*
 * Represents a colored rectangular physics block. The constructor stores size and color, then
 * FinalizeBody places a body that CreateBody shapes from that size, and Draw renders one texture
 * tinted by the block's color and scaled to the block width.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame;

namespace BennuGameObjects.Bonus
{
	public class ColorSnakeBlock : TexturedEditableSceneObject
	{
		private Vector2 contactNormal;
		private float width;
		private float height;
		private GameColor color;

		public GameColor GameColor { get { return this.color; } }

		public Vector2 ContactNormal
		{
			get { return this.contactNormal; }
			set { this.contactNormal = value; }
		}

		public float Width { get { return this.width; } }
		public float Height { get { return this.height; } }

		public ColorSnakeBlock(SceneManager newSceneManager, Vector2 newPosition, float newWidth, float newHeight, GameColor newColor) :
			base(newSceneManager, "Content\\Textures\\blueSnake", ScreenLayer.Middle)
		{
			this.contactNormal = Vector2.Zero;
			this.width = newWidth;
			this.height = newHeight;
			this.color = newColor;

			// Width and height are stored before this call because CreateBody sizes both the body
			// and its rectangle geometry from them.
			this.FinalizeBody(newPosition);
		}

		protected override Body CreateBody()
		{
			Body newBody = BodyFactory.Instance.CreateRectangleBody(this.width, this.height, 0.2f);
			Geom geom = GeomFactory.Instance.CreateRectangleGeom(newBody, this.width, this.height);
			geom.FrictionCoefficient = 1.0f;
			return newBody;
		}

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
		{
			if (currentScreenLayer != this.screenLayer)
			{
				return;
			}

			// Origin (8, 8) and scale width / 16 treat the texture as 16 units across, rotating
			// about its centre, so a block 32 wide is drawn at scale 2. Height plays no part in
			// the scale, so the sprite keeps the texture's proportions.
			spriteBatch.Draw(this.Texture, this.body.Position, null, Globals.TranslateGameColor(this.color), this.body.Rotation, new Vector2(8.0f, 8.0f),
							 this.width / 16.0f, SpriteEffects.None, 0.0f);
		}
	}
}
