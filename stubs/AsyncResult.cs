// Part of the GamerServices and Storage stand-ins: the IAsyncResult their Begin... calls hand out,
// a value that is there once the wait handle is set.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    class StandInResult : IAsyncResult
    {
        readonly ManualResetEvent done = new ManualResetEvent(false);

        public StandInResult(object state, object value) { AsyncState = state; Value = value; }

        public object Value { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return done.WaitOne(0); } }

        public void Complete(object value)
        {
            Value = value;
            done.Set();
        }
    }
}
