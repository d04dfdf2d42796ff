/*
 * Builds one frame's list of textured quads from sprites and text, and writes each quad as six
 * 13-float vertices into a DrawEntry. Entries come from a static pool: GetDrawEntry hands one out
 * and records it as used, and FreeDrawEntries returns every used entry to the pool.
 * FreeDrawEntries should run only after the frame's entries are consumed, because a reused entry
 * shares its vertex array with the copy still in the list. Every DrawList shares one static list,
 * which each constructor clears, and Sort orders that list by layer, then by texture.
 */
using System.Collections.Generic;

using Miko2.Core.Font;
using Miko2.Core.Texture;
using Miko2.Util;

namespace Miko2.Game
{
    /// <summary>
    /// A grouping of primitives to be drawn on the screen.
    /// </summary>
    public class DrawList
    {
        /// <summary>
        /// Layer values are sort keys: Sort puts lower layers first, and 8.98 and 8.99 fall just
        /// after MenuLayer.
        /// </summary>
        public const float BackgroundLayer = 1f;
        public const float EnemyLayer = 2f;
        public const float BulletLayer = 3f;
        public const float PlayerLayer = 4f;
        public const float OverlayLayer = 5f;
        public const float TextLayer = 6f;
        public const float GUILayer = 7f;
        public const float MenuLayer = 8f;
        public const float PadlockLayer = 8.98f;
        public const float BackButtonLayer = 8.99f;

        private static bool PoolInitialized = false;
        private static Queue<DrawEntry> PooledDrawEntries = new Queue<DrawEntry>();
        private static Queue<DrawEntry> UsedDrawEntries = new Queue<DrawEntry>();
        /// <summary>
        /// Each pooled entry is made with six vertices, so it holds 6 × 13 = 78 floats.
        /// </summary>
        private const int PoolSize = 750;
        private static List<DrawEntry> PooledList;

        public List<DrawEntry> DrawEntries { get; private set; }

        public static void InitializePool()
        {
            for (int i = 0; i < PoolSize; i++)
                PooledDrawEntries.Enqueue(new DrawEntry(0, 6, 0));
        }

        /// <summary>
        /// Fills the pool on the first call. When the pool is empty a new entry is allocated
        /// instead. That entry is still recorded as used, so FreeDrawEntries adds it to the pool,
        /// which then grows.
        /// </summary>
        private static DrawEntry GetDrawEntry(byte textureID, float layer)
        {
            if (!PoolInitialized)
            {
                InitializePool();
                PoolInitialized = true;
            }

            DrawEntry entry;
            if (PooledDrawEntries.Count > 0)
            {
                // DrawEntry is a struct, so only this copy's TextureID and Layer change. Its
                // Vertices array is the same one the pooled copy held.
                entry = PooledDrawEntries.Dequeue();
                entry.TextureID = textureID;
                entry.Layer = layer;
            }
            else
            {
                entry = new DrawEntry(textureID, 6, layer);
            }

            UsedDrawEntries.Enqueue(entry);

            return entry;
        }

        public static void FreeDrawEntries()
        {
            foreach (DrawEntry e in UsedDrawEntries) PooledDrawEntries.Enqueue(e);
            UsedDrawEntries.Clear();
        }

        /// <summary>
        /// Any earlier DrawList holds the same list object, so constructing a new one also empties
        /// the previous one's entries.
        /// </summary>
        public DrawList()
        {
            // 1 frame of data
            if (PooledList == null)
                PooledList = new List<DrawEntry>(PoolSize);

            PooledList.Clear();

            this.DrawEntries = PooledList;
        }

        /// <summary>
        /// Sorts the entries based on the following criteria:
        /// 1. Layering depth (float)
        /// 2. Texture ID (ascending int)
        /// </summary>
        public void Sort()
        {
            // Equal layers compare by texture ID difference: IDs 5 and 3 give 2, so ID 3 goes
            // first. Otherwise the lower layer goes first. List.Sort is not stable, so entries
            // equal on both keys may change order.
            DrawEntries.Sort((x, y) => x.Layer == y.Layer ? x.TextureID - y.TextureID : y.Layer > x.Layer ? -1 : 1);
        }

        /// <summary>
        /// Processes a primitive and adds it to the draw entry list.
        /// </summary>
        private void AddEntry(float layer, byte textureID, FrameEntry sourceRectangle, PointF position, float rotation, SizeF scaling, int blend)
        {
            var dent = GetDrawEntry(textureID, layer);

            // Quad size is the source rectangle's size times the scale, e.g. width 16 at scale 2
            // gives 32.
            var width = sourceRectangle.Width * scaling.Width;
            var height = sourceRectangle.Height * scaling.Height;
            // Blend is packed as 0xAARRGGBB. Dividing by 255 maps 0xFF to exactly 1.
            var a = ((blend >> 24) & 0xFF) / 255.0f;
            // The & 0xFF mask drops the sign bits the arithmetic shift brings in when alpha is
            // 0x80 or more. For example, 0x80FF0000 gives a ≈ 0.502, r = 1 and g = b = 0.
            var r = ((blend >> 16) & 0xFF) / 255.0f;
            var g = ((blend >> 8) & 0xFF) / 255.0f;
            var b = ((blend >> 0) & 0xFF) / 255.0f;

            // Each vertex is 13 floats: a unit-square corner offset, the texture coordinate from
            // the matching source-rectangle vertex, the quad centre, rotation, width, height, and
            // r, g, b, a. The corner's screen position is not computed here.
            dent.Vertices[0] = -0.5f;
            dent.Vertices[1] = -0.5f;
            dent.Vertices[2] = sourceRectangle.Vertex0.X;
            dent.Vertices[3] = sourceRectangle.Vertex0.Y;
            dent.Vertices[4] = position.X;
            dent.Vertices[5] = position.Y;
            dent.Vertices[6] = rotation;
            dent.Vertices[7] = width;
            dent.Vertices[8] = height;
            dent.Vertices[9] = r;
            dent.Vertices[10] = g;
            dent.Vertices[11] = b;
            dent.Vertices[12] = a;

            dent.Vertices[13] = 0.5f;
            dent.Vertices[14] = -0.5f;
            dent.Vertices[15] = sourceRectangle.Vertex1.X;
            dent.Vertices[16] = sourceRectangle.Vertex1.Y; 
            dent.Vertices[17] = position.X;
            dent.Vertices[18] = position.Y;
            dent.Vertices[19] = rotation;
            dent.Vertices[20] = width;
            dent.Vertices[21] = height;
            dent.Vertices[22] = r;
            dent.Vertices[23] = g;
            dent.Vertices[24] = b;
            dent.Vertices[25] = a;

            dent.Vertices[26] = -0.5f;
            dent.Vertices[27] = 0.5f; 
            dent.Vertices[28] = sourceRectangle.Vertex2.X;
            dent.Vertices[29] = sourceRectangle.Vertex2.Y; 
            dent.Vertices[30] = position.X;
            dent.Vertices[31] = position.Y;
            dent.Vertices[32] = rotation;
            dent.Vertices[33] = width;
            dent.Vertices[34] = height;
            dent.Vertices[35] = r;
            dent.Vertices[36] = g;
            dent.Vertices[37] = b;
            dent.Vertices[38] = a;

            // The six vertices form two triangles, with corners (-0.5,-0.5),(0.5,-0.5),(-0.5,0.5)
            // and (0.5,-0.5),(0.5,0.5),(-0.5,0.5). This second triangle reuses Vertex1 and
            // Vertex2.
            dent.Vertices[39] = 0.5f;
            dent.Vertices[40] = -0.5f;
            dent.Vertices[41] = sourceRectangle.Vertex1.X; 
            dent.Vertices[42] = sourceRectangle.Vertex1.Y; 
            dent.Vertices[43] = position.X;
            dent.Vertices[44] = position.Y;
            dent.Vertices[45] = rotation;
            dent.Vertices[46] = width;
            dent.Vertices[47] = height;
            dent.Vertices[48] = r;
            dent.Vertices[49] = g;
            dent.Vertices[50] = b;
            dent.Vertices[51] = a;

            dent.Vertices[52] = 0.5f;
            dent.Vertices[53] = 0.5f;
            dent.Vertices[54] = sourceRectangle.Vertex3.X;
            dent.Vertices[55] = sourceRectangle.Vertex3.Y;
            dent.Vertices[56] = position.X;
            dent.Vertices[57] = position.Y;
            dent.Vertices[58] = rotation;
            dent.Vertices[59] = width;
            dent.Vertices[60] = height;
            dent.Vertices[61] = r;
            dent.Vertices[62] = g;
            dent.Vertices[63] = b;
            dent.Vertices[64] = a;

            dent.Vertices[65] = -0.5f;
            dent.Vertices[66] = 0.5f;
            dent.Vertices[67] = sourceRectangle.Vertex2.X;
            dent.Vertices[68] = sourceRectangle.Vertex2.Y;
            dent.Vertices[69] = position.X;
            dent.Vertices[70] = position.Y;
            dent.Vertices[71] = rotation;
            dent.Vertices[72] = width;
            dent.Vertices[73] = height;
            dent.Vertices[74] = r;
            dent.Vertices[75] = g;
            dent.Vertices[76] = b;
            dent.Vertices[77] = a;

            // The struct copy is added, and its vertex array is the pooled one just written.
            DrawEntries.Add(dent);
        }

        /// <summary>
        /// Renders a string.
        /// </summary>
        public void AddText(string text, float layer, FontMapping fontMapping, byte textureID, float sourceX, float sourceY, float lineHeight, float spacing, int blend)
        {
            // (x, y) is the corner of the next glyph with the lowest coordinates, and each glyph
            // is placed by its centre.
            var x = sourceX;
            var y = sourceY;

            foreach (char c in text)
            {
                if (c == '\n')
                {
                    x = sourceX;
                    // A newline returns x to the start and lowers y by one line height.
                    y -= lineHeight;
                }
                else
                {
                    var e = fontMapping.Entries[c];
                    // Characters without a font entry are skipped and do not advance x.
                    if (e != null)
                    {
                        var width = e.Width;
                        var height = e.Height;
                        var wDiv2 = width / 2.0f;
                        var hDiv2 = height / 2.0f;

                        var cx = x + wDiv2;
                        var cy = y + hDiv2;

                        this.AddEntry(layer, textureID, e, new PointF(cx, cy), 0, new SizeF(1, 1), blend);
                        // For example, with x = 10, width 20 and spacing 2, the centre x is 20 and
                        // the next x is 32.
                        x += width + spacing;

                        // the spacing for the space entry in the
                        // font file is not big enough, increase it here...
                        if (c == ' ')
                            x += 10;
                    }
                }
            }
        }

        /// <summary>
        /// Renders an animation entry to the screen.
        /// </summary>
        public void AddSprite(float layer, AnimationEntry animationEntry, PointF position, float rotation, SizeF scaling, int blend)
        {
            // The sprite uses the animation entry's texture ID and source rectangle unchanged.
            this.AddEntry(layer, animationEntry.TextureID, animationEntry.SourceRectangle, position, rotation, scaling, blend);
        }
    }
}
