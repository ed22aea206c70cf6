/*
 * A shared pool of lists for the word-forming tool: Get hands out an empty list, Release takes
 * one back for reuse, and GetObjPool().ClearPool() drops the lists held.
 */
using System.Collections.Generic;

namespace QuateVia.ingame
{
	public static class ListPool<T>
	{
		public class Pool
		{
			private readonly Stack<List<T>> free = new Stack<List<T>>();

			public List<T> Get()
			{
				return free.Count > 0 ? free.Pop() : new List<T>();
			}

			public void Release(List<T> list)
			{
				list.Clear();
				free.Push(list);
			}

			public void ClearPool()
			{
				free.Clear();
			}
		}

		private static readonly Pool pool = new Pool();

		public static List<T> Get()
		{
			return pool.Get();
		}

		public static void Release(List<T> list)
		{
			pool.Release(list);
		}

		public static Pool GetObjPool()
		{
			return pool;
		}
	}
}
