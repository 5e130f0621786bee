/*
 * Runs one job-saved event from start to finish. The command-line parser supplies the start-up
 * type, and a subscriber holding that type is registered on a SuperDelegate with no minimum
 * interval. A single Fire then hands the subscriber the event args, which it prints to the
 * console.
 */
using System;
using System.Collections.Generic;
using Ixmebex.Generic.DataTypes.Primitives;
using Ixmebex.Generic.Event;
using Ixmebex.Helpers;
using Ixmebex.UsageCounters;

namespace Ixmebex.Example
{
    /// <summary>
    /// Started with /appType:&lt;name&gt;: fires one job-saved event through a SuperDelegate and
    /// prints what its subscriber received.
    /// </summary>
    internal class Program
    {
        private class PrintingSubscriber : BaseSuperDelegate
        {
            private readonly string m_sAppType;

            public PrintingSubscriber(string sAppType)
            {
                m_sAppType = sAppType;
            }

            public override void Invoke(object sender, IList<EventArgs> eventArgs)
            {
                // The loop casts every buffered arg, so only FireJobSaveEventArgs may be fired on
                // a delegate this subscriber joins; any other EventArgs throws
                // InvalidCastException.
                foreach (FireJobSaveEventArgs args in eventArgs)
                {
                    Console.WriteLine("{0}: job saved at {1} UTC, instrument time {2}, log saved job: {3}",
                        m_sAppType, args.TimeStamp.PCTime, args.TimeStamp.InstrumentTime, args.LogSavedJob);
                }
            }
        }

        private static void Main()
        {
            BasicCmdLineParser parser = new BasicCmdLineParser();
            SuperDelegate jobSaved = new SuperDelegate("JobSaved");
            // An interval of 0 lets the Fire below reach the subscriber at once instead of being
            // held.
            jobSaved.SubscribeTo(new PrintingSubscriber(parser.ApplicationStartupType), 0);

            CommonTime now = new CommonTime(DateTime.UtcNow);
            jobSaved.Fire(parser, new FireJobSaveEventArgs(new PCInstrumentTime(now, new InstrumentTime(now.Ticks, 1))));
        }
    }
}
