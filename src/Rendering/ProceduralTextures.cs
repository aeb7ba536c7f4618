using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpellCaster.Rendering;

/// <summary>
/// Paints the game's pixel-art style by hand, at startup, as Texture2D data. The textures are
/// intentionally chunky and readable rather than realistic. Nothing is loaded from disk.
/// </summary>
public static class ProceduralTextures
{
    /// <summary>Deterministic 0..1 value noise, so the same texture comes out the same every run.</summary>
    private static float Hash(int x, int y, int seed)
    {
        int n = x * 374761393 + y * 668265263 + seed * 1442695041;
        n = (n ^ (n >> 13)) * 1274126177;
        return ((n ^ (n >> 16)) & 0x7fffffff) / (float)int.MaxValue;
    }

    private static float Noise(float x, float y, int seed)
    {
        int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
        float fx = x - x0, fy = y - y0;
        float v00 = Hash(x0, y0, seed), v10 = Hash(x0 + 1, y0, seed);
        float v01 = Hash(x0, y0 + 1, seed), v11 = Hash(x0 + 1, y0 + 1, seed);
        float sx = fx * fx * (3 - 2 * fx), sy = fy * fy * (3 - 2 * fy);
        return MathHelper.Lerp(MathHelper.Lerp(v00, v10, sx), MathHelper.Lerp(v01, v11, sx), sy);
    }

    private static float Fbm(float x, float y, int seed, int octaves = 3)
    {
        float sum = 0f, amp = 0.5f, freq = 1f;
        for (int o = 0; o < octaves; o++)
        {
            sum += Noise(x * freq, y * freq, seed + o * 31) * amp;
            amp *= 0.5f; freq *= 2f;
        }
        return sum;
    }

    private static Texture2D Make(GraphicsDevice gd, int w, int h, System.Func<int, int, Color> pixel)
    {
        var tex = new Texture2D(gd, w, h);
        var data = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                data[y * w + x] = pixel(x, y);
        tex.SetData(data);
        return tex;
    }

    /// <summary>A single white pixel.</summary>
    public static Texture2D White(GraphicsDevice gd)
        => Make(gd, 1, 1, (_, _) => Color.White);

    /// <summary>Stone wall: brick courses with mortar lines, weathered with moss.</summary>
    public static Texture2D StoneWall(GraphicsDevice gd, int size = 64)
        => Make(gd, size, size, (x, y) =>
        {
            int course = y / 16;
            int offset = (x + (course % 2) * 16) % 32;   // running bond
            bool mortar = (y % 16) < 2 || offset < 2;
            float grain = Fbm(x * 0.11f, y * 0.11f, 7);
            float brightness = 0.78f + grain * 0.34f;
            var c = new Color((int)(196 * brightness), (int)(172 * brightness), (int)(134 * brightness));
            if (mortar) c = new Color((int)(110 * brightness), (int)(100 * brightness), (int)(84 * brightness));
            // Weather with moss in sparse wet patches.
            float moss = Fbm(x * 0.07f, y * 0.07f, seed: 99);
            if (moss > 0.62f)
            {
                float t = (moss - 0.62f) * 4f;
                c = Color.Lerp(c, new Color(86, 124, 60), Math.Min(t, 0.8f));
            }
            return c;
        });

    /// <summary>Wood floor: warm planks with visible grain.</summary>
    public static Texture2D WoodFloor(GraphicsDevice gd, int size = 64)
        => Make(gd, size, size, (x, y) =>
        {
            int plank = x / 16;
            bool gap = x % 16 == 0;
            float grain = Fbm(x * 0.35f, y * 0.045f, plank * 17 + 3);
            float brightness = 0.7f + grain * 0.45f + Hash(plank, 0, 5) * 0.12f;
            var c = new Color((int)(160 * brightness), (int)(112 * brightness), (int)(68 * brightness));
            if (gap) c = new Color(62, 44, 30);
            return c;
        });

    /// <summary>Leaves: layered greens.</summary>
    public static Texture2D Leaves(GraphicsDevice gd, int size = 32)
        => Make(gd, size, size, (x, y) =>
        {
            float n = Fbm(x * 0.25f, y * 0.25f, seed: 42);
            float v = Hash(x, y, 8) * 0.25f + n;
            if (v > 0.85f) return new Color(168, 200, 96);   // highlight leaf tips
            if (v > 0.60f) return new Color(104, 152, 64);
            if (v > 0.35f) return new Color(66, 110, 48);
            return new Color(38, 70, 36);                     // shadowed inside
        });

    /// <summary>Planter: a straw-colored lip over clay.</summary>
    public static Texture2D Planter(GraphicsDevice gd, int size = 32)
        => Make(gd, size, size, (x, y) =>
        {
            float grain = Fbm(x * 0.2f, y * 0.2f, 23);
            float b = 0.8f + grain * 0.3f;
            if (y < 4) return new Color((int)(214 * b), (int)(176 * b), (int)(88 * b));   // straw rim
            return new Color((int)(168 * b), (int)(96 * b), (int)(64 * b));               // terracotta
        });

    /// <summary>Marble: pale stone with faint wavy veining.</summary>
    public static Texture2D Marble(GraphicsDevice gd, int size = 32)
        => Make(gd, size, size, (x, y) =>
        {
            float n = Fbm(x * 0.13f, y * 0.13f, 61);
            float vein = MathF.Sin((y + n * 14f) * 0.5f) * 0.06f;
            float b = 0.85f + n * 0.20f + vein;
            return new Color((int)(212 * b), (int)(204 * b), (int)(182 * b));
        });

    /// <summary>Glazing: warm amber, lighter at the top.</summary>
    public static Texture2D WindowGlow(GraphicsDevice gd, int size = 32)
        => Make(gd, size, size, (x, y) =>
        {
            float t = y / (float)size;
            Color top = new Color(255, 244, 198);
            Color bottom = new Color(255, 214, 140);
            Color c = Color.Lerp(top, bottom, t);
            // Faint greenish patches so it reads as glass rather than flat paint.
            if (Fbm(x * 0.2f, y * 0.2f, seed: 77) > 0.68f)
                c = Color.Lerp(c, new Color(140, 200, 120), 0.35f);
            return c;
        });

    /// <summary>Timber: dark vertical grain.</summary>
    public static Texture2D DarkWood(GraphicsDevice gd, int size = 32)
        => Make(gd, size, size, (x, y) =>
        {
            float grain = Fbm(x * 0.4f, y * 0.06f, seed: 13);
            float b = 0.65f + grain * 0.4f;
            return new Color((int)(96 * b), (int)(66 * b), (int)(44 * b));
        });

    /// <summary>Grass ground: mostly green with sparse small flowers.</summary>
    public static Texture2D Grass(GraphicsDevice gd, int size = 64)
        => Make(gd, size, size, (x, y) =>
        {
            float n = Fbm(x * 0.18f, y * 0.18f, seed: 55);
            float v = Hash(x, y, 4) * 0.3f + n;
            Color c;
            if (v > 0.95f) c = new Color(190, 215, 110);      // highlights
            else if (v > 0.65f) c = new Color(120, 168, 70);
            else if (v > 0.40f) c = new Color(88, 138, 58);
            else c = new Color(62, 108, 50);
            // Flowers: small gold/pink specks.
            float f = Hash(x / 2, y / 2, seed: 91);
            if (f > 0.985f) c = new Color(245, 220, 120);
            else if (f < 0.008f) c = new Color(235, 150, 200);
            return c;
        });

    /// <summary>Water: blue-green with sparse foam specks.</summary>
    public static Texture2D Water(GraphicsDevice gd, int size = 32)
        => Make(gd, size, size, (x, y) =>
        {
            float n = Fbm(x * 0.2f, y * 0.2f, seed: 70);
            Color c = Color.Lerp(new Color(56, 110, 124), new Color(96, 160, 158), n);
            if (Hash(x, y, 71) > 0.96f) c = new Color(230, 245, 220);   // ripple foam
            return c;
        });

    /// <summary>Soft blue sky with cream cloud puffs.</summary>
    public static Texture2D Sky(GraphicsDevice gd, int size = 128)
        => Make(gd, size, size, (x, y) =>
        {
            Color c = Color.Lerp(new Color(120, 178, 200), new Color(168, 208, 198),
                Fbm(x * 0.02f, y * 0.02f, seed: 5));
            float cloud = Fbm(x * 0.06f, y * 0.06f, seed: 81, octaves: 4);
            if (cloud > 0.62f)
            {
                float t = Math.Min((cloud - 0.62f) * 5f, 1f);
                c = Color.Lerp(c, new Color(252, 244, 220), t);
            }
            return c;
        });

    /// <summary>Dense pixel forest: chunky layered green blocks, no outlines, reads as a wall of trees.</summary>
    public static Texture2D ForestBackdrop(GraphicsDevice gd, int size = 64)
        => Make(gd, size, size, (x, y) =>
        {
            float n = Fbm(x * 0.12f, y * 0.12f, seed: 33);
            if (n > 0.6f) return new Color(96, 134, 76);
            if (n > 0.45f) return new Color(70, 104, 62);
            return new Color(48, 76, 50);
        });

    /// <summary>A leafy bush dotted with gold and pink blossoms.</summary>
    public static Texture2D FlowerBush(GraphicsDevice gd, int size = 32)
        => Make(gd, size, size, (x, y) =>
        {
            float n = Fbm(x * 0.25f, y * 0.25f, seed: 42);
            float v = Hash(x, y, 8) * 0.25f + n;
            float f = Hash(x / 2, y / 2, seed: 17);
            if (f > 0.93f) return new Color(250, 200, 90);     // gold blossom
            if (f < 0.05f) return new Color(240, 140, 190);    // pink blossom
            if (v > 0.70f) return new Color(140, 180, 84);
            if (v > 0.40f) return new Color(90, 134, 58);
            return new Color(50, 88, 44);
        });

    /// <summary>Radial glow falloff in hard bands, for emissive props.</summary>
    public static Texture2D Glow(GraphicsDevice gd, int size = 32)
    {
        float half = size / 2f;
        return Make(gd, size, size, (x, y) =>
        {
            float dx = (x + 0.5f - half) / half, dy = (y + 0.5f - half) / half;
            float d = MathF.Sqrt(dx * dx + dy * dy);
            byte v = (byte)(MathF.Floor(MathF.Max(0f, 1f - d) * 5f) / 5f * 255f);  // 5 hard alpha bands
            return new Color(v, v, v, v);
        });
    }
}
