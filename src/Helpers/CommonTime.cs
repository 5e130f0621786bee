/*
 * Keeps a point in time as a UTC DateTime plus a validity flag, so times from different sources
 * compare directly. Every public constructor turns its input into UTC ticks, and all arithmetic,
 * comparison and equality work on that one DateTime, ignoring the flag. XML load and save pass the
 * UTC value through XMLHelper. Parsing uses en-GB rules and maps a zoned string to its UTC
 * instant. Failed parses return MinValue.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Ixmebex.Helpers
{
    /// <summary>
    /// CommonTime is a simple wrapper around DateTime where the internal time is always
    /// held as UTC so that comparisons can be made between times of different sources.
    /// Implicit and explicit operators are used to cast between DateTime and CommonTime so
    /// that all code can be left compatable with existing code and references.
    /// A note on XML date strings:
    ///    XML dates are stored in the XPS file in the format e.g. 
    ///         "2016-12-13T15:26:27.000000Z"
    ///                                     ^ Z showing UTC/GMT time and no timezone
    ///         2016-12-13T15:26:27.000000+12:00
    ///                                     ^ UTC/GMT plus timezone 12 hours ahead
    ///         2016-12-13T15:26:27.000000
    ///                                     ^ no UTC/GMT info or timezone (not parsable)
    /// </summary>
    [Serializable]
    public struct CommonTime : IComparable, IFormattable, IComparable<CommonTime>, IEquatable<CommonTime>
    {
        public bool IsValid
        {
            get
            {
                // A time at DateTime.MinValue or DateTime.MaxValue also counts as invalid, so the
                // static MinValue, MaxValue and a default(CommonTime) all report false here even
                // though their flag may be set.
                return m_bIsValid && m_DateTime != DateTime.MinValue && m_DateTime != DateTime.MaxValue;
            }
            set
            {
                // Setting false also moves the time to 2250-01-01 UTC, the same value Invalid
                // holds. Setting true leaves the stored time as it is.
                m_bIsValid = value;
                if (!m_bIsValid)
                    m_DateTime = new DateTime(2250, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }
        }

        public static CommonTime LoadAttribute(XmlElement e, string sName, CommonTime nDefault)
        {
            // The default's UTC DateTime goes to XMLHelper, and the result is wrapped by the
            // DateTime constructor, so any non-UTC kind it returns is converted.
            return new CommonTime(XMLHelper.LoadAttribute(e, sName, nDefault.DateTime));
        }

        public static CommonTime LoadElement(XmlElement e, string sName, CommonTime nDefault)
        {
            return new CommonTime(XMLHelper.LoadElement(e, sName, nDefault.DateTime, true));
        }

        public void SaveAttribute(ref XmlDocument doc, ref XmlElement e, string sName)
        {
            // Writes the stored UTC DateTime whatever the validity flag holds.
            XMLHelper.SaveAttribute(ref doc, ref e, sName, m_DateTime);
        }

        public void SaveElement(ref XmlDocument doc, ref XmlElement e, string sName)
        {
            XMLHelper.SaveElement(ref doc, ref e, sName, m_DateTime);
        }

        private CommonTime(bool bValid)
        {
            // Every value built here is invalid and dated 2250-01-01 UTC. That date sorts after
            // ordinary times, so Invalid compares greater than them.
            m_bIsValid = false;
            m_DateTime = new DateTime(2250, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }
        
        public CommonTime(long ticks)
        {
            // Ticks are taken as UTC as they stand, with no zone conversion.
            m_DateTime = new DateTime(ticks, DateTimeKind.Utc);
            m_bIsValid = true;
        }

        public CommonTime(int year, int month, int day)
        {
            m_DateTime = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
            m_bIsValid = true;
        }

        public CommonTime(int year, int month, int day, int hour, int minute, int second)
        {
            m_DateTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
            m_bIsValid = true;
        }

        public CommonTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            m_DateTime = new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Utc);
            m_bIsValid = true;
        }

        public CommonTime(DateTime dt)
        {
            // Local and Unspecified kinds both go through ToUniversalTime, which treats
            // Unspecified as local. On a machine at UTC+1, 14:00 becomes 13:00 UTC.
            if (dt.Kind != DateTimeKind.Utc)
            {
                m_DateTime = dt.ToUniversalTime();
            }
            else
            {
                m_DateTime = dt;
            }
            m_bIsValid = true;
        }

        public CommonTime(ref DateTime dt)
        {
            if (dt.Kind != DateTimeKind.Utc)
            {
                m_DateTime = dt.ToUniversalTime();
            }
            else
            {
                m_DateTime = dt;
            }
            m_bIsValid = true;
        }

        public CommonTime Date
        {
            get
            {
                // The UTC midnight of the stored day, not the local midnight.
                return new CommonTime(m_DateTime.Date.Ticks);
            }
        }

        public int Day
        {
            get
            {
                // This and the other component getters report UTC parts of the time.
                return m_DateTime.Day;
            }
        }

        public int Hour
        {
            get
            {
                return m_DateTime.Hour;
            }
        }

        public int Millisecond
        {
            get
            {
                return m_DateTime.Millisecond;
            }
        }

        public int Minute
        {
            get
            {
                return m_DateTime.Minute;
            }
        }

        public int Month
        {
            get
            {
                return m_DateTime.Month;
            }
        }

        public int Second
        {
            get
            {
                return m_DateTime.Second;
            }
        }

        public long Ticks
        {
            get
            {
                return m_DateTime.Ticks;
            }
        }

        public TimeSpan TimeOfDay
        {
            get
            {
                return m_DateTime.TimeOfDay;
            }
        }

        public int Year
        {
            get
            {
                return m_DateTime.Year;
            }
        }

        public CommonTime Add(TimeSpan value)
        {
            // Results are built from ticks, so they are always flagged valid, even when this value
            // was invalid.
            return new CommonTime(m_DateTime.Add(value).Ticks);
        }

        public CommonTime AddMilliseconds(double value)
        {
            return new CommonTime(m_DateTime.AddMilliseconds(value).Ticks);
        }

        public CommonTime AddTicks(long value)
        {
            return new CommonTime(m_DateTime.AddTicks(value).Ticks);
        }

        public static int Compare(CommonTime t1, CommonTime t2)
        {
            return DateTime.Compare(t1.m_DateTime, t2.m_DateTime);
        }

        public int CompareTo(object value)
        {
            if (value is CommonTime)
            {
                // A null argument also falls to the else branch, giving int.MaxValue rather than
                // an exception.
                return m_DateTime.CompareTo(((CommonTime)value).m_DateTime);
            }
            else
            {
                // Same as 'VariantTimeToSystemTime' returning false
                return int.MaxValue;
            }
        }

        public int CompareTo(CommonTime value)
        {
            return m_DateTime.CompareTo(value.m_DateTime);
        }

        public bool Equals(CommonTime value)
        {
            return m_DateTime.Equals(value.m_DateTime);
        }


        // Need to implement this override for generic collection Contains() comparisons to work
        public override bool Equals(object value)
        {
            // Only the UTC time is compared. An invalid value and a valid 2250-01-01 00:00 UTC are
            // equal, matching GetHashCode.
            return value is CommonTime && m_DateTime.Equals(((CommonTime)value).m_DateTime);
        }

        // Need to implement this override for generic collection Contains() comparisons to work
        public override int GetHashCode()
        {
            return m_DateTime.GetHashCode();
        }

        public static bool Equals(CommonTime t1, CommonTime t2)
        {
            return DateTime.Equals(t1.m_DateTime, t2.m_DateTime);
        }

        /// <summary>
        /// Flagged valid at construction, but IsValid reports false because it is
        /// DateTime.MaxValue.
        /// </summary>
        public static readonly CommonTime MaxValue = new CommonTime(DateTime.MaxValue.Ticks);

        /// <summary>
        /// TryParse and TryParseExact return this on failure, and IsValid reports false for it.
        /// </summary>
        public static readonly CommonTime MinValue = new CommonTime(DateTime.MinValue.Ticks);

        public double ToOADate()
        {
            // Converts the UTC value, not local time.
            return m_DateTime.ToOADate();
        }

        public TimeSpan Subtract(CommonTime value)
        {
            return m_DateTime.Subtract(value.m_DateTime);
        }

        public CommonTime Subtract(TimeSpan value)
        {
            return new CommonTime(m_DateTime.Subtract(value).Ticks);
        }

        public string ToLongTimeString()
        {
            // Uses the current culture and the UTC time, unlike ToString(), which fixes en-GB.
            return m_DateTime.ToLongTimeString();
        }

        public override string ToString()
        {
            // en-GB puts the day before the month, e.g. "13/12/2016 15:26:27".
            return m_DateTime.ToString(CultureInfo.GetCultureInfo("en-GB"));
        }

        public string ToString(IFormatProvider provider)
        {
            return m_DateTime.ToString(provider);
        }

        public string ToString(string format)
        {
            return m_DateTime.ToString(format, CultureInfo.GetCultureInfo("en-GB"));
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return m_DateTime.ToString(format, provider);
        }

        public static CommonTime Parse(string s)
        {
            // AssumeUniversal reads a zoneless string as UTC and returns Local kind, which the
            // constructor moves back to UTC. "2016-12-13T15:26:27.000000+12:00" becomes 03:26:27
            // UTC, and "13/12/2016 15:26" stays 15:26 UTC. Bad input throws instead of returning
            // MinValue.
            return new CommonTime(DateTime.Parse(s, CultureInfo.GetCultureInfo("en-GB"), DateTimeStyles.AssumeUniversal));
        }

        public static bool TryParse(string s, out CommonTime result)
        {
            DateTime dt;
            // Strings with a zone are adjusted to their UTC instant, while zoneless strings parse as
            // Unspecified and their ticks are kept as UTC unchanged.
            bool bSuccess = DateTime.TryParse(s, CultureInfo.GetCultureInfo("en-GB"), DateTimeStyles.AdjustToUniversal, out dt);
            if (bSuccess)
            {
                result = new CommonTime(dt.Ticks);
            }
            else
            {
                result = CommonTime.MinValue;
            }
            return bSuccess;
        }

        public static bool TryParseExact(string s, string format, IFormatProvider provider, DateTimeStyles style, out CommonTime result)
        {
            DateTime dt;
            bool bSuccess = DateTime.TryParseExact(s, format, provider, style, out dt);
            // style is passed through unchanged, so AssumeUniversal or AdjustToUniversal decide
            // how zoneless text is read.
            if (bSuccess)
            {
                // A local result (zoned text, or a local style) is moved to its UTC instant; an
                // unspecified one keeps its ticks as UTC, as TryParse does.
                result = new CommonTime(dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime().Ticks : dt.Ticks);
            }
            else
            {
                result =  CommonTime.MinValue;
            }
            return bSuccess;
        }

        public static CommonTime operator +(CommonTime d, TimeSpan t)
        {
            return new CommonTime((d.m_DateTime + t).Ticks);
        }

        public static bool operator ==(CommonTime d1, CommonTime d2)
        {
            // Like every operator here, this compares only the UTC times and ignores the validity
            // flag.
            return d1.m_DateTime == d2.m_DateTime;
        }

        public static bool operator >(CommonTime d1, CommonTime d2)
        {
            return d1.m_DateTime > d2.m_DateTime;
        }

        public static bool operator >=(CommonTime d1, CommonTime d2)
        {
            return d1.m_DateTime >= d2.m_DateTime;
        }

        public static bool operator !=(CommonTime d1, CommonTime d2)
        {
            return d1.m_DateTime != d2.m_DateTime;
        }
       
        public static bool operator <(CommonTime d1, CommonTime d2)
        {
            return d1.m_DateTime < d2.m_DateTime;
        }

        public static bool operator <=(CommonTime d1, CommonTime d2)
        {
            return d1.m_DateTime <= d2.m_DateTime;
        }

       public static TimeSpan operator -(CommonTime t1, CommonTime t2)
        {
            return t1.m_DateTime - t2.m_DateTime;
        }

        public static CommonTime operator -(CommonTime d, TimeSpan t)
        {
            return new CommonTime((d.m_DateTime - t).Ticks);
        }

        /// <summary>
        /// Dated 2250-01-01 UTC. Compare validity through IsValid rather than by equality, since
        /// any valid value at that instant equals it.
        /// </summary>
        public static readonly CommonTime Invalid = new CommonTime(false); // A convenience value representing an invalid CommonTime

        public DateTime DateTime
        {
            get
            {
                return m_DateTime;
            }
        }

        public static CommonTime Max(CommonTime t1, CommonTime t2)
        {
            // On a tie t1 is returned. Since equal values share their UTC time, the result differs
            // at most in the validity flag.
            if (t1 >= t2)
                return t1;
            else
                return t2;
        }

        public static CommonTime Min(CommonTime t1, CommonTime t2)
        {
            if (t1 <= t2)
                return t1;
            else
                return t2;
        }

        /// <summary>
        /// Read by IsValid together with m_DateTime.
        /// </summary>
        private bool m_bIsValid;
        /// <summary>
        /// Always of Utc kind when set by a public constructor.
        /// </summary>
        private DateTime m_DateTime;

    }
}
