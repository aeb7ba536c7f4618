using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Core;
using SpellCaster.Rendering;

namespace SpellCaster.UI;

/// <summary>
/// Main menu over the slowly orbiting hall that SpellGame draws behind it: New Game, Continue
/// (only with a saved wave above 1, showing that wave) and Quit.
/// </summary>
public class MainMenu : MenuScreen
{
    public enum Result { None, NewGame, Continue, Quit }

    public MainMenu(GraphicsDevice gd, SpriteFont font) : base(gd, font) { }

    public Result Update(InputManager input, AudioSystem audio, bool hasContinue)
    {
        var items = Items(hasContinue);
        int chosen = Navigate(input, audio, items.Length);
        return chosen < 0 ? Result.None : items[chosen];
    }

    private static Result[] Items(bool hasContinue) => hasContinue
        ? new[] { Result.NewGame, Result.Continue, Result.Quit }
        : new[] { Result.NewGame, Result.Quit };

    public void Draw(SpriteBatch sb, bool hasContinue, int wave)
    {
        int W = PixelRenderer.Width, H = PixelRenderer.Height;
        sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);
        // Darken the hall so the text reads.
        sb.Draw(Pixel, new Rectangle(0, 0, W, H), new Color(10, 13, 9) * 0.4f);

        DrawCentered(sb, Font, "SPELLCASTER", 28, 4, new Color(244, 226, 150));
        sb.Draw(Pixel, new Rectangle(W / 2 - 70, 80, 140, 1), new Color(180, 160, 100));
        DrawCentered(sb, Font, "V E R D A N T   H A L L", 88, 1f, new Color(170, 200, 130));

        var labels = hasContinue
            ? new[] { "NEW GAME", $"CONTINUE - WAVE {wave}", "QUIT" }
            : new[] { "NEW GAME", "QUIT" };
        DrawRows(sb, labels, 140);

        DrawCentered(sb, Font, "W/S MOVE   ENTER SELECT", H - 20, 1f, new Color(214, 204, 160));
        sb.End();
    }
}
