/*
 * Resource stream describing one texture. It keeps the inner stream and file size, plus slots for
 * an intermediate buffer, the final data and the dimensions.
 */
using System;
using Miko2.Util;

namespace Miko2.Core.Texture
{
    public class TextureStream : ResourceStream
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public object IntermediateBuffer { get; set; }
        public object Data { get; set; }

        public int FileSize { get; set; }

        /// <summary>
        /// Starts as a texture resource that is not ready, with both buffers null and both
        /// dimensions zero.
        /// </summary>
        public TextureStream(string name, object innerStream, int fileSize)
        {
            Name = name;
            FileSize = fileSize;
            Type = ResourceStreamType.Texture;
            Ready = false;
            InnerStream = innerStream;
            IntermediateBuffer = null;
            Data = null;
            Width = 0;
            Height = 0;
        }
    }
}
