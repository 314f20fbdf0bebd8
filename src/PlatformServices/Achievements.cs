/*
 * Exposes the platform's achievements as an enumerable collection whose registration, lookups and
 * count are runtime internal calls. Names are registered from a dictionary of id to display name.
 * They are then read by id through the indexer, or by position through the enumerator, which walks
 * indexes 0 to count minus one. EventRefresh notifies eventRefresh subscribers, and
 * RemoveAllEventHandlers detaches them.
 */
namespace ColossalFramework.PlatformServices
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public sealed class Achievements : IEnumerable
    {
        public delegate void RefreshHandler();

        [MethodImpl(MethodImplOptions.InternalCall)]
        internal extern void RegisterAchievement(string id, string displayName);
        [MethodImpl(MethodImplOptions.InternalCall)]
        internal extern Achievement Get(string id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        internal extern Achievement GetByID(int i);

        public extern int count { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        public event RefreshHandler eventRefresh;

        [MethodImpl(MethodImplOptions.InternalCall)]
        internal extern void RequestStatus();

        internal void RemoveAllEventHandlers()
        {
            // Clears every field from GetAllFields whose type is a delegate, which drops all event
            // subscribers; ToArray snapshots the list before the writes.
            foreach (var fieldInfo in GetType().GetAllFields().Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)).ToArray())
            {
                fieldInfo.SetValue(this, null);
            }
        }

        internal void EventRefresh()
        {
            // An event with no subscribers is null, and invoking it would throw.
            if (eventRefresh != null)
            {
                eventRefresh();
            }
        }

        public Achievement this[string id] => Get(id);

        public void ClearAll()
        {
            foreach (Achievement achievement in this)
            {
                achievement.Clear();
            }
        }

        internal Achievements()
        {
        }

        public void Register(Dictionary<string, string> names)
        {
            foreach (var entry in names)
            {
                RegisterAchievement(entry.Key, entry.Value);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        private class Enumerator : IEnumerator
        {
            internal Enumerator(Achievements outer)
            {
                m_Outer = outer;
            }

            public object Current => m_Outer.GetByID(currentIndex);

            public bool MoveNext()
            {
                // Starts at -1, so the first call moves to 0; with count 3 it returns true for 0,
                // 1 and 2, then false.
                return ++currentIndex < m_Outer.count;
            }

            public void Reset()
            {
                currentIndex = -1;
            }

            private Achievements m_Outer;
            private int currentIndex = -1;
        }
    }
}
