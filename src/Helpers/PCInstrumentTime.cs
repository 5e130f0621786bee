/*
 * Pairs a PC clock reading with an instrument time for one moment; both are fixed at construction
 * and only read afterwards.
 */
using System;

namespace Ixmebex.Helpers
{
    /// <summary>
    /// One moment as both the PC's clock and the instrument's time saw it.
    /// </summary>
    [Serializable]
    public struct PCInstrumentTime
    {
        /// <summary>
        /// Pairs CommonTime.MinValue with InstrumentTime.MinValue; TimeTests expect
        /// CommonTime.MinValue to report IsValid false.
        /// </summary>
        public static readonly PCInstrumentTime MinValue = new PCInstrumentTime(CommonTime.MinValue, InstrumentTime.MinValue);

        private readonly CommonTime m_PCTime;
        private readonly InstrumentTime m_InstrumentTime;

        public PCInstrumentTime(CommonTime pcTime, InstrumentTime instrumentTime)
        {
            m_PCTime = pcTime;
            m_InstrumentTime = instrumentTime;
        }

        public CommonTime PCTime
        {
            get { return m_PCTime; }
        }

        public InstrumentTime InstrumentTime
        {
            get { return m_InstrumentTime; }
        }
    }
}
