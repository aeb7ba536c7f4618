// Post effect PixelRenderer presents the 480x270 frame through (a SpriteBatch effect): a red
// flash scaled by DamageFlash (0..1), then each colour channel quantized to Levels steps with a
// 4x4 ordered dither of DitherStrength laid on the source pixels.

float2 SourceSize;
float Levels;
float DitherStrength;
float DamageFlash;

texture SpriteTexture;
sampler2D SpriteSampler = sampler_state { Texture = <SpriteTexture>; };

// One level of the 2x2 Bayer pattern (0 2 / 3 1) at a cell 0..1 on each axis.
float Bayer2(float2 p)
{
    return fmod(2.0 * p.x + 3.0 * p.y, 4.0);
}

float4 MainPS(float4 color : COLOR0, float2 uv : TEXCOORD0) : COLOR0
{
    float3 c = tex2D(SpriteSampler, uv).rgb * color.rgb;
    c = lerp(c, float3(0.85, 0.06, 0.04), DamageFlash * 0.55);

    float2 pixel = floor(uv * SourceSize);
    float2 cell = fmod(pixel, 4.0);
    float threshold = (4.0 * Bayer2(fmod(cell, 2.0)) + Bayer2(floor(cell / 2.0)) + 0.5) / 16.0 - 0.5;

    float steps = Levels - 1.0;
    c = floor(c * steps + 0.5 + threshold * DitherStrength) / steps;
    return float4(saturate(c), 1.0);
}

technique Post
{
    pass P0
    {
        PixelShader = compile ps_3_0 MainPS();
    }
};
