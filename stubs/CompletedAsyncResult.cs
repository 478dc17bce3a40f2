// Stand-in helper for the XNA stand-ins in this folder: the IAsyncResult of an operation that
// completes at once, as the guide's keyboard input and the storage selector do here.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    internal class CompletedAsyncResult : IAsyncResult
    {
        public CompletedAsyncResult(object state, object value)
        {
            AsyncState = state;
            Value = value;
        }

        public object Value { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        /// <summary>
        /// Makes the completed result and hands it to the callback, as XNA does when done.
        /// </summary>
        public static IAsyncResult Complete(AsyncCallback callback, object state, object value)
        {
            CompletedAsyncResult result = new CompletedAsyncResult(state, value);
            if (callback != null)
                callback(result);
            return result;
        }
    }
}
