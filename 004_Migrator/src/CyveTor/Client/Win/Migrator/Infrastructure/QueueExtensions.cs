/*
 * Lazily removes up to count items from a queue; each item leaves the queue only when the caller
 * enumerates it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
	public static class QueueExtensions
	{
		public static IEnumerable<T> DequeueRange<T>(this Queue<T> queue, int count)
		{
			int dequeued = 0;
			while (queue.Count > 0 && dequeued < count)
			{
				yield return queue.Dequeue();
				++dequeued;
			}
		}

		public static IEnumerable<T> DequeueRange<T>(this ConcurrentQueue<T> queue, int count)
		{
			int dequeued = 0;
			T item;
			// Checking count first stops TryDequeue from taking an item that would never be
			// yielded.
			while (dequeued < count && queue.TryDequeue(out item))
			{
				yield return item;
				++dequeued;
			}
		}
	}
}
