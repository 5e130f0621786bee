/*
 * Wraps a using block in a per-thread transaction: firings made inside it are queued, then merged
 * per subscriber and delivered when the outermost transaction is disposed.
 */
using System;

namespace Ixmebex.Generic.DataTypes.Primitives
{
    public class SuperDelegateTransaction : IDisposable
    {
        public SuperDelegateTransaction()
        {
            SuperDelegate.StartTransaction();
        }

        public void Dispose()
        {
            // Call once per instance, since each call lowers the thread's depth count.
            SuperDelegate.EndTransaction();
        }
    }
}
