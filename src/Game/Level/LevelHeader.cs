using System.Collections.Generic;

namespace Miko2.Game.Level
{
	/// <summary>
	/// Essential data found in every .sbw
	/// </summary>
	public class LevelHeader
	{
		public string BGM { get; set; }
		/// <summary>
		/// Rails starts as an empty list rather than null, so readers can add to it directly.
		/// </summary>
		public List<float> Rails { get; set; }
		public int InitialRail { get; set; }
		public short CharacterID { get; set; }

		public LevelHeader()
		{
			Rails = new List<float>();
		}
	}
}
