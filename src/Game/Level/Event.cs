/*
 * A frame number with its string parameters; Params starts as an empty list, never null.
 */
using System.Collections.Generic;

namespace Miko2.Game.Level
{
	public class Event
	{
		public ushort Frame { get; set; }
		public List<string> Params { get; set; }

		public Event()
		{
			Params = new List<string>();
		}
	}
}
