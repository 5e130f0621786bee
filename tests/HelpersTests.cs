/*
 * Xunit tests that pin down the helper types' behaviour through their public calls, with each
 * assertion stating the expected result. Tests that expect a log entry read the event log back
 * through LoggedEntries and search for a text unique to the run, often a new Guid, so entries left
 * by earlier runs do not match.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Ixmebex.Helpers;
using Ixmebex.Security;
using Ixmebex.UsageCounters;
using Xunit;

namespace Ixmebex.Tests
{
    public class AsciiConvertersTests
    {
        [Fact]
        public void Mnemonics_BecomeControlBytes_AndControlBytesShowAsMnemonics()
        {
            // Each bracketed mnemonic becomes its one control character, so the text shrinks to
            // four characters: STX, 'A', CR and LF.
            Assert.Equal("\u0002A\r\n", "[STX]A[CR][LF]".ConvertAsciiMnemonicsToByteArray());
            // The pattern matches each bracketed word, so the three mnemonics give three indexes.
            Assert.Equal(3, "[STX]A[CR][LF]".FindAllIndexOf("\\[\\w+\\]").Count);
            // Unprintable bytes display as their mnemonic, 13 as [CR] and 127 as [DEL], while a
            // printable byte such as 65 comes back as its character.
            Assert.Equal("[CR]", ((byte)13).ConvertUnprintableAsciiForDisplay());
            Assert.Equal("[DEL]", ((byte)127).ConvertUnprintableAsciiForDisplay());
            Assert.Equal("A", ((byte)65).ConvertUnprintableAsciiForDisplay());
            // The ToEmpty form drops an unprintable byte instead of naming it.
            Assert.Equal("", ((byte)13).ConvertUnprintableToEmpty());
            Assert.Equal("A", ((byte)65).ConvertUnprintableToEmpty());
        }

        [Fact]
        public void UnknownMnemonic_StaysAsText()
        {
            // An unrecognised mnemonic stays as text, while the known [CR] after it is still
            // converted.
            Assert.Equal("[FOO]\r", "[FOO][CR]".ConvertAsciiMnemonicsToByteArray());
        }

        [Fact]
        public void CharAbove255_IsLogged_AndTheBytesBeforeItComeBack()
        {
            // Entries are matched only by the exception's type name, which earlier runs also
            // wrote, so the test compares counts before and after instead of expecting a single
            // entry.
            string sLogged = "System.OverflowException";
            int nBefore = LoggedEntries.Containing(sLogged).Count;

            Assert.Equal("A\r", "A[CR]\u0100B".ConvertAsciiMnemonicsToByteArray());
            Assert.Equal(nBefore + 1, LoggedEntries.Containing(sLogged).Count);
        }
    }

    public class CollectionsTests
    {
        [Fact]
        public void HashSet_ContainsAnyOrAll_EmptyListsGiveFalseAndTrue()
        {
            HashSet<int> set = new HashSet<int> { 1, 2 };

            // ContainsAny is true when any listed item is in the set (2 here); ContainsAll is true
            // only when every listed item is.
            Assert.True(set.ContainsAny(3, 2));
            Assert.False(set.ContainsAny(new List<int> { 3, 4 }));
            Assert.True(set.ContainsAll(1, 2));
            Assert.False(set.ContainsAll(1, 3));
            // With nothing listed, ContainsAny gives false and ContainsAll gives true.
            Assert.False(set.ContainsAny());
            Assert.False(set.ContainsAny(new List<int>()));
            Assert.True(set.ContainsAll());
        }

        [Fact]
        public void NameIDPair_IsEqualWhenNameAndIdMatch_NullOnlyToNull()
        {
            NameIDPair pair = new NameIDPair("Survey", 7);
            NameIDPair nobody = null;

            // Equality needs both name and id to match; the same name with id 8 against 7 is
            // unequal, and equal pairs hash alike.
            Assert.True(pair == new NameIDPair("Survey", 7));
            Assert.True(pair.Equals(new NameIDPair("Survey", 7)));
            Assert.True(pair != new NameIDPair("Survey", 8));
            Assert.Equal(new NameIDPair("Survey", 7).GetHashCode(), pair.GetHashCode());
            // A null name still hashes and compares, so the pair is found in a HashSet.
            Assert.Contains(new NameIDPair(null, 7), new HashSet<NameIDPair> { new NameIDPair(null, 7) });
            // The operators accept null: a pair is unequal to null, and a null reference equals
            // null.
            Assert.False(pair == nobody);
            Assert.True(nobody == null);
            // ToString gives the name alone, without the id.
            Assert.Equal("Survey", pair.ToString());
        }

        [Fact]
        public void ConcurrentCollection_IgnoresDuplicates_AndEnumeratesTheItems()
        {
            ConcurrentCollection<string> set = new ConcurrentCollection<string>();

            set.Add("a");
            // Adding 'a' a second time stores nothing new, so enumeration yields two items;
            // sorting removes any dependence on enumeration order.
            set.Add("a");
            set.Add("b");

            List<string> items = new List<string>();
            foreach (string sItem in set)
            {
                items.Add(sItem);
            }
            items.Sort();

            Assert.Equal(new[] { "a", "b" }, items);
            Assert.True(set.Remove("a"));
            Assert.False(set.Contains("a"));
            Assert.True(set.Contains("b"));
        }
    }

    public class NonReEntrantTimerTests
    {
        [Fact]
        public void Timer_TicksUntilStopped()
        {
            NonReEntrantTimer timer = new NonReEntrantTimer(20);
            CountdownEvent ticks = new CountdownEvent(3);
            // The handler stops signalling once the count reaches zero, because Signal on a set
            // CountdownEvent throws.
            timer.Elapsed += (sender, e) => { if (!ticks.IsSet) ticks.Signal(); };

            timer.Start();
            // Start enables the timer and leaves AutoReset on, so it keeps ticking instead of
            // firing once.
            Assert.True(timer.IsEnabled && timer.AutoReset);
            Assert.True(ticks.Wait(5000));
            timer.Stop();

            Assert.False(timer.IsEnabled);
        }

        [Fact]
        public void TickWhileTheHandlerRuns_IsSkipped()
        {
            NonReEntrantTimer timer = new NonReEntrantTimer(10);
            // nCalls counts every call, nRunning counts the handlers in progress, and nMostAtOnce
            // keeps nRunning's peak.
            int nRunning = 0, nMostAtOnce = 0, nCalls = 0;
            timer.Elapsed += (sender, e) =>
            {
                Interlocked.Increment(ref nCalls);
                int nNow = Interlocked.Increment(ref nRunning);
                nMostAtOnce = Math.Max(nMostAtOnce, nNow);
                // Each call outlasts many intervals, so nRunning would reach 2 if the timer
                // started a tick while a handler was still running.
                Thread.Sleep(200);
                Interlocked.Decrement(ref nRunning);
            };

            timer.Start();
            Thread.Sleep(700);
            timer.Stop();
            // The wait lets a handler still sleeping after Stop finish before the counters are
            // read.
            Thread.Sleep(250);

            Assert.Equal(1, nMostAtOnce);
            // Handlers of 200 ms run one after another in 700 ms allow about four calls; the range
            // 1 to 5 leaves slack for scheduling.
            Assert.InRange(nCalls, 1, 5);
        }

        [Fact]
        public void HandlerThatThrows_IsLogged_AndTheTimerGoesOn()
        {
            string sMessage = "tick failed " + Guid.NewGuid();
            NonReEntrantTimer timer = new NonReEntrantTimer(20);
            CountdownEvent ticks = new CountdownEvent(3);
            timer.Elapsed += (sender, e) =>
            {
                if (!ticks.IsSet) ticks.Signal();
                // Every tick throws, so reaching three ticks shows that an exception neither stops
                // the timer nor escapes it.
                throw new InvalidOperationException(sMessage);
            };

            timer.Start();
            Assert.True(ticks.Wait(5000));
            timer.Stop();
            Thread.Sleep(250);      // lets the last tick finish writing its entry before the log is read

            Assert.NotEmpty(LoggedEntries.Containing(sMessage));
        }
    }

    public class LevelledLockTests
    {
        private static LevelledLockProblemInfo Problem(string sAcquiring, DateTime timeStamp)
        {
            // Builds a problem that acquires a level 2 lock named by the caller while a level 1
            // lock is held. Problems differing only in time stamp compare equal, as
            // Equals_WithAnotherType_IsFalse checks.
            LevelledLockProblemInfo problem = new LevelledLockProblemInfo(true, RW.Write, new LevelledLockInfo(2, sAcquiring), new LevelledLockInfo(1, "held"));
            problem.TimeStamp = timeStamp;
            return problem;
        }

        [Fact]
        public void Counter_CountsRepeats_TakesTheNewerStamp_AndCopiesOldestFirst()
        {
            LevelledLockProblemCounter counter = new LevelledLockProblemCounter();
            DateTime start = new DateTime(2016, 12, 13, 15, 0, 0, DateTimeKind.Utc);

            counter.Add(Problem("a", start));
            // The second 'a' problem merges into the first: its count becomes 2 and its stamp
            // becomes the newer one, start plus 2 minutes.
            counter.Add(Problem("a", start.AddMinutes(2)));
            counter.Add(Problem("b", start.AddMinutes(1)));
            List<LevelledLockProblemInfo> copy = counter.GetCopyOfProblemList();

            // The copy is ordered oldest stamp first: 'b' at start plus 1 minute comes before 'a'
            // at start plus 2 minutes, although 'a' was added first.
            Assert.Equal(new[] { "b", "a" }, copy.Select(p => p.AcquiringLock.Name));
            Assert.Equal(2, copy[1].NumberOfOccurrences);
            Assert.Equal(start.AddMinutes(2), copy[1].TimeStamp);
            // Passing true returns the two entries and also clears the list, so the next copy is
            // empty.
            Assert.Equal(2, counter.GetCopyOfProblemList(true).Count);
            Assert.Empty(counter.GetCopyOfProblemList());

            counter.Add(Problem("c", start));
            counter.Clear();
            Assert.Empty(counter.GetCopyOfProblemList());
        }

        [Fact]
        public void Flush_WritesEachProblemToTheEventLog_AndEmptiesTheList()
        {
            LevelledLockProblemCounter counter = new LevelledLockProblemCounter();
            DateTime stamp = new DateTime(2016, 12, 13, 15, 0, 0, DateTimeKind.Utc);
            string sName = "lock " + Guid.NewGuid();
            LevelledLockProblemInfo problem = Problem(sName, stamp);
            counter.Add(problem);

            // Flush writes each held problem as a time-stamped warning, whose text starts with the
            // stamp in round-trip 'o' form, then empties the list.
            counter.Flush();

            Assert.StartsWith(stamp.ToString("o"), LoggedEntries.Containing(problem.ToString()).Single().Message);
            Assert.Empty(counter.GetCopyOfProblemList());
        }

        [Fact]
        public void Equals_WithAnotherType_IsFalse()
        {
            LevelledLockInfo info = new LevelledLockInfo(1, "a");

            // Equals with an object of another type returns false instead of throwing.
            Assert.False(info.Equals("x"));
            Assert.False(Problem("a", DateTime.UtcNow).Equals("x"));
            Assert.True(info.Equals(new LevelledLockInfo(1, "a")));
            Assert.True(Problem("a", DateTime.UtcNow).Equals(Problem("a", DateTime.MinValue)));
        }
    }

    public class DeNovoTests
    {
        [Fact]
        public void DeNovo_MarshalsByteForByteAtItsOffsets_AndEqualsComparesTheListedFields()
        {
            // A 512-byte image with three bytes set (one to a version of 9, two to flag values of
            // 1) and every other byte zero.
            byte[] buffer = new byte[512];
            buffer[4] = 9;
            buffer[100] = 1;
            buffer[304] = 1;
            IntPtr native = Marshal.AllocHGlobal(512);
            try
            {
                Marshal.Copy(buffer, 0, native, 512);
                DeNovo record = (DeNovo)Marshal.PtrToStructure(native, typeof(DeNovo));
                // Zeroing the native block first means every byte read back must have come from
                // StructureToPtr.
                Marshal.Copy(new byte[512], 0, native, 512);
                Marshal.StructureToPtr(record, native, false);
                byte[] written = new byte[512];
                Marshal.Copy(native, written, 0, 512);

                // The record must be exactly 512 bytes and must write back byte for byte what it
                // read, so every field sits at a fixed offset and nothing is added or lost.
                Assert.Equal(512, Marshal.SizeOf(typeof(DeNovo)));
                Assert.Equal(9u, record.Version);
                Assert.True(record.PCSerialPorts && record.DeploymentMachine && !record.Survey);
                Assert.Equal(buffer, written);

                DeNovo other = record;
                Assert.True(record.Equals(other));
                // Setting Survey on the copy must make Equals false, so Survey is one of the
                // compared fields.
                other.Survey = true;
                Assert.False(record.Equals(other));
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
        }
    }

    public class BasicCmdLineParserTests
    {
        [Fact]
        public void WithoutAppTypeArgument_StartupTypeIsUnknown()
        {
            // The no-argument constructor reads the process's own command line; the test runner
            // passes no /appType, so the type falls back to 'Unknown'.
            BasicCmdLineParser parser = new BasicCmdLineParser();

            Assert.True(parser.ParsedOK);
            Assert.Equal("Unknown", parser.ApplicationStartupType);
            // FormatAllArgsAsCmdLine writes the default back as an explicit argument.
            Assert.Equal("/appType:Unknown", parser.FormatAllArgsAsCmdLine());
            Assert.Contains("[/appType:<applicationName>", parser.GetHelpString());
        }

        [Fact]
        public void AppTypeArgument_GivesThatStartupType()
        {
            // The start-up type comes from the process command line, so the example is started as
            // a separate process under mono, from the test output folder, with /appType:Survey.
            ProcessStartInfo start = new ProcessStartInfo("mono", "Example.exe /appType:Survey");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;

            using (Process example = Process.Start(start))
            {
                string sOutput = example.StandardOutput.ReadToEnd();
                example.WaitForExit();

                Assert.Contains("\nSurvey: job saved at ", sOutput);
            }
        }
    }

    public class WindowsEventTests
    {
        [Fact]
        public void EachFormOfLog_WritesAnEntryThatReadsBack()
        {
            // A fresh Guid in each message makes each lookup match only this run's entry, so
            // Single holds.
            string sId = Guid.NewGuid().ToString();
            DateTime stamp = new DateTime(2016, 12, 13, 15, 26, 27, DateTimeKind.Utc);

            WindowsEvent.Log(new InvalidOperationException("error " + sId));
            WindowsEvent.Log(new InvalidOperationException("cause " + sId), "context " + sId);
            WindowsEvent.Log("warning " + sId, 3);
            WindowsEvent.Log(stamp, "stamped " + sId);

            Assert.Equal(EventLogEntryType.Error, LoggedEntries.Containing("error " + sId).Single().EntryType);
            Assert.Contains("cause " + sId, LoggedEntries.Containing("context " + sId).Single().Message);
            // The event id given to the warning form comes back as InstanceId 3.
            Assert.Equal(3L, LoggedEntries.Containing("warning " + sId).Single().InstanceId);
            // The time-stamped form puts the time first, in round-trip 'o' form, before the
            // message.
            Assert.StartsWith(stamp.ToString("o"), LoggedEntries.Containing("stamped " + sId).Single().Message);
        }
    }
}
