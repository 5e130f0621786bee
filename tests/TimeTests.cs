/*
 * Xunit tests of CommonTime, InstrumentTime and FireJobSaveEventArgs through their public members.
 * CommonTime is expected to store UTC whatever zone it is built from, to parse zoneless text as
 * UTC, and to save and load XML as the zoned UTC text that XMLHelper writes. Its XML loads fall
 * back to a default for missing, zoneless or unreadable values. InstrumentTime pairs ticks with an
 * originator number; its tests cover the 'seconds/originator' text, the refusal to order times
 * from two real originators, saturation at the long limits, and Max and Min preferring a valid
 * time.
 */
using System;
using System.Globalization;
using System.Xml;
using Ixmebex.Helpers;
using Xunit;

namespace Ixmebex.Tests
{
    public class CommonTimeTests
    {
        /// <summary>
        /// Built in UTC, as the first test shows by comparing it with a Utc DateTime; every parse
        /// and load below must reproduce this instant.
        /// </summary>
        private static readonly CommonTime s_Saved = new CommonTime(2016, 12, 13, 15, 26, 27);

        [Fact]
        public void CommonTime_HoldsUtcWhateverTheSourceZone_AndShowsEnGbText()
        {
            DateTime utc = new DateTime(2016, 12, 13, 15, 26, 27, DateTimeKind.Utc);

            // Converting to local time first checks that the constructor turns the value back into
            // UTC instead of keeping the local reading.
            CommonTime time = new CommonTime(utc.ToLocalTime());

            Assert.Equal(utc, time.DateTime);
            Assert.Equal(DateTimeKind.Utc, time.DateTime.Kind);
            Assert.True(time == s_Saved && time.IsValid);
            // The text is day/month/year as in en-GB, so 13 December shows as 13/12/2016.
            Assert.Equal("13/12/2016 15:26:27", "" + time);
            // Arithmetic follows DateTime: adding one day moves the 13th to the 14th, and adding
            // 1500 ms then subtracting the original gives 1.5 seconds.
            Assert.Equal(new CommonTime(2016, 12, 14, 15, 26, 27), time + TimeSpan.FromDays(1));
            Assert.Equal(TimeSpan.FromMilliseconds(1500), time.AddMilliseconds(1500) - time);
            Assert.Equal(new CommonTime(2016, 12, 13), time.Date);
            Assert.True(CommonTime.Compare(time, time.AddTicks(1)) < 0);
        }

        /// <summary>
        /// The +12:00 text reads 03:26:27 on the 14th, which is 15:26:27 UTC on the 13th; the
        /// zoneless text is taken as UTC, whereas XMLHelper's loads refuse zoneless text.
        /// </summary>
        [Theory]
        [InlineData("2016-12-13T15:26:27Z")]
        [InlineData("2016-12-14T03:26:27+12:00")]
        [InlineData("2016-12-13T15:26:27")]
        public void ParseAndTryParse_GiveTheUtcInstant_ZonelessTextTakenAsUtc(string sText)
        {
            CommonTime parsed;

            Assert.True(CommonTime.TryParse(sText, out parsed));

            Assert.Equal(s_Saved, parsed);
            Assert.Equal(s_Saved, CommonTime.Parse(sText));
            // The K specifier accepts 'Z', an offset or nothing, so the same three texts also pass
            // TryParseExact.
            Assert.True(CommonTime.TryParseExact(sText, "yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed));
            Assert.Equal(s_Saved, parsed);
        }

        [Fact]
        public void InvalidAndTheExtremes_ReportInvalid_AndMaxMinTiesReturnTheFirst()
        {
            // A CommonTime built for 1 January 2250 compares equal to Invalid yet reports IsValid
            // true, so validity plays no part in equality.
            CommonTime validAt2250 = new CommonTime(2250, 1, 1);

            Assert.False(CommonTime.Invalid.IsValid);
            Assert.False(CommonTime.MinValue.IsValid);
            Assert.False(CommonTime.MaxValue.IsValid);
            Assert.Equal(validAt2250, CommonTime.Invalid);

            // On a tie Max and Min return their first argument: with validAt2250 first the result
            // is valid, and with Invalid first it is not.
            Assert.True(CommonTime.Max(validAt2250, CommonTime.Invalid).IsValid);
            Assert.False(CommonTime.Max(CommonTime.Invalid, validAt2250).IsValid);
            Assert.True(CommonTime.Min(validAt2250, CommonTime.Invalid).IsValid);
            // Without a tie, the later instant wins for Max and the earlier one for Min.
            Assert.Equal(validAt2250, CommonTime.Max(s_Saved, validAt2250));
            Assert.Equal(s_Saved, CommonTime.Min(s_Saved, validAt2250));
        }

        [Fact]
        public void SavedAsElementAndAttribute_LoadsBackAsTheSameInstant()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Job");
            doc.AppendChild(root);

            // Saving writes UTC with six fraction digits and a 'Z', the form that XMLHelper's
            // format string produces.
            s_Saved.SaveElement(ref doc, ref root, "Saved");
            s_Saved.SaveAttribute(ref doc, ref root, "At");
            // An offset value written by hand must also load, as the same UTC instant.
            root.SetAttribute("Offset", "2016-12-14T03:26:27.000000+12:00");

            Assert.Equal("2016-12-13T15:26:27.000000Z", root["Saved"].InnerText);
            Assert.Equal("2016-12-13T15:26:27.000000Z", root.GetAttribute("At"));
            Assert.Equal(s_Saved, CommonTime.LoadElement(root, "Saved", CommonTime.Invalid));
            Assert.Equal(s_Saved, CommonTime.LoadAttribute(root, "At", CommonTime.Invalid));
            Assert.Equal(s_Saved, CommonTime.LoadAttribute(root, "Offset", CommonTime.Invalid));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("2016-12-13T15:26:27.000000")]
        [InlineData("not a time")]
        public void MissingZonelessOrUnreadableValues_LoadAsTheDefault_AndAMissingElementIsLogged(string sText)
        {
            // A fresh name per case means the single log entry found belongs to this case alone.
            string sName = "T" + Guid.NewGuid().ToString("N");
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Job");
            // For null nothing is written, so both the attribute and the element are missing.
            if (sText != null)
            {
                root.SetAttribute(sName, sText);
                root.AppendChild(doc.CreateElement(sName)).InnerText = sText;
            }

            // Both loads return the default. Only the element load writes a log entry, so exactly
            // one entry names sName.
            Assert.Equal(s_Saved, CommonTime.LoadAttribute(root, sName, s_Saved));
            Assert.Equal(s_Saved, CommonTime.LoadElement(root, sName, s_Saved));
            Assert.Single(LoggedEntries.Containing(sName));
        }
    }

    public class InstrumentTimeTests
    {
        [Fact]
        public void InstrumentTime_AddsSubtractsAndPrintsTheFormThatTryParseReadsBack()
        {
            // At ten million ticks a second, 125000000 ticks are 12.5 seconds, printed with six
            // decimals and the originator after a slash as 12.500000/7.
            InstrumentTime time = new InstrumentTime(125000000, 7);
            InstrumentTime parsed;

            Assert.Equal("12.500000/7", "" + time);
            Assert.True(InstrumentTime.TryParse(time.ToString(), out parsed));
            Assert.Equal(time, parsed);
            Assert.True(time.IsValid);
            Assert.Equal(7, time.Originator);
            // 1500 ms is 15000000 ticks, so 125000000 becomes 140000000 and the originator is
            // kept.
            Assert.Equal(new InstrumentTime(140000000, 7), time.AddMilliseconds(1500));
            Assert.Equal(TimeSpan.FromSeconds(1), (time + TimeSpan.FromSeconds(3)) - (time + TimeSpan.FromSeconds(2)));
            Assert.True(time < time.AddTicks(1));
        }

        [Fact]
        public void Ordering_AcrossTwoRealOriginatorsThrows_ButNotWithOriginatorMinusOne()
        {
            InstrumentTime fromSeven = new InstrumentTime(125000000, 7);
            InstrumentTime fromEight = new InstrumentTime(125000000, 8);
            InstrumentTime fromNone = new InstrumentTime(0, -1);

            // Ordering times from originators 7 and 8 throws an ArgumentException whose message
            // shows both times; comparison, the operators and subtraction all throw this way,
            // while == just reports false.
            ArgumentException ex = Assert.Throws<ArgumentException>(() => InstrumentTime.Compare(fromSeven, fromEight));
            Assert.Contains("12.500000/7 12.500000/8", ex.Message);
            Assert.Throws<ArgumentException>(() => fromSeven < fromEight);
            Assert.Throws<ArgumentException>(() => fromSeven.CompareTo(fromEight));
            Assert.Throws<ArgumentException>(() => fromSeven - fromEight);
            Assert.False(fromSeven == fromEight);

            // A time with originator -1 compares against either real originator without throwing,
            // and it reports IsValid false.
            Assert.Equal(1, InstrumentTime.Compare(fromSeven, fromNone));
            Assert.True(fromNone < fromEight);
            Assert.False(fromNone.IsValid);
        }

        [Fact]
        public void SumsAndDifferences_SaturateAtTheLongLimits_AndAreThenInvalid()
        {
            InstrumentTime nearMax = new InstrumentTime(long.MaxValue - 5, 7);
            InstrumentTime nearMin = new InstrumentTime(long.MinValue + 5, 7);

            // Adding 10 ticks to long.MaxValue - 5 would overflow, so the sum sticks at
            // long.MaxValue, becomes invalid and takes originator -1.
            InstrumentTime sum = nearMax.AddTicks(10);
            InstrumentTime difference = nearMin - TimeSpan.FromTicks(10);

            Assert.Equal(long.MaxValue, sum.Ticks);
            Assert.False(sum.IsValid);
            Assert.Equal(-1, sum.Originator);
            Assert.Equal(long.MinValue, difference.Ticks);
            Assert.False(difference.IsValid);
            // The span between the two extremes cannot fit in a TimeSpan, so it saturates at
            // TimeSpan.MinValue.
            Assert.Equal(TimeSpan.MinValue, nearMin.Subtract(nearMax));
        }

        [Fact]
        public void MaxAndMin_PreferTheValidTime()
        {
            InstrumentTime valid = new InstrumentTime(100, 7);
            InstrumentTime later = new InstrumentTime(200, 7);
            InstrumentTime invalidLater = new InstrumentTime(300, -1);
            InstrumentTime invalidEarlier = new InstrumentTime(50, -1);

            // Max and Min return the valid time whether the invalid one is later or earlier; only
            // between two valid times does the instant decide.
            Assert.Equal(valid, InstrumentTime.Max(valid, invalidLater));
            Assert.Equal(valid, InstrumentTime.Max(invalidLater, valid));
            Assert.Equal(valid, InstrumentTime.Min(invalidEarlier, valid));
            Assert.Equal(later, InstrumentTime.Max(valid, later));
            Assert.Equal(valid, InstrumentTime.Min(later, valid));
        }

        [Theory]
        [InlineData("/7")]
        [InlineData("12.5")]
        [InlineData("twelve/7")]
        public void TryParse_RejectsTextWithoutSecondsOrSlash(string sText)
        {
            InstrumentTime result;

            // Text with no slash, with no seconds before the slash, or with non-numeric seconds
            // fails, and the result is set to MinValue.
            Assert.False(InstrumentTime.TryParse(sText, out result));
            Assert.Equal(InstrumentTime.MinValue, result);
        }
    }

    public class FireJobSaveEventArgsTests
    {
        [Fact]
        public void FireJobSaveEventArgs_CarriesBothClocksOfTheSave_AndLogsUnlessToldNot()
        {
            PCInstrumentTime saved = new PCInstrumentTime(new CommonTime(2016, 12, 13), new InstrumentTime(125000000, 7));

            FireJobSaveEventArgs args = new FireJobSaveEventArgs(saved);

            Assert.Equal(new CommonTime(2016, 12, 13), args.TimeStamp.PCTime);
            Assert.Equal(new InstrumentTime(125000000, 7), args.TimeStamp.InstrumentTime);
            Assert.True(args.LogSavedJob);
            // LogSavedJob defaults to true, and passing false to the two-argument constructor
            // turns it off.
            Assert.False(new FireJobSaveEventArgs(saved, false).LogSavedJob);
        }
    }
}
