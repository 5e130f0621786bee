/*
 * Represents a point in time as a tick count tagged with the identity of the clock that produced
 * it, so that times from different clocks are not silently mixed. The constructor decides
 * validity: an originator of -1, or a tick count at either long extreme, gives an invalid time
 * whose originator is forced to -1. Arithmetic saturates at the long limits through private
 * helpers, and a saturated result passes back through the constructor and becomes invalid.
 * Ordering operations throw when the operands carry two different real originators, while equality
 * just compares originator and ticks. ToString and TryParse convert to and from a
 * seconds/originator text form.
 */
using System;

namespace Ixmebex.Helpers
{
    [Serializable]
    public struct InstrumentTime : IComparable, IComparable<InstrumentTime>, IEquatable<InstrumentTime>
    {
        #region Statics

         /// <summary>
         /// Both sentinels carry originator -1, so they are invalid and can be compared with a time
         /// from any originator; their ticks sit at the long extremes that the saturating helpers
         /// clamp to.
         /// </summary>
         public static readonly InstrumentTime MinValue = new InstrumentTime(long.MinValue, -1);

        public static readonly InstrumentTime MaxValue = new InstrumentTime(long.MaxValue, -1);

        #endregion 

        #region Fields

        /// <summary>
        /// Set by the constructor rules or the IsValid setter; a default struct value has it false
        /// with zero ticks and originator 0, not -1, so that default still blocks comparison with
        /// other real originators.
        /// </summary>
        private bool m_bIsValid;
        
        private long m_nInstrumentTicks;
        
        private long m_nOriginatorUID;
        #endregion

        #region Ctor
        public InstrumentTime(long ticks, long originatorUID)
        {
            // Example: new InstrumentTime(500, -1) keeps 500 ticks but is invalid; new
            // InstrumentTime(long.MaxValue, 7) is invalid and its originator becomes -1, so it no
            // longer blocks comparison with other originators.
            if ((originatorUID == -1) || (ticks == long.MinValue) || (ticks == long.MaxValue))
            {
                m_nInstrumentTicks = ticks;
                m_bIsValid = false;
                m_nOriginatorUID = -1;
            }
            else
            {
                m_nInstrumentTicks = ticks;
                m_bIsValid = true;
                m_nOriginatorUID = originatorUID;
            }
        }
        #endregion 

        #region Method - Add

        public InstrumentTime Add(TimeSpan value)
        {
            return AddTicks(value.Ticks);
        }

        public InstrumentTime AddMilliseconds(double value)
        {
            // Milliseconds are scaled by 10,000 ticks each and the cast truncates toward zero, so
            // AddMilliseconds(0.00005) gives 0.5 ticks and adds nothing.
            return AddTicks((long)(value * TimeSpan.TicksPerMillisecond));
        }

        public InstrumentTime AddTicks(long value)
        {
            // The originator is carried over and the constructor re-checks validity: an addition
            // that saturates at long.MaxValue produces an invalid time with originator -1.
            return new InstrumentTime(SafeAddInt64(m_nInstrumentTicks, value), m_nOriginatorUID);
        }

        public static int Compare(InstrumentTime t1, InstrumentTime t2)
        {
            // Only two real and different originators are rejected; if either side is -1 (invalid
            // or a sentinel), ticks are compared directly. Example: 100/5 against 200/7 throws,
            // while 100/5 against MinValue returns 1.
            if ((t1.m_nOriginatorUID != t2.m_nOriginatorUID) && (t1.m_nOriginatorUID != -1) && (t2.m_nOriginatorUID != -1))
            {
                throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + t1 + " " + t2);
            }
            else
            {
                return t1.m_nInstrumentTicks.CompareTo(t2.m_nInstrumentTicks);
            }
        }

        public int CompareTo(object value)
        {
            if (value is InstrumentTime)
            {
                InstrumentTime val = (InstrumentTime)value;
                if ((m_nOriginatorUID != val.m_nOriginatorUID) && (m_nOriginatorUID != -1) && (val.m_nOriginatorUID != -1))
                {
                    throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + this + " " + val);
                }
                else
                {
                    return m_nInstrumentTicks.CompareTo(val.m_nInstrumentTicks);
                }
            }
            else
            {
                // Any argument that is not an InstrumentTime, including null, yields int.MaxValue,
                // so this instance orders after it.
                return int.MaxValue;
            }
        }

        public int CompareTo(InstrumentTime value)
        {
            if ((m_nOriginatorUID != value.m_nOriginatorUID) && (m_nOriginatorUID != -1) && (value.m_nOriginatorUID != -1))
            {
                throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + this + " " + value);
            }
            else
            {
                return m_nInstrumentTicks.CompareTo(value.m_nInstrumentTicks);
            }
        }

        /// <summary>
        /// Equals Ticks AND ID must match
        /// </summary> 
        public bool Equals(InstrumentTime value)
        {
            // Validity is not compared as such, so two invalid times with the same ticks are equal
            // even if they were built from different originators, because the constructor set both
            // originators to -1.
            return (m_nOriginatorUID == value.m_nOriginatorUID) && (m_nInstrumentTicks == value.m_nInstrumentTicks);
        }

        /// <summary>
        /// Equals Ticks AND ID must match
        /// </summary> 
        public override bool Equals(object value)
        {
            if (value is InstrumentTime)
            {
                InstrumentTime val = (InstrumentTime)value;
                return (m_nOriginatorUID == val.m_nOriginatorUID) && (m_nInstrumentTicks == val.m_nInstrumentTicks);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // XOR of the same two fields that Equals compares, so equal values always hash alike.
            return m_nOriginatorUID.GetHashCode() ^ m_nInstrumentTicks.GetHashCode();
        }

        public static bool Equals(InstrumentTime t1, InstrumentTime t2)
        {
            return (t1.m_nOriginatorUID == t2.m_nOriginatorUID) && (t1.m_nInstrumentTicks == t2.m_nInstrumentTicks);
        }

        private long SafeAddInt64(long a, long b)
        {
            long result = long.MinValue;
            try
            {
                // The limits are checked before adding, so the checked addition cannot overflow.
                // For a negative b the sum would fall below long.MinValue when a < MinValue - b.
                // Example: a = long.MaxValue - 5 and b = 10 give long.MaxValue rather than an
                // exception.
                if (b < 0 && (a < (long.MinValue - b)))
                {
                    result = Int64.MinValue;
                }
                else if (b > 0 && (a > (Int64.MaxValue - b)))
                {
                    result = Int64.MaxValue;
                }
                else
                {
                    result = checked(a + b);
                }
            }
            catch (Exception e)
            {
                // After a logged exception the result stays long.MinValue, which makes any
                // InstrumentTime built from it invalid.
                WindowsEvent.Log(e);
            }
            return result;
        }

        private long SafeSubtractInt64(long a, long b)
        {
            long result = long.MinValue;
            try
            {
                // Mirror of SafeAddInt64: subtracting a positive b saturates at long.MinValue, and
                // subtracting a negative b saturates at long.MaxValue.
                if (b > 0 && (a < (Int64.MinValue + b)))
                {
                    result = Int64.MinValue;
                }
                else if (b < 0 && (a > (Int64.MaxValue + b)))
                {
                    result = Int64.MaxValue;
                }
                else
                {
                    result = checked(a - b);
                }
            }
            catch (Exception e)
            {
                WindowsEvent.Log(e);
            }
            return result;
        }

        public TimeSpan Subtract(InstrumentTime value)
        {
            if ((m_nOriginatorUID != value.m_nOriginatorUID) && (m_nOriginatorUID != -1) && (value.m_nOriginatorUID != -1))
            {
                throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + this + " " + value);
            }
            else
            {
                // Saturation clamps the difference of two far-apart times to the long range before
                // it becomes a TimeSpan, instead of overflowing.
                return new TimeSpan(SafeSubtractInt64(m_nInstrumentTicks, value.m_nInstrumentTicks));
            }
        }

        public InstrumentTime Subtract(TimeSpan value)
        {
            // No originator check is made; the result keeps this originator, and a saturated tick
            // count makes it invalid.
            return new InstrumentTime(SafeSubtractInt64(m_nInstrumentTicks, value.Ticks), m_nOriginatorUID);
        }

        public static InstrumentTime operator +(InstrumentTime d, TimeSpan t)
        {
            return d.Add(t);
        }

        public static TimeSpan operator -(InstrumentTime t1, InstrumentTime t2)
        {
            return t1.Subtract(t2);
        }

        public static InstrumentTime operator -(InstrumentTime d, TimeSpan t)
        {
            return d.Subtract(t);
        }

        /// <summary>
        /// Equals Ticks AND ID must match
        /// </summary> 
        public static bool operator ==(InstrumentTime t1, InstrumentTime t2)
        {
            return (t1.m_nOriginatorUID == t2.m_nOriginatorUID) && (t1.m_nInstrumentTicks == t2.m_nInstrumentTicks);
        }

        public static bool operator >(InstrumentTime d1, InstrumentTime d2)
        {
            if ((d1.m_nOriginatorUID != d2.m_nOriginatorUID) && (d1.m_nOriginatorUID != -1) && (d2.m_nOriginatorUID != -1))
            {
                throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + d1 + " " + d2);
            }
            else
            {
                return (d1.m_nInstrumentTicks > d2.m_nInstrumentTicks);
            }
        }

        public static bool operator >=(InstrumentTime d1, InstrumentTime d2)
        {
            if ((d1.m_nOriginatorUID != d2.m_nOriginatorUID) && (d1.m_nOriginatorUID != -1) && (d2.m_nOriginatorUID != -1))
            {
                throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + d1 + " " + d2);
            }
            else
            {
                return (d1.m_nInstrumentTicks >= d2.m_nInstrumentTicks);
            }
        }

        /// <summary>
        /// Equals Ticks AND ID must match
        /// </summary> 
        public static bool operator !=(InstrumentTime d1, InstrumentTime d2)
        {
            // Exact negation of ==, so the pair stays consistent with Equals.
            return (d1.m_nOriginatorUID != d2.m_nOriginatorUID) || (!(d1.m_nInstrumentTicks == d2.m_nInstrumentTicks));
        }

        public static bool operator <(InstrumentTime d1, InstrumentTime d2)
        {
            if ((d1.m_nOriginatorUID != d2.m_nOriginatorUID) && (d1.m_nOriginatorUID != -1) && (d2.m_nOriginatorUID != -1))
            {
                throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + d1 + " " + d2);
            }
            else
            {
                return (d1.m_nInstrumentTicks < d2.m_nInstrumentTicks);
            }
        }

        public static bool operator <=(InstrumentTime d1, InstrumentTime d2)
        {
            if ((d1.m_nOriginatorUID != d2.m_nOriginatorUID) && (d1.m_nOriginatorUID != -1) && (d2.m_nOriginatorUID != -1))
            {
                throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + d1 + " " + d2);
            }
            else
            {
                return (d1.m_nInstrumentTicks <= d2.m_nInstrumentTicks);
            }
        }
        #endregion 

        #region Properties

        public bool IsValid
        {
            get
            {
                return m_bIsValid;
            }
            // Setting this does not touch ticks or originator, so a time marked invalid here can
            // still block comparison with other originators.
            set
            {
                m_bIsValid = value;
            }
        }

        public long Ticks
        {
            get
            {
                return m_nInstrumentTicks;
            }
        }

        public long Originator
        {
            get
            {
                return m_nOriginatorUID;
            }
            // The constructor's rules are not re-applied, so setting -1 here leaves IsValid
            // unchanged.
            set
            {
                m_nOriginatorUID = value;
            }
        }

        #endregion Properties

        #region Static Methods

        public static InstrumentTime Max(InstrumentTime t1, InstrumentTime t2)
        {
            if ((t1.m_nOriginatorUID != t2.m_nOriginatorUID) && (t1.m_nOriginatorUID != -1) && (t2.m_nOriginatorUID != -1))
            {
                throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + t1 + " " + t2);
            }
            else
            {
                // Invalid operands lose. If t2 is invalid, t1 wins even when it is also invalid;
                // otherwise t1 wins only when it is valid and not smaller. Example: Max(valid
                // 300/4, invalid 900/-1) returns 300/4, and Max(invalid, valid) returns the valid
                // one.
                if ((!t2.IsValid) || ((t1 >= t2) && (t1.IsValid)))
                {
                    return t1;
                }
                else
                {
                    return t2;
                }
            }
        }

        public static InstrumentTime Min(InstrumentTime t1, InstrumentTime t2)
        {
            if ((t1.m_nOriginatorUID != t2.m_nOriginatorUID) && (t1.m_nOriginatorUID != -1) && (t2.m_nOriginatorUID != -1))
            {
                throw new ArgumentException("Instruments times are from different originators, so not directly comparable: " + t1 + " " + t2);
            }
            else
            {
                // Same preference for valid operands as Max, with ties going to t1.
                if ((!t2.IsValid) || ((t1 <= t2) && (t1.IsValid)))
                {
                    return t1;
                }
                else
                {
                    return t2;
                }
            }
        }		

        #endregion Static Methods

        #region Methods

        public override string ToString()
        {
            // Ticks are shown as seconds with six decimals followed by the originator; for
            // example, 15,000,000 ticks from originator 3 prints as 1.500000/3, using the current
            // culture's decimal separator.
            return ((double)m_nInstrumentTicks / TimeSpan.TicksPerSecond).ToString("F6") + "/" + m_nOriginatorUID.ToString();
        }

        public static bool TryParse(string input, out InstrumentTime result)
        {
            // On failure the out value is MinValue, which is invalid.
            result = InstrumentTime.MinValue;
            bool bSuccess = false;

            // A leading slash (index 0) or a missing slash fails; a null input throws from IndexOf
            // rather than returning false.
            int index = input.IndexOf("/");
            if (index > 0)
            {
                string strTSecs = input.Substring(0, index);
                string strOriginatorID = input.Substring(index + 1);
                double tSecs;
                long originatorID;
                bool bOK = Double.TryParse(strTSecs, out tSecs);
                bool bOK2 = Int64.TryParse(strOriginatorID, out originatorID);
                if ((bOK) && (bOK2))
                {
                    // Seconds become ticks at 10,000 per millisecond times 1000, so "1.5/3" gives
                    // 15,000,000 ticks. A round trip through ToString loses anything finer than a
                    // microsecond, and an originator of -1 yields an invalid time.
                    result = new InstrumentTime((long)(tSecs * TimeSpan.TicksPerMillisecond * 1000), originatorID);
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        #endregion Methods
    }
}
