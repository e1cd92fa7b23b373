// Averages 16 taps of sampler 0, a 4x4 grid around each pixel.
float2 SampleOffsets[16];

sampler SceneSampler : register(s0);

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

float4 AveragePS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 color = 0;
    for (int i = 0; i < 16; i++)
    {
        color += tex2D(SceneSampler, texCoord + SampleOffsets[i]);
    }
    return color / 16;
}

technique SmartBlur
{
    pass Average16
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 AveragePS();
    }
}
