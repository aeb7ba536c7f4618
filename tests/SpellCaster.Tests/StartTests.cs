/*
 * Runs a whole game with SPELLCASTER_SHOT pointing at a fresh temporary folder, then checks that
 * five named pictures land there, each 480 by 270 with more than eight distinct colours.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace SpellCaster.Tests;

public class StartTests
{
    [Fact]
    public void ScreenshotMode_WalksThroughTheGameAndSavesFivePictures()
    {
        Harness.NewSaveHome();
        var dir = Directory.CreateTempSubdirectory("spellcaster-shots-").FullName;
        // Clearing this variable in the finally block keeps other tests in the same process out of
        // screenshot mode.
        Environment.SetEnvironmentVariable("SPELLCASTER_SHOT", dir);
        try
        {
            using var game = new SpellGame();
            Harness.Run(game);
            foreach (var name in new[] { "splash_studio.png", "splash_title.png", "menu.png", "garden.png", "hall.png" })
            {
                using var picture = Texture2D.FromFile(game.GraphicsDevice, Path.Combine(dir, name));
                Assert.Equal((480, 270), (picture.Width, picture.Height));
                var pixels = new Color[picture.Width * picture.Height];
                picture.GetData(pixels);
                // More than eight colours rules out a blank or single-fill frame.
                Assert.True(pixels.Distinct().Count() > 8, $"{name} is (nearly) one flat colour");
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("SPELLCASTER_SHOT", null);
        }
    }
}
