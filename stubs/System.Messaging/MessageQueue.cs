// Stand-in for MSMQ (System.Messaging): a queue that keeps what is sent to it in memory.
using System.Collections.Concurrent;

namespace System.Messaging
{
    public class MessageQueue
    {
        private readonly ConcurrentQueue<object> messages = new ConcurrentQueue<object>();

        public void Send(object obj)
        {
            messages.Enqueue(obj);
        }
    }
}
