// Samples sampler 0 at the coordinate moved by the offset in sampler 1's red and green.
sampler SceneSampler : register(s0);
sampler DistortionSampler : register(s1);

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

// The quad comes in normalized device coordinates, so it passes through unchanged.
VertexShaderOutput FullScreenVS(float4 position : POSITION0, float2 texCoord : TEXCOORD0)
{
    VertexShaderOutput output;
    output.Position = position;
    output.TexCoord = texCoord;
    return output;
}

float4 DistortPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    // Red and green hold a signed offset mapped to 0..1: 0.5 does not move the pixel.
    float2 offset = tex2D(DistortionSampler, texCoord).rg * 2 - 1;
    return tex2D(SceneSampler, texCoord + offset);
}

technique Distortion
{
    pass Distort
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 DistortPS();
    }
}
