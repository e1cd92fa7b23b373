// Separable Gaussian blur of sampler 0: pass 0 horizontal, pass 1 vertical, with 5, 9 or 15 taps.
float SampleWeights[15];
float2 SampleOffsets[15];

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

float4 Blur(float2 texCoord, float2 direction, int sampleCount)
{
    float4 color = 0;
    for (int i = 0; i < sampleCount; i++)
    {
        color += tex2D(SceneSampler, texCoord + SampleOffsets[i] * direction) * SampleWeights[i];
    }
    return color;
}

float4 BlurHorizontalPS(float2 texCoord : TEXCOORD0, uniform int sampleCount) : COLOR0
{
    return Blur(texCoord, float2(1, 0), sampleCount);
}

float4 BlurVerticalPS(float2 texCoord : TEXCOORD0, uniform int sampleCount) : COLOR0
{
    return Blur(texCoord, float2(0, 1), sampleCount);
}

technique GaussianBlurFive
{
    pass BlurHorizontal
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BlurHorizontalPS(5);
    }
    pass BlurVertical
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BlurVerticalPS(5);
    }
}

technique GaussianBlurNine
{
    pass BlurHorizontal
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BlurHorizontalPS(9);
    }
    pass BlurVertical
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BlurVerticalPS(9);
    }
}

technique GaussianBlurFifteen
{
    pass BlurHorizontal
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BlurHorizontalPS(15);
    }
    pass BlurVertical
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BlurVerticalPS(15);
    }
}
