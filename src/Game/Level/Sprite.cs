/*
 * Pooled sprite record with layer, rotation and animation frame. Instances come only from
 * GetInstance, which reuses the static queue when pooling is requested. FreeInstance hands one
 * back, and RefreshInstances drops the queued ones.
 */
using System.Collections.Generic;

using Miko2.Util;

namespace Miko2.Game.Level
{
	public class Sprite
	{
		private static Queue<Sprite> InstancePool;

		public ushort TypeID { get; set; }
		public PointF Position { get; set; }
		public float Layer { get; set; }
		public float Rotation { get; set; }
		public SizeF Scaling { get; set; }
		public int Blend { get; set; }
		public byte AnimationID { get; set; }
		public float Frame { get; set; }

		public static Sprite GetInstance(bool usePool)
		{
			if (!usePool)
			{
				return new Sprite();
			}

			Sprite output = null;
			if (InstancePool == null)
			{
				InstancePool = new Queue<Sprite>();
			}
			if (InstancePool.Count == 0)
			{
				output = new Sprite();
			}
			else
			{
				output = InstancePool.Dequeue();
			}
			return output;
		}

		/// <summary>
		/// Relies on the queue having been created by a pooled GetInstance call.
		/// </summary>
		public static void FreeInstance(Sprite instance)
		{
			InstancePool.Enqueue(instance);
		}

		public static void RefreshInstances()
		{
			InstancePool?.Clear();
		}

		private Sprite()
		{

		}
	}
}
