using System;
using Ixmebex.Helpers;

namespace Ixmebex
{
    /// <summary>
    /// Class to help with refreshing from log file after job has been saved
    /// </summary>
    [Serializable()]
    public class FireJobSaveEventArgs : EventArgs
    {
        /// <summary>
        /// Both constructors always overwrite these fields, so the initial values are never
        /// observed.
        /// </summary>
        private bool m_bLogSavedJob = false;
        private PCInstrumentTime m_TimeStamp = PCInstrumentTime.MinValue;

        #region Constructor(s)
        /// <summary>
        /// ctor for FireJobSaveEventArgs - default (LogSavedJob = true)
        /// </summary>
        public FireJobSaveEventArgs(PCInstrumentTime time)
        {
            // This overload always asks for the saved job to be logged; use the two-argument form
            // to turn that off.
            m_bLogSavedJob = true;
            m_TimeStamp = time;
        }
        /// <summary>
        /// ctor for FireJobSaveEventArgs - with bLogSavedJob specified by caller
        /// </summary>
        public FireJobSaveEventArgs(PCInstrumentTime time, bool bLogSavedJob)
        {
            m_bLogSavedJob = bLogSavedJob;
            m_TimeStamp = time;
        }
        #endregion Constructor(s)

        #region Public properties
        public PCInstrumentTime TimeStamp
        {
            get
            {
	            return m_TimeStamp;
            }
        }
        public bool LogSavedJob
        {
            get
            {
	            return m_bLogSavedJob;
            }
        }
        #endregion Public properties
    }

}
