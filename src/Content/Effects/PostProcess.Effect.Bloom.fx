// Bloom: bright pass of sampler 0 into half size, downscale to quarter size, separable Gaussian
// blur of sampler 1, then the scene in sampler 0 plus the blurred sampler 1.
float GaussianSampleWeights[15];
float2 GaussianSampleOffsets[15];
float BrightPassThreshold = 0;
float2 BrightPassOffsets[4];
float BloomIntensity = 1;
float2 DownScaleSampleOffsets[4];

sampler SceneSampler : register(s0);
sampler BloomSampler : register(s1);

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

float4 BrightPassPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 color = 0;
    for (int i = 0; i < 4; i++)
    {
        color += tex2D(SceneSampler, texCoord + BrightPassOffsets[i]);
    }
    return max(color / 4 - BrightPassThreshold, 0);
}

float4 DownScalePS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 color = 0;
    for (int i = 0; i < 4; i++)
    {
        color += tex2D(BloomSampler, texCoord + DownScaleSampleOffsets[i]);
    }
    return color / 4;
}

float4 Blur(float2 texCoord, float2 direction, int sampleCount)
{
    float4 color = 0;
    for (int i = 0; i < sampleCount; i++)
    {
        color += tex2D(BloomSampler, texCoord + GaussianSampleOffsets[i] * direction) * GaussianSampleWeights[i];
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

float4 CombinePS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return tex2D(SceneSampler, texCoord) + tex2D(BloomSampler, texCoord) * BloomIntensity;
}

technique BloomGaussianBlurNine
{
    pass BrightPass
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BrightPassPS();
    }
    pass DownScale
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 DownScalePS();
    }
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
    pass Combine
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 CombinePS();
    }
}

technique BloomGaussianBlurFive
{
    pass BrightPass
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BrightPassPS();
    }
    pass DownScale
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 DownScalePS();
    }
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
    pass Combine
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 CombinePS();
    }
}

technique BloomGaussianBlurFifteen
{
    pass BrightPass
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BrightPassPS();
    }
    pass DownScale
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 DownScalePS();
    }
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
    pass Combine
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 CombinePS();
    }
}
