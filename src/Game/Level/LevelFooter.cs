using System.Collections.Generic;

namespace Miko2.Game.Level
{
	/// <summary>
	/// The timeline events that follow a level's frames.
	/// </summary>
	public class LevelFooter
	{
		public List<Event> Events { get; set; }

		public LevelFooter()
		{
			Events = new List<Event>();
		}
	}
}
