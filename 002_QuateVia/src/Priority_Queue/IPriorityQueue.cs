/*
 * Generic priority queue contract with double priorities, supporting removal, re-prioritising,
 * peeking via First, and enumeration.
 */
using System.Collections.Generic;

namespace Priority_Queue {
	public interface IPriorityQueue<T> : IEnumerable<T> {
		void Enqueue(T node, double priority);
		T Dequeue();
		void Clear();
		bool Contains(T node);
		void Remove(T node);
		void UpdatePriority(T node, double priority);
		T First { get; }
		int Count { get; }
	}

}
