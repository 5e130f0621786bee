/*
 * Keeps a reference-counted table of subscribed delegates and a buffer of pending event arguments
 * for one event. Subscribe and Unsubscribe raise and lower each delegate's count, while FireList
 * and TotalSubscribers read the counts; every access to the table locks on the dictionary itself.
 * Buffer appends arguments up to a cap of 10,000, and GetBuffer hands the whole pending list to
 * the caller and starts a new one. CloneWithoutStopwatch copies the table entries and takes over
 * the pending buffer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ixmebex.Generic.Event;

namespace Ixmebex.Generic.DataTypes.Primitives
{
    [Serializable]
    internal class EventInfo
    {
        /// <summary>
        /// Maps each delegate to its subscription count. The dictionary is also the lock object for
        /// every read and write of it.
        /// </summary>
        private Dictionary<BaseSuperDelegate, DelegateInfo> m_eventFire = new Dictionary<BaseSuperDelegate, DelegateInfo>();
        internal long m_minFireIntervalMilliseconds = 0;
        /// <summary>
        /// Only the two-argument constructor creates it, and nothing here starts it. Instances from
        /// the parameterless constructor, clones included, leave it null.
        /// </summary>
        private readonly Stopwatch m_stopWatch;
        private List<EventArgs> m_eventsBuffer = new List<EventArgs>();
        private object m_eventBufferLock = new object();

        /// <summary>
        /// This is a class rather than a struct, so a count can change through the dictionary value
        /// without reassigning the entry. Copied entries also share one count object.
        /// </summary>
        private class DelegateInfo
        {
            public DelegateInfo(int refCount)
            {
                RefCount = refCount;
            }
            public int RefCount
            {
                set;
                get;
            }
        }
        /// <summary>
        /// Leaves the stopwatch null and the table empty. CloneWithoutStopwatch fills the fields
        /// itself.
        /// </summary>
        internal EventInfo()
        {
        }
        internal EventInfo(BaseSuperDelegate eh, long nMinFireIntervalMilliseconds)
        {
            m_minFireIntervalMilliseconds = nMinFireIntervalMilliseconds;
            m_stopWatch = new Stopwatch();
            lock (m_eventFire)
            {
                m_eventFire.Add(eh, new DelegateInfo(1)); // we only want to sub once.
            }
        }

        internal Stopwatch StopWatch
        {
            get { return m_stopWatch; }
        }

        internal EventInfo CloneWithoutStopwatch()
        {
            EventInfo result = new EventInfo();
            result.m_minFireIntervalMilliseconds = m_minFireIntervalMilliseconds;
            lock (m_eventFire)
            {
                foreach (KeyValuePair<BaseSuperDelegate, DelegateInfo> kvp in m_eventFire)
                {
                    // The DelegateInfo object is added by reference. A later Subscribe or
                    // Unsubscribe on either instance changes the count that both instances see.
                    result.m_eventFire.Add(kvp.Key, kvp.Value);  
                }
            }
            
            lock(m_eventBufferLock)
            {
                // GetBuffer swaps in an empty list, so the pending events move to the clone and
                // this instance starts over empty. The nested lock is allowed because Monitor
                // locks are re-entrant.
                result.m_eventsBuffer = GetBuffer() as List<EventArgs>;
            }
            return result;
        }
        internal void Unsubscribe(BaseSuperDelegate eh)
        {
            // Matches are gathered here and removed after the loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            List<BaseSuperDelegate> rem = new List<BaseSuperDelegate>();

            lock (m_eventFire)
            {
                foreach (KeyValuePair<BaseSuperDelegate, DelegateInfo> kp in m_eventFire)
                {
                    if (kp.Key == eh)
                    {
                        // unsubscribe
                        kp.Value.RefCount = kp.Value.RefCount - 1;

                        // For example, a count of 2 drops to 1 and the entry stays, while a count
                        // of 1 drops to 0 and the entry is removed. A delegate not in the table is
                        // ignored.
                        if (kp.Value.RefCount <= 0)
                        {
                            rem.Add(kp.Key);
                        }
                    }
                }

                foreach (BaseSuperDelegate del in rem)
                {
                    m_eventFire.Remove(del);
                }
            }
        }
        internal void Subscribe(BaseSuperDelegate eh)
        {
            bool added = false;
            lock (m_eventFire)
            {
                // A repeat subscription raises the existing count instead of adding a second
                // entry. Subscribing the same delegate three times leaves one entry with a count
                // of 3, which TotalSubscribers counts as 3.
                foreach (KeyValuePair<BaseSuperDelegate, DelegateInfo> kp in m_eventFire)
                {
                    if (kp.Key == eh)
                    {
                        kp.Value.RefCount = kp.Value.RefCount + 1;
                        added = true;
                    }
                }
                if (!added)
                {
                    m_eventFire.Add(eh, new DelegateInfo(1));
                }
            }
        }
        internal int TotalSubscribers()
        {
            int nCount = 0;
            lock (m_eventFire)
            {
                foreach (KeyValuePair<BaseSuperDelegate, DelegateInfo> kp in m_eventFire)
                {
                    nCount += kp.Value.RefCount;
                }
            }
            return nCount;
        }

        /// <summary>
        /// Returns a snapshot of the distinct delegates, each listed once whatever its count, and
        /// none whose count has fallen to 0 (a clone's Unsubscribe lowers the shared count without
        /// removing this table's entry). Callers can then invoke them outside the lock while other
        /// threads subscribe or unsubscribe.
        /// </summary>
        internal List<BaseSuperDelegate> FireList()
        {
            List<BaseSuperDelegate> lstFireDelegatesList = new List<BaseSuperDelegate>();
            lock (m_eventFire)
            {
                foreach (KeyValuePair<BaseSuperDelegate, DelegateInfo> kp in m_eventFire)
                {
                    if (kp.Value.RefCount > 0)
                        lstFireDelegatesList.Add(kp.Key);
                }
            }
            return lstFireDelegatesList;
        }

        public IList<EventArgs> GetBuffer()
        {
            IList<EventArgs> ret;
            lock (m_eventBufferLock)
            {
                // The caller gets the current list itself, and Buffer writes only into the
                // replacement. The list is empty, not null, when nothing was buffered.
                ret = m_eventsBuffer;
                m_eventsBuffer = new List<EventArgs>();
            }
            return ret;
        }

        public void Buffer(IList<EventArgs> eventArgsList)
        {
            lock (m_eventBufferLock)
            {
                m_eventsBuffer.AddRange(eventArgsList);
                // Keeps only the newest 10,000 arguments. With 9,990 held and 30 added, the 20
                // oldest are dropped from the front.
                while (m_eventsBuffer.Count > 10000)
                    m_eventsBuffer.RemoveAt(0);
            }
        }
    }
}
