/*
 * Records out-of-order lock acquisitions and reports them to the Windows event log in batches.
 * LevelledLockInfo identifies a lock by level and name. LevelledLockProblemInfo pairs the lock
 * being acquired with one already held, plus push/pop and read/write flags; both types compare by
 * value and leave out the timestamp and count. LevelledLockProblemCounter keeps one entry per
 * distinct problem under a single lock object and bumps its count on repeats, while a
 * non-reentrant ten-minute timer drains the list, sorts the copies by time and logs each one.
 */
namespace Ixmebex.Helpers
{
    #region Using Declarations
    using System;
    #endregion Using Declarations

    /// <summary>
    /// Classes for storing details of lock assertion/avoidance problems; 
    /// specifically exceptions thrown in LevelledReaderWriterLockSlim.PushLevel() and LevelledReaderWriterLockSlim.PopLevel()
    /// </summary>
    public class LevelledLockInfo
    {
        public LevelledLockInfo(double level, string name)
        {
            Level = level;
            Name = name;
        }

        public LevelledLockInfo(LevelledLockInfo src)
        {
            Level = src.Level;
            Name = src.Name;
        }

        public double Level { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Name must be non-null here, since its GetHashCode is called directly; the hash uses the
        /// same two members as Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode() ^ this.Level.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            LevelledLockInfo lhs = obj as LevelledLockInfo;

            if (lhs == null)
            {
                return false;
            }

            // Level is a double compared with ==, so 1.0 and 1.0000001 count as different locks.
            if ((this.Name == lhs.Name) && (this.Level == lhs.Level))
            {
                return true;
            }

            return false;
        }
        public override string ToString()
        {
            return string.Format("[level={0}, name={1}]", this.Level, this.Name);
        }
        public static bool operator ==(LevelledLockInfo lhs, LevelledLockInfo rhs)
        {
            bool bResult = false;

            // Object.Equals is used for the null checks because writing lhs == null here would
            // call this operator again and recurse.
            if (Object.Equals(lhs, null))
            {
                if (Object.Equals(rhs, null))
                {
                    bResult = true;            // null == null = true
                }
                else
                {
                    bResult = false;
                }
            }
            else if (Object.Equals(rhs, null))
            {
                bResult = false;
            }
            else
            {
                bResult = ((lhs.Name == rhs.Name) && (lhs.Level == rhs.Level));
            }

            return (bResult);
        }

        public static bool operator !=(LevelledLockInfo lhs, LevelledLockInfo rhs)
        {
            bool bResult = false;

            if (Object.Equals(lhs, null))
            {
                if (Object.Equals(rhs, null))
                {
                    bResult = false;           // null == null = true
                }
                else
                {
                    bResult = true;
                }
            }
            else if (Object.Equals(rhs, null))
            {
                bResult = true;
            }
            else
            {
                bResult = ((lhs.Name != rhs.Name) || (lhs.Level != rhs.Level));
            }

            return (bResult);
        }
    }

    public class LevelledLockProblemInfo
    {
        /// <summary>
        /// NumberOfOccurrences starts at 1 for this first sighting, and TimeStamp is taken in UTC
        /// at construction.
        /// </summary>
        public LevelledLockProblemInfo(bool bPush, RW rwFlag, LevelledLockInfo acquiringLock, LevelledLockInfo alreadyOwnedLock)
        {
            Push = bPush;
            ReadWriteFlag = rwFlag;
            AcquiringLock = acquiringLock;
            AlreadyOwnedLock = alreadyOwnedLock;
            TimeStamp = DateTime.UtcNow;
            NumberOfOccurrences = 1;
        }

        /// <summary>
        /// Used for snapshots. It builds new LevelledLockInfo objects, so both lock members must be
        /// non-null, and later changes to the counter's entries do not reach the copy.
        /// </summary>
        public LevelledLockProblemInfo(LevelledLockProblemInfo src)
        {
            Push = src.Push;
            ReadWriteFlag = src.ReadWriteFlag;
            AcquiringLock = new LevelledLockInfo(src.AcquiringLock);
            AlreadyOwnedLock = new LevelledLockInfo(src.AlreadyOwnedLock);
            TimeStamp = src.TimeStamp;
            NumberOfOccurrences = src.NumberOfOccurrences;
        }

        public bool Push { get; set; }
        public RW ReadWriteFlag { get; set; }
        public LevelledLockInfo AcquiringLock { get; set; }
        public LevelledLockInfo AlreadyOwnedLock { get; set; }
        public DateTime TimeStamp { get; set; }
        public int NumberOfOccurrences { get; set; }

        public override int GetHashCode()
        {
            // Leaves out TimeStamp and NumberOfOccurrences, as Equals does, so a repeated problem
            // hashes the same after its count and time change; both lock members must be non-null.
            return this.AcquiringLock.GetHashCode() ^ this.AlreadyOwnedLock.GetHashCode() ^ (int)ReadWriteFlag ^ (this.Push ? 1 : 0);
        }
        public override bool Equals(object obj)
        {
            LevelledLockProblemInfo lhs = obj as LevelledLockProblemInfo;

            if (lhs == null)
            {
                return false;
            }

            // These use LevelledLockInfo's value operators, so two problems match when their locks
            // have equal level and name, whatever their time or count.
            if ((this.AcquiringLock == lhs.AcquiringLock) 
                && (this.AlreadyOwnedLock == lhs.AlreadyOwnedLock)
                && (this.ReadWriteFlag == lhs.ReadWriteFlag) 
                && (this.Push == lhs.Push))
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            // Example: Push true, RW.Read, acquiring [level=2, name=A] and owned [level=5, name=B]
            // give the header LevelledReaderWriterLockSlim.PushLevel.EnterRead, then the two locks
            // and the occurrence count. Any flag other than Read prints EnterWrite.
            string detailString =
                    "LevelledReaderWriterLockSlim." +
                    (this.Push ? "PushLevel" : "PopLevel") +
                    (this.ReadWriteFlag == RW.Read ? ".EnterRead" : ".EnterWrite") +
                    " Levelled Lock Exception" + "\r\n" + "\r\n" +
                    " Out of order lock acquisition: Attempt to acquire lock " + this.AcquiringLock.ToString() + " while the thread already owns lock " + this.AlreadyOwnedLock.ToString() + "\r\n" + "\r\n" +
                    " >>> Number of Occurrences = " + this.NumberOfOccurrences.ToString();

            return (detailString);
        }

        public static bool operator ==(LevelledLockProblemInfo lhs, LevelledLockProblemInfo rhs)
        {
            bool bResult = false;

            if (Object.Equals(lhs, null))
            {
                if (Object.Equals(rhs, null))
                {
                    bResult = true;            // null == null = true
                }
                else
                {
                    bResult = false;
                }
            }
            else if (Object.Equals(rhs, null))
            {
                bResult = false;
            }
            else
            {
                // The operators mirror Equals on the same four members, so the list search in
                // LevelledLockProblemCounter.Add treats a repeat as the same entry.
                bResult =
                       (lhs.AcquiringLock == rhs.AcquiringLock)
                    && (lhs.AlreadyOwnedLock == rhs.AlreadyOwnedLock)
                    && (lhs.ReadWriteFlag == rhs.ReadWriteFlag)
                    && (lhs.Push == rhs.Push);
            }

            return (bResult);
        }

        public static bool operator !=(LevelledLockProblemInfo lhs, LevelledLockProblemInfo rhs)
        {
            bool bResult = false;

            if (Object.Equals(lhs, null))
            {
                if (Object.Equals(rhs, null))
                {
                    bResult = false;           // null == null = true
                }
                else
                {
                    bResult = true;
                }
            }
            else if (Object.Equals(rhs, null))
            {
                bResult = true;
            }
            else
            {
                bResult =
                    (lhs.AcquiringLock != rhs.AcquiringLock)
                    || (lhs.AlreadyOwnedLock != rhs.AlreadyOwnedLock)
                    || (lhs.ReadWriteFlag != rhs.ReadWriteFlag)
                    || (lhs.Push != rhs.Push);
            }

            return (bResult);
        }
    }

    public class LevelledLockProblemInfoSorter : System.Collections.Generic.IComparer<LevelledLockProblemInfo>
    {
        public LevelledLockProblemInfoSorter()
        { 
        }

        public int Compare(LevelledLockProblemInfo problemA, LevelledLockProblemInfo problemB)
        {
            // Ascending by TimeStamp, and equal stamps return 0. List.Sort is not stable, so the
            // relative order of equal stamps after sorting is not fixed.
            if (problemA.TimeStamp < problemB.TimeStamp)
            {
                // A before B
                return (-1);
            }
            else if (problemA.TimeStamp == problemB.TimeStamp)
            {
                // A = B
                return (0);
            }
            else
            {
                // A after B
                return (1);
            }
        }
    }

    public class LevelledLockProblemCounter
    {
        /// <summary>
        /// One comparer instance serves all GetCopyOfProblemList calls; it is used outside the lock
        /// and holds no state.
        /// </summary>
        private LevelledLockProblemInfoSorter m_TimeStampSorter = new LevelledLockProblemInfoSorter();

        /// <summary>
        /// Every read or write of the problem list happens under this object, and neither the list
        /// nor its entries are handed out, only copies.
        /// </summary>
        private Object m_ListLock = new Object();
        private System.Collections.Generic.List<LevelledLockProblemInfo> m_LevelledLockProblemCounter = new System.Collections.Generic.List<LevelledLockProblemInfo>();

        /// <summary>
        /// The non-reentrant wrapper means that if the next tick arrives while a slow flush is
        /// still logging, that tick is skipped rather than run alongside it.
        /// </summary>
        private NonReEntrantTimer m_LevelledLockProblemFlushTimer = new NonReEntrantTimer(); 
        
        public LevelledLockProblemCounter()
        {
            try
            {
                // 600,000 ms is ten minutes. The timer is started here, so flushing begins as soon
                // as the counter is constructed; any exception is logged and swallowed.
                m_LevelledLockProblemFlushTimer.Interval = 600000; //10 mins
                m_LevelledLockProblemFlushTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_LevelledLockProblemFlushTimer_Elapsed);
                m_LevelledLockProblemFlushTimer.Start();
            }
            catch (Exception ex)
            {
                WindowsEvent.Log(ex);
            }
        }

        private void m_LevelledLockProblemFlushTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Passing true empties the shared list in the same locked step as the copy, so a
                // problem added after this point waits for the next flush rather than being lost
                // or logged twice.
                System.Collections.Generic.List<LevelledLockProblemInfo> localCopyOfProblems = GetCopyOfProblemList(true);

                foreach (LevelledLockProblemInfo problem in localCopyOfProblems)
                {
                    // Each problem is logged with its own most recent timestamp, in the time order
                    // set by the sort.
                    WindowsEvent.Log(problem.TimeStamp, problem.ToString());
                }
            }
            catch (Exception ex)
            {
                WindowsEvent.Log(ex, "m_LevelledLockProblemFlushTimer_Elapsed failed");
            }
        }

        /// <summary>
        /// Add a new problem to the queue in a threadsafe way
        /// </summary>
        public void Add(LevelledLockProblemInfo newProblemInfo)
        {
            bool bFound;
            int i;

            try
            {
                // Protect our shared resource with a lock
                lock (m_ListLock)
                {
                    bFound = false;
                    for (i = 0; i < m_LevelledLockProblemCounter.Count; i++)
                    {
                        // Matching uses the value operator, which ignores time and count. A match
                        // has its count raised and its TimeStamp moved to the newest sighting, and
                        // the new object is dropped.
                        if (m_LevelledLockProblemCounter[i] == newProblemInfo)
                        {
                            m_LevelledLockProblemCounter[i].NumberOfOccurrences++;
                            m_LevelledLockProblemCounter[i].TimeStamp = newProblemInfo.TimeStamp;
                            bFound = true;

                            break;
                        }
                    }

                    if (!bFound)
                    {
                        // A first sighting stores the caller's object itself, so changes the
                        // caller makes to it later show up in the list.
                        m_LevelledLockProblemCounter.Add(newProblemInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                WindowsEvent.Log(ex, "LevelledLockProblemCounter.Add() failed");
            }

            return;
        }

        /// <summary>
        /// Retrieve a copy of the problem list - thread safe
        /// </summary>
        public System.Collections.Generic.List<LevelledLockProblemInfo> GetCopyOfProblemList(bool bClearListAfterwards = false)
        {
            // If an exception is caught, it is logged and whatever was copied so far is returned,
            // possibly an empty list.
            System.Collections.Generic.List<LevelledLockProblemInfo> localProblemsCounter = new System.Collections.Generic.List<LevelledLockProblemInfo>();
            LevelledLockProblemInfo localProblemInfo;

            try
            {
                // Protect our shared resource with a lock
                lock (m_ListLock)
                {
                    foreach (LevelledLockProblemInfo problemInfo in m_LevelledLockProblemCounter)
                    {
                        localProblemInfo = new LevelledLockProblemInfo(problemInfo);
                        localProblemsCounter.Add(localProblemInfo);
                    }
                    // The copy is complete before clearing, and both happen inside the lock, so no
                    // entry is lost between the two steps.
                    if ((bClearListAfterwards) && (localProblemsCounter.Count > 0))
                    {
                        m_LevelledLockProblemCounter.Clear();
                    }
                }
                if (localProblemsCounter.Count > 0)
                {
                    // Sorting happens outside the lock on the private copies, keeping the lock
                    // short.
                    localProblemsCounter.Sort(m_TimeStampSorter);
                }
            }
            catch (Exception ex)
            {
                WindowsEvent.Log(ex, "LevelledLockProblemCounter.GetCopyOfProblemListThenClear() failed");
            }

            return (localProblemsCounter);
        }
        
        /// <summary>
        /// Clear the problem list - thread safe
        /// </summary>
        public void Clear()
        {
            try
            {
                // Protect our shared resource with a lock
                lock (m_ListLock)
                {
                    m_LevelledLockProblemCounter.Clear();
                }
            }
            catch (Exception ex)
            {
                WindowsEvent.Log(ex, "LevelledLockProblemCounter.Clear() failed");
            }
        }

        /// <summary>
        /// Flush the problems to the log
        /// </summary>
        public void Flush()
        {
            // Calls the handler directly with null sender and arguments, bypassing the timer's
            // reentrancy guard. It can overlap a timer flush, but the locked copy-and-clear hands
            // each entry to only one of them.
            m_LevelledLockProblemFlushTimer_Elapsed(null, null);
        }
    }
}
