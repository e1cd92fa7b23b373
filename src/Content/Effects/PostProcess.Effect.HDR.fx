// HDR: downscale the scene, measure its average luminance, bright-pass and blur the downscaled
// scene, then tone-map the scene and add the blurred bright parts.
float2 SixteenDownScaleSamplerOffset[16];
float2 NineDownScaleSampleOffset[9];
float2 FourDownScaleSampleOffset[4];
float GaussianSampleWeights[9];
float2 GaussianSampleOffsets[9];
float BrightPassThreshold = 0.5;
float BloomIntensityScale = 0.5;
float GreyMiddleTone = 0.18;
// The square of the white point.
float WhiteCutoff = 0.01;

sampler SceneSampler : register(s0);
sampler SourceSampler : register(s1);
sampler LuminanceSampler : register(s2);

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

// The scene, scaled from its average luminance to the middle grey.
float4 Exposed(float4 color)
{
    float averageLuminance = tex2D(LuminanceSampler, float2(0.5, 0.5)).r;
    color.rgb *= GreyMiddleTone / (averageLuminance + 0.001);
    return color;
}

float4 DownScale4x4PS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 color = 0;
    for (int i = 0; i < 16; i++)
    {
        color += tex2D(SceneSampler, texCoord + SixteenDownScaleSamplerOffset[i]);
    }
    return color / 16;
}

float4 LogLuminancePS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float logLuminance = 0;
    for (int i = 0; i < 9; i++)
    {
        float3 color = tex2D(SourceSampler, texCoord + NineDownScaleSampleOffset[i]).rgb;
        logLuminance += log(dot(color, float3(0.2125, 0.7154, 0.0721)) + 0.0001);
    }
    logLuminance /= 9;
    return float4(logLuminance, logLuminance, logLuminance, 1);
}

float4 LuminanceDownScalePS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 luminance = 0;
    for (int i = 0; i < 16; i++)
    {
        luminance += tex2D(LuminanceSampler, texCoord + SixteenDownScaleSamplerOffset[i]);
    }
    return luminance / 16;
}

float4 FinalLuminancePS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float luminance = exp(LuminanceDownScalePS(texCoord).r);
    return float4(luminance, luminance, luminance, 1);
}

float4 BrightPassPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 color = Exposed(tex2D(SourceSampler, texCoord));
    color.rgb = max(color.rgb - BrightPassThreshold, 0);
    return color;
}

float4 DownScale2x2PS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 color = 0;
    for (int i = 0; i < 4; i++)
    {
        color += tex2D(SourceSampler, texCoord + FourDownScaleSampleOffset[i]);
    }
    return color / 4;
}

float4 Blur(float2 texCoord, float2 direction)
{
    float4 color = 0;
    for (int i = 0; i < 9; i++)
    {
        color += tex2D(SourceSampler, texCoord + GaussianSampleOffsets[i] * direction) * GaussianSampleWeights[i];
    }
    return color;
}

float4 BlurHorizontalPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return Blur(texCoord, float2(1, 0));
}

float4 BlurVerticalPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return Blur(texCoord, float2(0, 1));
}

float4 FinalCombinePS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 color = Exposed(tex2D(SceneSampler, texCoord));
    color.rgb *= (1 + color.rgb / WhiteCutoff) / (1 + color.rgb);
    return color + tex2D(SourceSampler, texCoord) * BloomIntensityScale;
}

technique HDR
{
    pass DownScale4x4
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 DownScale4x4PS();
    }
    pass LogLuminance
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 LogLuminancePS();
    }
    pass LuminanceDownScale
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 LuminanceDownScalePS();
    }
    pass FinalLuminance
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 FinalLuminancePS();
    }
    pass BrightPass
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BrightPassPS();
    }
    pass DownScale2x2
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 DownScale2x2PS();
    }
    pass BlurHorizontal
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BlurHorizontalPS();
    }
    pass BlurVertical
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 BlurVerticalPS();
    }
    pass FinalCombine
    {
        VertexShader = compile vs_2_0 FullScreenVS();
        PixelShader = compile ps_2_0 FinalCombinePS();
    }
}
