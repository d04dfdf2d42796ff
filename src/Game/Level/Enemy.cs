/*
 * Pooled enemy record. Pooled requests reuse queued instances, or allocate when the queue is
 * empty, while unpooled requests always allocate. FreeInstance returns an instance to the queue
 * and RefreshInstances drops every queued one.
 */
using System.Collections.Generic;

using Miko2.Util;

namespace Miko2.Game.Level
{
	public class Enemy
	{
		private static Queue<Enemy> InstancePool;

		public ushort TypeID { get; set; }
		public bool Enabled { get; set; }
		public PointF Position { get; set; }
		public float Rotation { get; set; }
		public SizeF Scaling { get; set; }
		public int Blend { get; set; }
		public byte AnimationID { get; set; }

		public static Enemy GetInstance(bool usePool)
		{
			if(!usePool)
			{
				return new Enemy();
			}

			Enemy output = null;
			if(InstancePool == null)
			{
				InstancePool = new Queue<Enemy>();
			}
			if (InstancePool.Count == 0)
			{
				output = new Enemy();
			}
			else
			{
				output = InstancePool.Dequeue();
			}
			return output;
		}

		/// <summary>
		/// Assumes a pooled GetInstance call has already created the queue.
		/// </summary>
		public static void FreeInstance(Enemy instance)
		{
			InstancePool.Enqueue(instance);
		}

		public static void RefreshInstances()
		{
			if(InstancePool != null)
			{
				InstancePool.Clear();
			}
		}

		private Enemy()
		{

		}
	}
}
