/*
 * Pooled overlay record, with a layer in place of rotation. GetInstance reuses a queued instance
 * when pooling is requested and one is available, and otherwise allocates. FreeInstance queues an
 * instance and RefreshInstances clears the queue if one exists.
 */
using System.Collections.Generic;

using Miko2.Util;

namespace Miko2.Game.Level
{
	public class Overlay
	{
		private static Queue<Overlay> InstancePool;

		public ushort TypeID { get; set; }
		public PointF Position { get; set; }
		public float Layer { get; set; }
		public SizeF Scaling { get; set; }
		public int Blend { get; set; }
		public byte AnimationID { get; set; }

		public static Overlay GetInstance(bool usePool)
		{
			if (!usePool)
			{
				return new Overlay();
			}

			Overlay output = null;
			if (InstancePool == null)
			{
				InstancePool = new Queue<Overlay>();
			}
			if (InstancePool.Count == 0)
			{
				output = new Overlay();
			}
			else
			{
				output = InstancePool.Dequeue();
			}
			return output;
		}

		/// <summary>
		/// Requires the queue to have been created by an earlier pooled GetInstance.
		/// </summary>
		public static void FreeInstance(Overlay instance)
		{
			InstancePool.Enqueue(instance);
		}

		public static void RefreshInstances()
		{
			InstancePool?.Clear();
		}

		private Overlay()
		{

		}
	}
}
