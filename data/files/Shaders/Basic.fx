// Draws the game's quads. Each vertex carries its corner of a unit square, its texture coordinate,
// the quad's centre, rotation and size, and its colour (SceneDrawer's vertex declaration).
float4x4 projectionMatrix;
texture samplingTexture;

sampler2D textureSampler = sampler_state
{
    Texture = <samplingTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VertexInput
{
    float2 Corner : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float2 Centre : TEXCOORD1;
    float Rotation : TEXCOORD2;
    float2 Size : TEXCOORD3;
    float4 Colour : COLOR0;
};

struct VertexOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float4 Colour : COLOR0;
};

VertexOutput BasicVS(VertexInput input)
{
    VertexOutput output;
    float2 scaled = input.Corner * input.Size;
    float s = sin(input.Rotation);
    float c = cos(input.Rotation);
    float2 turned = float2(scaled.x * c - scaled.y * s, scaled.x * s + scaled.y * c);
    output.Position = mul(float4(turned + input.Centre, 0, 1), projectionMatrix);
    output.TexCoord = input.TexCoord;
    output.Colour = input.Colour;
    return output;
}

float4 BasicPS(VertexOutput input) : COLOR0
{
    // The blend state is One / InverseSourceAlpha, so colours leave premultiplied.
    float4 colour = tex2D(textureSampler, input.TexCoord) * input.Colour;
    colour.rgb *= colour.a;
    return colour;
}

technique Basic
{
    pass Pass0
    {
        VertexShader = compile vs_2_0 BasicVS();
        PixelShader = compile ps_2_0 BasicPS();
    }
}
