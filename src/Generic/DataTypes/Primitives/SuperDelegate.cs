using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using Ixmebex.Generic.Event;

namespace Ixmebex.Generic.DataTypes.Primitives
{
    [Serializable]
    public class SuperDelegate
    {
        #region Subscriptions
        // Firing key is the minimum fire interval
        // m_firingTable: time interval containing an EventInfo of info about subscribers to this interval
        // m_firingTable is only to be used when within m_firingTableLock, so we need not declare it as 'volatile'
        private readonly Dictionary<long/*MinFireIntervalInMs*/, EventInfo> m_firingTable = new Dictionary<long, EventInfo>();
        //
        private readonly object m_firingTableLock = new object();

        // For serialisation
        private SuperDelegate()
        {
        }


        [ThreadStatic]
        static uint s_tlsbTransactionDepthCount;
        [ThreadStatic]
        static Dictionary<SuperDelegate, HashSet<long>> s_tlsbSuperDelegatesInTransaction;

        [ThreadStatic]
        static Dictionary<BaseSuperDelegate, List<FireInfo>> s_tlsbTransactionFireInfo;

        /// <summary>
        /// Will remain zero if not started
        /// </summary>
        public static uint TransactionDepthCount
        {
            get { return s_tlsbTransactionDepthCount; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of delegate - handy for finding which delegate is involved with your error messages when
        /// subscription exceptions occur </param>
        public SuperDelegate(String name)
        {
            // A null or empty name falls back to a placeholder so that log messages still identify
            // the delegate.
            m_delegateName = String.IsNullOrEmpty(name) ? "<Unknown>" : name;
        }

        private readonly String m_delegateName;

        /// <summary>
        /// The delegate name given in the constructor
        /// </summary>
        public String DelegateName
        {
            get { return m_delegateName; }
        }

        public void RemoveAllSubscribers()
        {
            lock (m_firingTableLock)
            {
                m_firingTable.Clear();
            }
        }


        public void SubscribeTo(BaseSuperDelegate eh, Int64 nMinFireIntervalMs)
        {
            SubscribeTo(eh, nMinFireIntervalMs, null, null);
        }

        /// <summary>
        /// </summary>
        /// <param name="eh"> </param>
        /// <param name="nMinFireIntervalMilliseconds">
        /// Specified in milliseconds
        /// 0 = Publish ASAP (default)
        /// n = At least this number of milliseconds between firings
        /// </param>
        /// <param name="eventArgsList">If this list isn't empty or null and the optional sender param isn't null, 
        /// then the func will replicate the buffering process as if the delegate had already fired before you registered
        /// on it. This is in case you want the delegate to fire with the appropriate state of parameters.</param>
        /// <param name="sender"></param>
        public void SubscribeTo(BaseSuperDelegate eh, Int64 nMinFireIntervalMilliseconds, List<EventArgs> eventArgsList, object sender)
        {
            if (eh == null) return;
            // Unique subscribe key is the minimum fire interval
            // If a subscription with that key already exists, just add the delegate reference to it

            EventInfo eventInfo;
            // m_firingTable can have subscribers applied or removed in an asynchronous thread
            lock (m_firingTableLock)
            {
                long nKey = GenerateKey(nMinFireIntervalMilliseconds);
                // Subscribers that share the same minimum interval share one EventInfo, and with
                // it one stopwatch and one buffer.
                if (m_firingTable.ContainsKey(nKey))
                {
                    // This key exists, just add the delegate
                    eventInfo = m_firingTable[nKey];
                    eventInfo.Subscribe(eh);
                }
                else
                {
                    // New Key
                    eventInfo = new EventInfo(eh, nMinFireIntervalMilliseconds);
                    m_firingTable.Add(nKey, eventInfo);
                }
            }

            // Replays earlier args through a private zero-interval delegate so that only the new
            // subscriber receives them. Existing subscribers are not notified again.
            if (eventArgsList != null && eventArgsList.Count > 0 && sender != null)
            {
                SuperDelegate sd = new SuperDelegate(DelegateName + "_subscribing");
                sd.SubscribeTo(eh, 0, null, null);
                foreach (EventArgs eventArgs in eventArgsList)
                {
                    sd.Fire(sender, eventArgs);
                }
                sd.UnSubscribeTo(eh);
            }
        }

        public void UnSubscribeTo(BaseSuperDelegate eh)
        {
            lock (m_firingTableLock)
            {
                Dictionary<long, EventInfo>.KeyCollection keys = m_firingTable.Keys;
                // Removes the subscriber from every interval it was registered under.
                foreach (long nKey in keys)
                {
                    EventInfo e = m_firingTable[nKey];
                    e.Unsubscribe(eh);
                }
            }
        }

        public void UnSubscribeTo(BaseSuperDelegate eh, Int64 nMinFireIntervalMilliseconds)
        {
            // m_firingTable can have subscribers applied or removed in an asynchronous thread
            lock (m_firingTableLock)
            {
                long nKey = GenerateKey(nMinFireIntervalMilliseconds);
                if (m_firingTable.ContainsKey(nKey))
                {
                    // This subscription exists, remove the delegate from it
                    EventInfo e = m_firingTable[nKey];
                    e.Unsubscribe(eh);
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="eventArgs">
        /// </param>
        public void Fire(object sender, EventArgs eventArgs)
        {
            Fire(sender, new List<EventArgs> { eventArgs });
        }

        /// <summary>
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="eventArgsList">
        /// </param>
        public void Fire(object sender, IList<EventArgs> eventArgsList)
        {
            try
            {
                // Exceptions are logged rather than thrown, so a failing notification never
                // reaches the caller of Fire.
                FireInternal(sender, TargetsPassedMinFiringInterval(eventArgsList));
            }
            catch (Exception ex)
            {
                Ixmebex.Helpers.WindowsEvent.Log(ex);
            }

        }
        /// <summary>
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="targetsPassedMinFiringInterval"> </param>
        private void FireInternal(object sender, Dictionary<long, EventInfo> targetsPassedMinFiringInterval)
        {
            // Now loop through the interval times that have expired just now and fire all the target delegates
            foreach (long nInterval in targetsPassedMinFiringInterval.Keys)
            {
                EventInfo ei = targetsPassedMinFiringInterval[nInterval];
                // A failure in one interval is logged and the remaining intervals still fire.
                try
                {
                    List<BaseSuperDelegate> invocationList = ei.FireList();

                    // Going over 30 subscribers on one interval is logged as a warning, and the
                    // firing still goes ahead.
                    if (ei.TotalSubscribers() > 30)
                    {
                        string msg = "SuperDelegate.Fire \"" + DelegateName + "\" has more than 30 subscriptions\n\nSender = " + sender;
                        Ixmebex.Helpers.WindowsEvent.Log(msg, 1);
                    }
                    ActualFire(sender, invocationList, ei);
                }
                catch (Exception ex)
                {
                    Ixmebex.Helpers.WindowsEvent.Log(ex);
                }
            }
        }

        private void ActualFire(object sender, List<BaseSuperDelegate> invocationList, EventInfo ei)
        {
            IList<EventArgs> buffer = ei.GetBuffer();
            foreach (BaseSuperDelegate eh in invocationList)
            {
                FireInfo t = new FireInfo(eh, sender, buffer, new List<EventInfo> { ei }, DelegateName);
                if (s_tlsbTransactionDepthCount == 0)
                {
                    // Outside transaction
                    FirePrivate(t);
                }
                else
                {
                    // Inside a transaction, firings are queued per subscriber and delivered by
                    // EndTransaction.
                    if (!s_tlsbTransactionFireInfo.ContainsKey(t.Delegate))
                        s_tlsbTransactionFireInfo.Add(t.Delegate, new List<FireInfo>());
                    s_tlsbTransactionFireInfo[t.Delegate].Add(t);
                }
            }
        }

        /// <summary>
        /// Iterates through each firing interval checking if it has time to fire
        /// </summary>
        /// <param name="eventArgsList">
        /// </param>
        /// <returns>
        /// Those to be fired
        /// </returns>
        private Dictionary<long, EventInfo> TargetsPassedMinFiringInterval(IList<EventArgs> eventArgsList)
        {
            var timesUp = new Dictionary<long, EventInfo>();

            // m_firingTable can have subscribers applied or removed in an asynchronous thread
            lock (m_firingTableLock)
            {
                Dictionary<long, EventInfo>.KeyCollection keys = m_firingTable.Keys;
                foreach (long timeInterval in keys)
                {
                    EventInfo ei = m_firingTable[timeInterval];
                    // Args are buffered for every interval, including the ones that don't fire
                    // now, so nothing is lost between firings.
                    ei.Buffer(eventArgsList);
                    long nElapsedMilliseconds = ei.StopWatch.ElapsedMilliseconds;

                    bool bPreviouslyAddedToTransaction = PreviouslyAddedToTransaction(this, timeInterval);

                    // Fires when this interval is already part of the current transaction, has
                    // never fired (stopwatch not running), has waited longer than its minimum, or
                    // has a zero minimum. An interval of 500 with 320 ms elapsed is skipped, but
                    // its event args stay buffered for a later firing.
                    if (bPreviouslyAddedToTransaction || !ei.StopWatch.IsRunning || nElapsedMilliseconds > ei.m_minFireIntervalMilliseconds || ei.m_minFireIntervalMilliseconds == 0)
                    {
                        // Only the first firing of an interval inside a transaction restarts its
                        // stopwatch. Later fires in the same transaction pass through so their
                        // args join the one collapsed delivery.
                        if (bPreviouslyAddedToTransaction == false)
                        {
                            // First time we've been added to this transaction
                            ei.StopWatch.Reset();
                            ei.StopWatch.Start();

                            AddToTransactionIfInTransaction(this, timeInterval);
                        }

                        // A minimum time interval has elapsed for one of our subscribed delegates
                        // We'll collect up all the delegates for this elapsed time interval and fire them all at once
                        // Create a clone of the ei without its stopwatch
                        var refClone = ei.CloneWithoutStopwatch();
                        timesUp.Add(timeInterval, refClone);
                    }
                }
            }
            return timesUp;
        }

        private static void AddToTransactionIfInTransaction(SuperDelegate superDelegate, long nKey)
        {
            if (s_tlsbTransactionDepthCount > 0)
            {
                HashSet<long> s;
                if (s_tlsbSuperDelegatesInTransaction.TryGetValue(superDelegate, out s))
                {
                    s.Add(nKey);
                }
                else
                {
                    s_tlsbSuperDelegatesInTransaction.Add(superDelegate, new HashSet<long> { nKey });
                }
            }
        }

        private static bool PreviouslyAddedToTransaction(SuperDelegate superDelegate, long firingKey)
        {
            if (s_tlsbTransactionDepthCount == 0)
                return false;
            HashSet<long> s;
            if (s_tlsbSuperDelegatesInTransaction.TryGetValue(superDelegate, out s))
            {
                return s.Contains(firingKey);
            }
            return false;
        }

        public int SubscriberCount
        {
            get
            {
                int count = 0;
                lock (m_firingTableLock)
                {
                    // Null entries are skipped when counting.
                    if (m_firingTable.Count > 0)
                    {
                        Dictionary<long, EventInfo>.KeyCollection keys = m_firingTable.Keys;
                        foreach (long key in keys)
                        {
                            EventInfo eventInfo = m_firingTable[key];
                            if (eventInfo != null)
                            {
                                count += eventInfo.TotalSubscribers();
                            }
                        }
                    }
                }
                return count;
            }
        }




        internal static void StartTransaction()
        {
            // The per-thread tables are created lazily on first use on each thread. ThreadStatic
            // fields start out null on every thread.
            if (s_tlsbTransactionFireInfo == null)
            {
                s_tlsbTransactionDepthCount = 0;
                s_tlsbTransactionFireInfo = new Dictionary<BaseSuperDelegate, List<FireInfo>>();
                s_tlsbSuperDelegatesInTransaction = new Dictionary<SuperDelegate, HashSet<long>>();
            }

            ++s_tlsbTransactionDepthCount;
        }


        internal static void EndTransaction()
        {
            try
            {
                // The depth is per thread. Delivery happens only when the outermost transaction
                // ends. Calling this without a matching StartTransaction makes the uint wrap round
                // instead of reaching zero.
                --s_tlsbTransactionDepthCount;

                if (s_tlsbTransactionDepthCount == 0)
                {
                    // Collapse the firings for this transaction
                    List<FireInfo> fireInfoList = new List<FireInfo>();
                    foreach (KeyValuePair<BaseSuperDelegate, List<FireInfo>> kvp in s_tlsbTransactionFireInfo)
                    {
                        var eventArgsList = new List<EventArgs>();
                        var eventInfoList = new List<EventInfo>();
                        foreach (FireInfo fi in kvp.Value)
                        {
                            eventArgsList.AddRange(fi.Eventargs);
                            eventInfoList.AddRange(fi.Eventinfo);
                        }

                        // Each subscriber gets one call with every buffered arg from the
                        // transaction, in firing order. The sender is null and the name is fixed
                        // because several sources may have been merged.
                        FireInfo fireInfo = new FireInfo(kvp.Key, null, eventArgsList, eventInfoList, "Transaction!");
                        fireInfoList.Add(fireInfo);
                    }
                    // Both tables are cleared before delivery. A subscriber that fires again from
                    // inside its handler then runs outside any transaction.
                    s_tlsbTransactionFireInfo.Clear();
                    s_tlsbSuperDelegatesInTransaction.Clear();

                    foreach (FireInfo fireInfo in fireInfoList)
                        FirePrivate(fireInfo);
                }
            }
            catch (Exception ex)
            {
                Ixmebex.Helpers.WindowsEvent.Log(ex);
            }
        }

        #endregion

        /// <summary>
        /// The key is the interval itself. 0 and 500 make two separate entries.
        /// </summary>
        private long GenerateKey(long nMinFireIntervalMilliseconds)
        {
            return nMinFireIntervalMilliseconds;
        }

        /// <summary>
        /// Any failure from the subscriber removes it from every interval it was fired through,
        /// then logs the failure. This method never throws.
        /// </summary>
        private static void FirePrivate(FireInfo fireInfo)
        {
            try
            {
                if (fireInfo == null) return;

                BaseSuperDelegate d = fireInfo.Delegate;
                List<EventInfo> fireInfoInfo = fireInfo.Eventinfo;

                string stackTrace = "";
                try
                {
                    // Invoked with the sender given to Fire; a transaction's collapsed delivery
                    // carries a null sender.
                    if (d != null)
                        d.Invoke(fireInfo.Sender, fireInfo.Eventargs);
                }
                catch (SerializationException se)
                {
                    foreach (EventInfo ei in fireInfoInfo)
                    {
                        ei.Unsubscribe(d);
                    }

                    string msg = "DecimatedDelegate.Fire \"" + fireInfo.DelegateName + "\" EVENTARGS CONTAINS DATA THAT IS NOT MARKED AS SERIALIZABLE\n\n" + se + "\n\nOurStack:" + stackTrace;
                    Ixmebex.Helpers.WindowsEvent.Log(msg, 2);
                }
                // Remove the target of the call if a RemotingException is thrown
                catch (RemotingException re)
                {
                    foreach (EventInfo ei in fireInfoInfo)
                    {
                        ei.Unsubscribe(d);
                    }

                    string msg = "DecimatedDelegate.Fire \"" + fireInfo.DelegateName + "\" Could be either:\n \"Cannot call non-public or static methods remotely\"\n         ... or : InitializeLifetimeService not returning null on target of invocation\n\n" + re + "\n\nOurStack:" + stackTrace;
                    Ixmebex.Helpers.WindowsEvent.Log(msg, 3);
                }
                catch (Exception e)
                {
                    foreach (EventInfo ei in fireInfoInfo)
                    {
                        ei.Unsubscribe(d);
                    }
                    Ixmebex.Helpers.WindowsEvent.Log(e);
                }
            }
            catch (Exception ex)
            {
                Ixmebex.Helpers.WindowsEvent.Log(ex);
            }
        }


        private static string GetStackTrace(int nMaxDepth)
        {
            string stackTrace = string.Empty;
            StackTrace st = new StackTrace(0, true);
            // Frame 0 is this method, so counting starts at 1. nMaxDepth is an exclusive bound on
            // the frame index.
            for (int nFrame = 1; nFrame < st.FrameCount && nFrame < nMaxDepth; ++nFrame)
            {
                StackFrame frame = st.GetFrame(nFrame);
                string FileName = frame.GetFileName();
                if (FileName == null) FileName = string.Empty;
                else FileName = Path.GetFileName(FileName);
                string LineNum = frame.GetFileLineNumber().ToString();
                string strMethod = string.Empty;
                if (frame.GetMethod() != null) strMethod = frame.GetMethod().ToString();
                stackTrace += string.Format("{0} {1} {2}\r\n", FileName, LineNum, strMethod);
            }
            return stackTrace;
        }
    }
}
