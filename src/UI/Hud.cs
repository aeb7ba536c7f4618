using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Combat;
using SpellCaster.Core;
using SpellCaster.Rendering;

namespace SpellCaster.UI;

/// <summary>
/// In-play overlay on the low-res screen: crosshair, health, the five spell slots with their keys
/// and cooldowns, the wave and the golems left (or explore mode), and a notice while the player
/// is down.
/// </summary>
public class Hud
{
    /// <summary>The keys InputManager maps to slots 0..4.</summary>
    private static readonly string[] SlotKeys = { "LMB", "RMB", "Q", "E", "R" };

    private readonly SpriteFont _font;
    private readonly Texture2D _pixel;
    private readonly SpellSystem _spells;

    public Hud(GraphicsDevice gd, SpriteFont font, SpellSystem spells)
    {
        _font = font;
        _spells = spells;
        _pixel = ProceduralTextures.White(gd);
    }

    public void Draw(SpriteBatch sb, Player player, EnemySystem enemies, bool combatArmed)
    {
        int W = PixelRenderer.Width, H = PixelRenderer.Height;
        var text = new Color(236, 226, 190);
        var shade = new Color(10, 13, 9) * 0.6f;
        sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);

        // crosshair: four ticks around a gap
        var cross = Color.White * 0.8f;
        sb.Draw(_pixel, new Rectangle(W / 2 - 5, H / 2, 3, 1), cross);
        sb.Draw(_pixel, new Rectangle(W / 2 + 3, H / 2, 3, 1), cross);
        sb.Draw(_pixel, new Rectangle(W / 2, H / 2 - 5, 1, 3), cross);
        sb.Draw(_pixel, new Rectangle(W / 2, H / 2 + 3, 1, 3), cross);

        // health, top left
        float health = player.Health / (float)Player.MaxHealth;
        sb.Draw(_pixel, new Rectangle(6, 6, 112, 26), shade);
        sb.DrawString(_font, $"HEALTH {player.Health}/{Player.MaxHealth}", new Vector2(10, 7), text);
        sb.Draw(_pixel, new Rectangle(10, 22, 104, 6), new Color(40, 30, 26));
        sb.Draw(_pixel, new Rectangle(10, 22, (int)(104 * health), 6), health > 0.3f ? new Color(120, 200, 90) : new Color(220, 70, 50));

        // wave and golems, top right
        string[] status = !combatArmed ? new[] { "EXPLORE MODE", "COMBAT OFF" }
            : enemies.Peaceful ? new[] { $"WAVE {enemies.StartWave}", "ENTER THE HALL" }
            : new[] { $"WAVE {enemies.WaveNumber}", $"GOLEMS LEFT {enemies.AliveCount}" };
        sb.Draw(_pixel, new Rectangle(W - 106, 6, 100, 26), shade);
        for (int i = 0; i < status.Length; i++)
            sb.DrawString(_font, status[i], new Vector2(W - 102, 7 + i * 12), i == 0 ? new Color(244, 226, 150) : text);

        // spell slots along the bottom: key, name, and a bar that empties as the cooldown runs
        for (int i = 0; i < SpellSystem.SlotCount; i++)
        {
            var spell = SpellSystem.Slots[i];
            float cooldown = _spells.CooldownFraction(i);
            var cell = new Rectangle(20 + i * 89, H - 32, 84, 28);
            sb.Draw(_pixel, cell, shade);
            sb.Draw(_pixel, new Rectangle(cell.X, cell.Y, 3, cell.Height), spell.Color);
            sb.DrawString(_font, SlotKeys[i], new Vector2(cell.X + 6, cell.Y + 1), spell.Color);
            sb.DrawString(_font, spell.Name, new Vector2(cell.X + 6, cell.Y + 13), cooldown > 0 ? text * 0.5f : text);
            if (cooldown > 0)
                sb.Draw(_pixel, new Rectangle(cell.X + 3, cell.Bottom - 2, (int)((cell.Width - 3) * cooldown), 2), spell.Color);
        }

        if (!player.Alive)
        {
            MenuScreen.DrawCentered(sb, _font, "YOU HAVE FALLEN", H / 2 - 40, 2, new Color(250, 200, 170));
            MenuScreen.DrawCentered(sb, _font, "returning to the courtyard...", H / 2 - 12, 1f, text);
        }
        sb.End();
    }
}
