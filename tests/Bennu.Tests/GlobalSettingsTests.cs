using Microsoft.Xna.Framework;
using ProjectGlobals;
using Xunit;

namespace Bennu.Tests
{
    public class GlobalSettingsTests
    {
        [Fact]
        public void ScreenScaleShrinksTheScissorRectangleAndMatricesAroundTheCentre()
        {
            var settings = new GlobalSettings();
            settings.Scale = 0.5f;
            settings.Zoom = 0.1f;
            settings.RecalculateScaleObjects();

            // Half of 800x600 is 400x300 from (200,150); the rectangle sits one pixel inside that.
            Assert.Equal(new Rectangle(201, 151, 398, 298), settings.ScissorRectangle);
            // The centre stays put; a corner moves in by the scale, less the zoom for the screen matrix.
            Assert.Equal(new Vector2(400, 300), Vector2.Transform(new Vector2(400, 300), settings.ScreenMatrix));
            // Factor 0.5 - 0.1 = 0.4: 400 - 160 = 240, 300 - 120 = 180.
            Assert.Equal(new Vector2(240, 180), Vector2.Transform(Vector2.Zero, settings.ScreenMatrix));
            Assert.Equal(new Vector2(200, 150), Vector2.Transform(Vector2.Zero, settings.ZoomScreenMatrix));
        }
    }
}
