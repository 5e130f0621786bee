/*
 * Xunit tests of SuperDelegate delivery. Each test subscribes a recording or throwing
 * BaseSuperDelegate, fires args and then checks what arrived in each call. RecordingSubscriber
 * keeps each call's sender and a copy of its args so that both can be checked per call. The
 * delivery rules covered are per-subscription minimum intervals, replay on subscribe, counted
 * duplicate subscriptions, dropping a subscriber that throws, and transactions that hold every
 * fire until the outermost one ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixmebex.Generic.DataTypes.Primitives;
using Ixmebex.Generic.Event;
using Xunit;

namespace Ixmebex.Tests
{
    public class SuperDelegateTests
    {
        #region Subscribers
        private class RecordingSubscriber : BaseSuperDelegate
        {
            public readonly List<object> Senders = new List<object>();
            public readonly List<List<EventArgs>> Calls = new List<List<EventArgs>>();

            public override void Invoke(object sender, IList<EventArgs> eventArgs)
            {
                Senders.Add(sender);
                Calls.Add(eventArgs.ToList());
            }
        }

        private class ThrowingSubscriber : BaseSuperDelegate
        {
            /// <summary>
            /// The Guid in the message lets the test find this subscriber's log entry alone.
            /// </summary>
            public readonly string m_sMessage = "subscriber failed " + Guid.NewGuid();
            public int m_nCalls;

            public override void Invoke(object sender, IList<EventArgs> eventArgs)
            {
                m_nCalls++;
                throw new InvalidOperationException(m_sMessage);
            }
        }
        #endregion

        [Fact]
        public void Fire_HandsTheSenderAndArgsToEachSubscriber_UntilUnsubscribed()
        {
            SuperDelegate sd = new SuperDelegate("Job");
            RecordingSubscriber subscriber = new RecordingSubscriber();
            EventArgs args = new EventArgs();
            object sender = new object();

            sd.SubscribeTo(subscriber, 0);
            sd.Fire(sender, args);
            // After UnSubscribeTo the second Fire reaches nobody, so exactly one call is recorded.
            sd.UnSubscribeTo(subscriber);
            sd.Fire(sender, args);

            Assert.Equal(new[] { args }, subscriber.Calls.Single());
            Assert.Same(sender, subscriber.Senders.Single());
            Assert.Equal(0, sd.SubscriberCount);
        }

        [Fact]
        public void Fire_WithinTheMinimumInterval_HoldsArgsUntilTheFirstFireAfterIt()
        {
            SuperDelegate sd = new SuperDelegate("Interval");
            RecordingSubscriber subscriber = new RecordingSubscriber();
            EventArgs a1 = new EventArgs(), a2 = new EventArgs(), a3 = new EventArgs(), a4 = new EventArgs();
            // 500 is the minimum gap between deliveries to this subscriber; fires inside the gap
            // are buffered.
            sd.SubscribeTo(subscriber, 500);

            sd.Fire(this, a1);
            // a1 went out at once; a2 and a3 arrive within the 500 gap, so they are held and Calls
            // stays at one.
            sd.Fire(this, new List<EventArgs> { a2, a3 });
            Assert.Single(subscriber.Calls);
            Thread.Sleep(600);
            // After 600 the gap has passed, so this Fire delivers the held a2 and a3 followed by
            // a4 in one call.
            sd.Fire(this, a4);

            Assert.Equal(new[] { a1 }, subscriber.Calls[0]);
            Assert.Equal(new[] { a2, a3, a4 }, subscriber.Calls[1]);
        }

        [Fact]
        public void Subscriptions_AreCountedPerIntervalAndRemovedOnePerUnsubscribe()
        {
            SuperDelegate sd = new SuperDelegate("Counting");
            RecordingSubscriber subscriber = new RecordingSubscriber();

            sd.SubscribeTo(subscriber, 0);
            sd.SubscribeTo(subscriber, 0);
            // The same subscriber counts once per subscription, whatever its interval, giving 3.
            sd.SubscribeTo(subscriber, 10000);
            Assert.Equal(3, sd.SubscriberCount);

            // Each UnSubscribeTo with an interval removes one matching subscription, not all of
            // them.
            sd.UnSubscribeTo(subscriber, 0);
            Assert.Equal(2, sd.SubscriberCount);
            sd.UnSubscribeTo(subscriber, 0);
            Assert.Equal(1, sd.SubscriberCount);

            sd.RemoveAllSubscribers();
            Assert.Equal(0, sd.SubscriberCount);
        }

        [Fact]
        public void SubscribeTo_WithArgsAndSender_ReplaysThemToTheNewSubscriberOnly()
        {
            SuperDelegate sd = new SuperDelegate("Replay");
            RecordingSubscriber existing = new RecordingSubscriber();
            RecordingSubscriber newcomer = new RecordingSubscriber();
            EventArgs earlier = new EventArgs();
            object sender = new object();
            sd.SubscribeTo(existing, 0);

            // The given args and sender go at once, as a single call, to the newcomer only; the
            // existing subscriber receives nothing.
            sd.SubscribeTo(newcomer, 0, new List<EventArgs> { earlier }, sender);

            Assert.Empty(existing.Calls);
            Assert.Equal(new[] { earlier }, newcomer.Calls.Single());
            Assert.Same(sender, newcomer.Senders.Single());
            Assert.Equal(2, sd.SubscriberCount);
        }

        [Fact]
        public void Fire_WithMoreThan30Subscriptions_LogsAWarningAndStillFires()
        {
            string sName = "Crowded " + Guid.NewGuid();
            SuperDelegate sd = new SuperDelegate(sName);
            RecordingSubscriber subscriber = new RecordingSubscriber();
            // 31 subscriptions of one subscriber pass the limit of 30.
            for (int i = 0; i < 31; i++)
            {
                sd.SubscribeTo(subscriber, 0);
            }

            sd.Fire(this, new EventArgs());

            // Despite 31 subscriptions the subscriber gets a single call, and the warning naming
            // the delegate carries event id 1.
            Assert.Single(subscriber.Calls);
            Assert.Equal(1L, LoggedEntries.Containing(sName).Single().InstanceId);
        }

        [Fact]
        public void Fire_ToASubscriberThatThrows_LogsItDropsItAndAResubscribeBringsItBack()
        {
            SuperDelegate sd = new SuperDelegate("Failing");
            ThrowingSubscriber subscriber = new ThrowingSubscriber();
            sd.SubscribeTo(subscriber, 0);

            sd.Fire(this, new EventArgs());
            // The first Fire called the subscriber, which threw; the delegate logged the exception
            // and dropped the subscriber, so this Fire does not call it.
            sd.Fire(this, new EventArgs());

            Assert.Equal(1, subscriber.m_nCalls);
            Assert.Equal(0, sd.SubscriberCount);
            Assert.Single(LoggedEntries.Containing(subscriber.m_sMessage));

            // Dropping does not bar the subscriber: subscribing again restores delivery.
            sd.SubscribeTo(subscriber, 0);
            sd.Fire(this, new EventArgs());
            Assert.Equal(2, subscriber.m_nCalls);
        }

        [Fact]
        public void NestedTransactions_DeliverOnceAtTheOutermostEnd_InFiringOrder()
        {
            SuperDelegate sd = new SuperDelegate("Transaction");
            RecordingSubscriber subscriber = new RecordingSubscriber();
            EventArgs a1 = new EventArgs(), a2 = new EventArgs(), a3 = new EventArgs();
            sd.SubscribeTo(subscriber, 0);

            // Fires inside a transaction are held. TransactionDepthCount is static, so it counts
            // the transactions opened anywhere rather than per delegate.
            using (new SuperDelegateTransaction())
            {
                sd.Fire(this, a1);
                using (new SuperDelegateTransaction())
                {
                    Assert.Equal(2u, SuperDelegate.TransactionDepthCount);
                    sd.Fire(this, a2);
                }
                sd.Fire(this, a3);
                // Ending the inner transaction delivers nothing; only the outermost end releases
                // the held args.
                Assert.Empty(subscriber.Calls);
            }

            Assert.Equal(0u, SuperDelegate.TransactionDepthCount);
            // All three args arrive in one call in firing order, with a null sender instead of the
            // test object passed to Fire.
            Assert.Equal(new[] { a1, a2, a3 }, subscriber.Calls.Single());
            Assert.Null(subscriber.Senders.Single());
        }
    }
}
