/*
 * Parses glyph definition text into a table of texture frames indexed by character number. The
 * first non-empty line gives the texture width and height, and each later line gives one glyph
 * rectangle, which is converted using that size.
 */
using System;
using Miko2.Core.Texture;

namespace Miko2.Core.Font
{
	public class FontMapping
	{
		public FrameEntry[] Entries { get; private set; }

		public FontMapping(string definitionText)
		{
			bool isFirstLine = true;
			int textureWidth = 256;
			int textureHeight = 256;

			// There is one slot per 16-bit value, so a number outside 0 to 65535 throws. Slots
			// that are never named stay null, and a repeated number keeps its last rectangle.
			this.Entries = new FrameEntry[65536];

			foreach (string line in definitionText.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
			{
				string[] split = line.Split(" ".ToCharArray());

				if (isFirstLine)
				{
					if (split.Length != 2)
					{
						throw new Exception();
					}

					textureWidth = int.Parse(split[0]);
					textureHeight = int.Parse(split[1]);

					isFirstLine = false;
				}
				else
				{
					if (split.Length != 5)
					{
						throw new Exception();
					}

					int number = int.Parse(split[0]);
					int x = int.Parse(split[1]);
					int y = int.Parse(split[2]);
					int width = int.Parse(split[3]);
					int height = int.Parse(split[4]);

					this.Entries[number] = FrameEntry.FromRect(x, y, width, height, textureWidth, textureHeight);
				}
			}
		}
	}
}
