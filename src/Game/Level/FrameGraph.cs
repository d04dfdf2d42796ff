/*
 * Groups the enemies, bullets, sprites and overlays of one frame and pools the group itself.
 * FreeInstance returns every child to its own type's pool and clears the lists before queueing the
 * graph, so a reused graph starts empty.
 */
using System.Collections.Generic;

namespace Miko2.Game.Level
{
	public class FrameGraph
	{
		private static Queue<FrameGraph> InstancePool;
		public List<Enemy> Enemies { get; set; }
		public List<Bullet> Bullets { get; set; }
		public List<Sprite> Sprites { get; set; }
		public List<Overlay> Overlays { get; set; }

		public static FrameGraph GetInstance(bool usePool)
		{
			if (!usePool)
			{
				return new FrameGraph();
			}

			FrameGraph output = null;
			if (InstancePool == null)
			{
				InstancePool = new Queue<FrameGraph>();
			}
			if (InstancePool.Count == 0)
			{
				output = new FrameGraph();
			}
			else
			{
				output = InstancePool.Dequeue();
			}
			return output;
		}

		public static void FreeInstance(FrameGraph instance)
		{
			instance.Free();
			InstancePool.Enqueue(instance);
		}

		public static void RefreshInstances()
		{
			// Go over InstancePool
			if (InstancePool != null)
			{
				// Count is read once because each Dequeue shrinks it; the loop drains the pool, so
				// previously freed graphs are discarded.
				int poolCount = InstancePool.Count;
				for (int i = 0; i < poolCount; i++)
				{
					FrameGraph fg = InstancePool.Dequeue();
					fg.Free();
				}
			}
		}

		/// <summary>
		/// Each child FreeInstance call needs that child type's pool to exist, which holds when the
		/// children came from pooled GetInstance calls.
		/// </summary>
		private void Free()
		{
			foreach (Enemy g in Enemies)
			{
				Enemy.FreeInstance(g);
			}
			Enemies.Clear();
			foreach (Bullet g in Bullets)
			{
				Bullet.FreeInstance(g);
			}
			Bullets.Clear();
			foreach (Sprite g in Sprites)
			{
				Sprite.FreeInstance(g);
			}
			Sprites.Clear();
			foreach (Overlay g in Overlays)
			{
				Overlay.FreeInstance(g);
			}
			Overlays.Clear();
		}

		private FrameGraph()
		{
			Enemies = new List<Enemy>();
			Bullets = new List<Bullet>();
			Sprites = new List<Sprite>();
			Overlays = new List<Overlay>();
		}
	}
}
