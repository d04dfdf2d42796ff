/*
 * Holds one textured primitive: a texture ID, a layer used as a sort key, and a flat float array
 * of VertexCount × 13 floats.
 */
using Miko2.Util;
using Miko2.Core.Texture;

namespace Miko2.Game
{
    public struct DrawEntry
    {
        public byte TextureID;
        public int VertexCount;
        public float[] Vertices;
        public float Layer;

        public const int VertexMemberCount = 13;
        public DrawEntry(byte textureID, int vertexCount, float layer)
        {
            TextureID = textureID;
            VertexCount = vertexCount;
            Vertices = new float[vertexCount * VertexMemberCount];
            Layer = layer;
        }

        /// <summary>
        /// 13 floats × 4 bytes = 52, the byte size of one vertex.
        /// </summary>
        public static int VertexSize = 52;
    }
}
