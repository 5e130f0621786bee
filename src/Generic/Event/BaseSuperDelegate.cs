using System;
using System.Collections.Generic;

namespace Ixmebex.Generic.Event
{
    /// <summary>
    /// The base of a SuperDelegate subscriber. The library's callers write the subclasses; each
    /// call hands over every event arg buffered since the subscriber's last call.
    /// </summary>
    public abstract class BaseSuperDelegate
    {
        public abstract void Invoke(object sender, IList<EventArgs> eventArgs);
    }
}
