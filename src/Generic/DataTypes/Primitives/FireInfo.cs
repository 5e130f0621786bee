/*
 * Bundles what one delivery of an event needs: the delegate to call, the sender, the event
 * arguments, the EventInfo list and a name for the delegate. Each field is set once in the
 * constructor and exposed through a read-only property. The two lists are stored by reference as
 * given, so later changes made through those references show through here.
 */
using System;
using System.Collections.Generic;
using Ixmebex.Generic.Event;
using System.Collections;

namespace Ixmebex.Generic.DataTypes.Primitives
{
    class FireInfo
    {
        private readonly BaseSuperDelegate m_del;
        private readonly object m_sender;
        private readonly IList<EventArgs> m_eventArgs;
        private readonly List<EventInfo> m_ei;
        private readonly string m_sName;
        public FireInfo(BaseSuperDelegate del, object sender, IList<EventArgs> eventArgs, List<EventInfo> ei, String sName)
        {
            m_del = del;
            m_sender = sender;
            m_eventArgs = eventArgs;
            m_ei = ei;
            m_sName = sName;
        }

        internal BaseSuperDelegate Delegate
        {
            get { return m_del; }
        }


        internal object Sender
        {
            get { return m_sender; }
        }

        internal IList<EventArgs> Eventargs
        {
            get { return m_eventArgs; }
        }

        internal string DelegateName
        {
            get { return m_sName; }
        }

        internal List<EventInfo> Eventinfo
        {
            get { return m_ei; }
        }

    }
}
