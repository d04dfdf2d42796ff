/*
 * Pooled bullet record. GetInstance either allocates a new bullet or reuses a freed one from a
 * static queue that is created on the first pooled request. FreeInstance queues an instance for
 * reuse, and RefreshInstances empties the pool.
 */
using System.Collections.Generic;

using Miko2.Util;

namespace Miko2.Game.Level
{
	public class Bullet
	{
		private static Queue<Bullet> InstancePool;

		public ushort TypeID { get; set; }
		public PointF Position { get; set; }
		public float Rotation { get; set; }
		public SizeF Scaling { get; set; }
		public int Blend { get; set; }
		public byte AnimationID { get; set; }
		public float Frame { get; set; }
		public float Radius { get; set; }

		public static Bullet GetInstance(bool usePool)
		{
			if (!usePool)
			{
				return new Bullet();
			}

			Bullet output = null;
			if (InstancePool == null)
			{
				InstancePool = new Queue<Bullet>();
			}
			if (InstancePool.Count == 0)
			{
				output = new Bullet();
			}
			else
			{
				// A reused bullet keeps whatever property values it had when it was freed.
				output = InstancePool.Dequeue();
			}
			return output;
		}

		public static void RefreshInstances()
		{
			if(InstancePool != null)
			{
				InstancePool.Clear();
			}
		}

		public static void FreeInstance(Bullet instance)
		{
			InstancePool.Enqueue(instance);
		}

		/// <summary>
		/// Private, so bullets can only be obtained through GetInstance.
		/// </summary>
		private Bullet()
		{

		}
	}
}
