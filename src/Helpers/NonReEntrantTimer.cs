/*
 * Wraps System.Timers.Timer so that its own Elapsed event never runs twice at once. Each tick of
 * the inner timer goes through one handler that claims a busy flag atomically, raises Elapsed and
 * releases the flag; a tick that arrives while a previous handler is still running is dropped.
 * Start, Stop, AutoReset and Interval pass through to the inner timer, with any exception logged
 * instead of thrown.
 */
using System;
using System.Threading;

namespace Ixmebex.Helpers
{
    public class NonReEntrantTimer
    {
        #region Delegates and Events

        public event System.Timers.ElapsedEventHandler Elapsed;
        #endregion 

        #region Fields
        private System.Timers.Timer m_Timer = new System.Timers.Timer();
        /// <summary>
        /// 0 means idle and 1 means a handler is running; only the thread that changed it from 0 to
        /// 1 resets it.
        /// </summary>
        private int m_nBusy = 0;
        #endregion 

        #region Constructors

        /// <summary>
        /// Leaves the inner timer at its library defaults (100 ms interval, AutoReset true) until
        /// Interval is set.
        /// </summary>
        public NonReEntrantTimer()
        {
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(m_Timer_Elapsed);
        }
        public NonReEntrantTimer(double interval)
        {
            m_Timer.Interval = interval;
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(m_Timer_Elapsed);
        }

        #endregion 

        #region Properties

        public bool IsEnabled
        {
            get
            {
                return m_Timer.Enabled;
            }
        }
        public bool AutoReset
        {
            get
            {
                bool bResult = false;
                try
                {
                    bResult = m_Timer.AutoReset;
                }
                catch (Exception ex)
                {
                    WindowsEvent.Log(ex);
                }
                return bResult;
            } 
            set
            {
                try
                {
                    m_Timer.AutoReset = value;
                }
                catch (Exception ex)
                {
                    WindowsEvent.Log(ex);
                }
            }
        }
        public double Interval
        {
            get
            {
                double dResult = 0;
                try
                {
                    dResult = m_Timer.Interval;
                }
                catch (Exception ex)
                {
                    WindowsEvent.Log(ex);
                }
                return dResult;
            }
            set
            {
                try
                {
                    // System.Timers.Timer rejects an interval of zero or less with an exception;
                    // here it is logged and the previous interval stays.
                    m_Timer.Interval = value;
                }
                catch (Exception ex)
                {
                    WindowsEvent.Log(ex);
                }
            }
        }

        #endregion 

        #region Methods
        public void Start()
        {
            try
            {
                m_Timer.Start();
            }
            catch (Exception ex)
            {
                WindowsEvent.Log(ex);
            }
        }

        public void Stop()
        {
            try
            {
                m_Timer.Stop();
            }
            catch (Exception ex)
            {
                WindowsEvent.Log(ex);
            }
        }
        #endregion 

        #region Event Handlers

        private void m_Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            bool bAcquired = false;
            try
            {
                // Atomically swaps 1 into the flag only if it was 0. A nonzero result means
                // another thread is inside, so this tick is skipped, not queued.
                int iResult = Interlocked.CompareExchange(ref m_nBusy, 1, 0);
                if (iResult != 0)
                {
                    return;
                }
                bAcquired = true;
                if (Elapsed != null)
                {
                    Elapsed(sender, e);
                }
            }
            catch (Exception ex)
            {
                WindowsEvent.Log(ex);
            }            
            finally
            {
                // Reset only when this call set the flag, so a skipped tick cannot clear another
                // thread's claim; it still runs if a handler threw.
                if (bAcquired)
                {
                    m_nBusy = 0;
                }
            }
        }
        #endregion 
    }
}
