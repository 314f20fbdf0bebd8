/*
 * Keeps its items in the first Count slots of one growable array, and resets slots past Count to
 * default on removal or Clear so they hold no stale references. Obtain takes a list from a
 * per-type queue that all threads share through a lock, or makes a new one with room for 16.
 * Release clears the list and puts it back on that queue, so after Release the same object may be
 * handed out by the next Obtain.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ColossalFramework.UI
{
	/// <summary>
	/// A list backed by one array that can be borrowed from a pool (Obtain) and given back (Release or Dispose,
	/// which also clears it). Items hands out the backing array trimmed to exactly Count elements.
	/// </summary>
	public class PoolList<T> : IList<T>, IDisposable
	{
		/// <summary>
		/// One queue per closed type T, shared by every thread, and every access to it is locked on
		/// the queue itself.
		/// </summary>
		private static readonly Queue<PoolList<T>> sPool = new Queue<PoolList<T>>();

		private T[] m_Items;
		private int m_Count;

		public PoolList() : this(16)
		{
		}

		public PoolList(int capacity)
		{
			m_Items = new T[System.Math.Max(capacity, 0)];
		}

		public static PoolList<T> Obtain()
		{
			lock (sPool)
			{
				// A pooled list may come back with a larger array than 16 from an earlier use, and
				// it is empty because Release cleared it.
				if (sPool.Count > 0)
					return sPool.Dequeue();
			}
			// Made outside the lock, as a new list touches no shared state.
			return new PoolList<T>();
		}

		public static PoolList<T> Obtain(int capacity)
		{
			PoolList<T> list = Obtain();
			list.EnsureCapacity(capacity);
			return list;
		}

		public void Release()
		{
			// Clearing first drops the references the list held, so a pooled list keeps no items
			// alive.
			Clear();
			lock (sPool)
				sPool.Enqueue(this);
		}

		public void Dispose()
		{
			Release();
		}

		public T[] Items
		{
			get
			{
				// Resizes the backing array to Count so callers get an array of exactly the items.
				// With 3 items in 16 slots the list keeps a new 3-slot array, and the next Add
				// grows it to 6.
				if (m_Items.Length != m_Count)
					Array.Resize(ref m_Items, m_Count);
				return m_Items;
			}
		}

		public int Count
		{
			get { return m_Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public T this[int index]
		{
			get
			{
				if (index < 0 || index >= m_Count)
					throw new ArgumentOutOfRangeException("index");
				return m_Items[index];
			}
			set
			{
				if (index < 0 || index >= m_Count)
					throw new ArgumentOutOfRangeException("index");
				m_Items[index] = value;
			}
		}

		public void EnsureCapacity(int capacity)
		{
			// Growth at least doubles: 16 slots that need 17 become 32, and 16 that need 40 become
			// 40. An array of length 0 grows to exactly what is needed.
			if (m_Items.Length < capacity)
				Array.Resize(ref m_Items, System.Math.Max(capacity, m_Items.Length * 2));
		}

		public void TrimExcess()
		{
			Array.Resize(ref m_Items, m_Count);
		}

		public void Add(T item)
		{
			EnsureCapacity(m_Count + 1);
			m_Items[m_Count++] = item;
		}

		public void AddRange(IEnumerable<T> items)
		{
			PoolList<T> list = items as PoolList<T>;
			if (list != null)
			{
				// Another PoolList is copied in one block from its live slots, while any other
				// sequence goes item by item through Add.
				EnsureCapacity(m_Count + list.m_Count);
				Array.Copy(list.m_Items, 0, m_Items, m_Count, list.m_Count);
				m_Count += list.m_Count;
				return;
			}
			foreach (T item in items)
				Add(item);
		}

		public void Insert(int index, T item)
		{
			if (index < 0 || index > m_Count)
				throw new ArgumentOutOfRangeException("index");
			EnsureCapacity(m_Count + 1);
			// Shifts the tail one slot to the right, from index up to Count - 1. Inserting at
			// Count shifts nothing and appends.
			Array.Copy(m_Items, index, m_Items, index + 1, m_Count - index);
			m_Items[index] = item;
			m_Count++;
		}

		public int IndexOf(T item)
		{
			// Searches only the first Count slots, so cleared slots beyond them are never matched.
			return Array.IndexOf(m_Items, item, 0, m_Count);
		}

		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			if (index < 0 || index >= m_Count)
				throw new ArgumentOutOfRangeException("index");
			m_Count--;
			// Shifts the tail left over the removed slot, then resets the freed last slot to
			// default.
			Array.Copy(m_Items, index + 1, m_Items, index, m_Count - index);
			m_Items[m_Count] = default(T);
		}

		/// <summary>Removes the items that match and returns how many went.</summary>
		public int RemoveAll(Predicate<T> match)
		{
			// One pass moves the kept items to the front in their order, then the tail is cleared.
			// Removing the even numbers from [1, 2, 3, 4] leaves [1, 3] and returns 2.
			int kept = 0;
			for (int i = 0; i < m_Count; i++)
			{
				if (!match(m_Items[i]))
					m_Items[kept++] = m_Items[i];
			}
			int removed = m_Count - kept;
			Array.Clear(m_Items, kept, removed);
			m_Count = kept;
			return removed;
		}

		/// <summary>Counts the items that match.</summary>
		public int Matching(Predicate<T> match)
		{
			int count = 0;
			for (int i = 0; i < m_Count; i++)
			{
				if (match(m_Items[i]))
					count++;
			}
			return count;
		}

		public void ForEach(Action<T> action)
		{
			for (int i = 0; i < m_Count; i++)
				action(m_Items[i]);
		}

		public void Clear()
		{
			Array.Clear(m_Items, 0, m_Count);
			m_Count = 0;
		}

		/// <summary>A stable sort by the items' default comparer, so equal items keep their order.</summary>
		public void Sort()
		{
			Sort(Comparer<T>.Default.Compare);
		}

		public void Sort(Comparison<T> comparison)
		{
			// Sorts indices into a copy rather than the items themselves, breaking ties by
			// original index; this makes the result stable, which Array.Sort alone is not. For
			// items b1, a, b2 compared by letter the result is a, b1, b2.
			T[] sorted = new T[m_Count];
			Array.Copy(m_Items, sorted, m_Count);
			int[] order = new int[m_Count];
			for (int i = 0; i < m_Count; i++)
				order[i] = i;
			Array.Sort(order, (a, b) =>
			{
				int result = comparison(sorted[a], sorted[b]);
				return result != 0 ? result : a.CompareTo(b);
			});
			for (int i = 0; i < m_Count; i++)
				m_Items[i] = sorted[order[i]];
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			Array.Copy(m_Items, 0, array, arrayIndex, m_Count);
		}

		public void CopyTo(int index, T[] array, int arrayIndex, int count)
		{
			Array.Copy(m_Items, index, array, arrayIndex, count);
		}

		public T[] ToArray()
		{
			T[] result = new T[m_Count];
			Array.Copy(m_Items, result, m_Count);
			return result;
		}

		public IEnumerator<T> GetEnumerator()
		{
			// Reads the live slots by index, so changes made to the list during enumeration show
			// up in it and nothing checks for them.
			for (int i = 0; i < m_Count; i++)
				yield return m_Items[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
