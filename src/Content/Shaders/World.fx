// World effect for WorldRenderer: a textured surface lit by the ambient colour, one directional
// sun and up to 8 point lights that fade out at their radius, with linear distance fog. Emissive
// (0..1) is how far a surface shows its texture unlit (and unfogged): windows, sky, water, the
// forest backdrop. Tint multiplies the result (a golem's hurt flash). Vertex positions are snapped
// to a SnapResolution grid on screen, which gives the low-res wobble.

#define MAX_LIGHTS 8

float4x4 World;
float4x4 View;
float4x4 Projection;
float3 CameraPos;
float3 Tint;
float Emissive;
float2 SnapResolution;

float3 AmbientColor;
float3 SunDirection;
float3 SunColor;
float3 FogColor;
float FogStart;
float FogEnd;

float3 LightPos[MAX_LIGHTS];
float3 LightColor[MAX_LIGHTS];
float LightRadius[MAX_LIGHTS];

texture DiffuseTexture;
sampler2D DiffuseSampler = sampler_state { Texture = <DiffuseTexture>; };

struct VertexInput
{
    float4 Position : POSITION0;
    float3 Normal : NORMAL0;
    float2 TexCoord : TEXCOORD0;
};

struct VertexOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float3 WorldPos : TEXCOORD1;
    float3 Normal : TEXCOORD2;
};

VertexOutput MainVS(VertexInput input)
{
    VertexOutput output;
    float4 worldPos = mul(input.Position, World);
    float4 clip = mul(mul(worldPos, View), Projection);
    // Snap in front of the camera only: the divide by w would blow up behind it.
    if (clip.w > 0.001)
    {
        float2 grid = SnapResolution * 0.5;
        clip.xy = round(clip.xy / clip.w * grid) / grid * clip.w;
    }
    output.Position = clip;
    output.TexCoord = input.TexCoord;
    output.WorldPos = worldPos.xyz;
    output.Normal = mul(input.Normal, (float3x3)World);
    return output;
}

float4 MainPS(VertexOutput input) : COLOR0
{
    float3 albedo = tex2D(DiffuseSampler, input.TexCoord).rgb;
    float3 n = normalize(input.Normal);

    float3 light = AmbientColor + SunColor * saturate(dot(n, -SunDirection));
    for (int i = 0; i < MAX_LIGHTS; i++)
    {
        float3 toLight = LightPos[i] - input.WorldPos;
        float dist = length(toLight);
        float falloff = saturate(1.0 - dist / LightRadius[i]);
        float facing = 0.35 + 0.65 * saturate(dot(n, toLight / max(dist, 0.001)));
        light += LightColor[i] * falloff * falloff * facing;
    }

    float3 color = albedo * lerp(light, 1.0, Emissive) * Tint;
    float fog = saturate((distance(input.WorldPos, CameraPos) - FogStart) / (FogEnd - FogStart));
    color = lerp(color, FogColor, fog * (1.0 - Emissive));
    return float4(color, 1.0);
}

technique World
{
    pass P0
    {
        VertexShader = compile vs_3_0 MainVS();
        PixelShader = compile ps_3_0 MainPS();
    }
};
