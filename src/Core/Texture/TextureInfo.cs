/*
 * Assigns small numeric IDs to texture file, object and animation names and maps IDs back to
 * names. Three static lists hold the names in the order they were first requested, and an ID is a
 * name's index in its list.
 */
using System.Collections.Generic;

namespace Miko2.Core.Texture
{
    public static class TextureInfo
    {
        /// <summary>
        /// Each list stays null until the matching Get*ID call creates it.
        /// </summary>
        public static List<string> textureFileMapping;
        public static List<string> objectMapping;
        public static List<string> animationMapping;

        /// <summary>
        /// Returns the index of the first exact, case-sensitive match found by a linear scan, or
        /// else appends the name and returns its new index. For example, on an empty list "a" gets
        /// 0, "b" gets 1, and "a" again gets 0.
        /// </summary>
        public static byte GetTextureID(string textureFile)
        {
            if (textureFileMapping == null)
                textureFileMapping = new List<string>();

            for (int i = 0; i < textureFileMapping.Count; i++)
            {
                if (textureFileMapping[i] == textureFile)
                    return (byte)i;
            }

            textureFileMapping.Add(textureFile);
            return (byte)(textureFileMapping.Count - 1);
        }

        /// <summary>
        /// Works like GetTextureID, but the index is cast to ushort instead of byte.
        /// </summary>
        public static ushort GetObjectID(string objectName)
        {
            if (objectMapping == null)
                objectMapping = new List<string>();

            for (int i = 0; i < objectMapping.Count; i++)
            {
                if (objectMapping[i] == objectName)
                    return (ushort)i;
            }

            objectMapping.Add(objectName);
            return (ushort)(objectMapping.Count - 1);
        }

        public static byte GetAnimationID(string animationName)
        {
            if (animationMapping == null)
                animationMapping = new List<string>();

            for (int i = 0; i < animationMapping.Count; i++)
            {
                if (animationMapping[i] == animationName)
                    return (byte)i;
            }

            animationMapping.Add(animationName);
            return (byte)(animationMapping.Count - 1);
        }

        /// <summary>
        /// The ID must come from GetTextureID. The indexer throws if the list was never created or
        /// the index is past its end.
        /// </summary>
        public static string GetTextureName(byte textureID)
        {
            return textureFileMapping[textureID];
        }

        public static string GetObjectName(ushort objectID)
        {
            return objectMapping[objectID];
        }

        public static string GetAnimationName(byte animationID)
        {
            return animationMapping[animationID];
        }
    }
}
