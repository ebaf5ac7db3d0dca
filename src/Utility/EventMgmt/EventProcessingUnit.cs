/*
 * A producer-consumer queue: ProcessEvent adds to one BlockingCollection, and every thread Start
 * makes takes items from it and calls the handler. With more than one thread, events can be
 * handled at the same time and out of order. All workers share the collection and the cancellation
 * source, and Dispose ends them all through that source.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Utility.EventMgmt
{
    public delegate void EventConsumerHandler<T>(T e);

    /// <summary>
    /// Queues events and hands each to the handler on a pool of worker threads named after the
    /// unit. Events given before Start() wait for it; Dispose() stops the workers.
    /// </summary>
    public class EventProcessingUnit<T> : IDisposable
    {
        private readonly EventConsumerHandler<T> Handler;
        private readonly int ThreadPoolSize;
        private readonly string Name;
        /// <summary>
        /// Never marked complete, so workers end only through Stopping.
        /// </summary>
        private readonly BlockingCollection<T> Events = new BlockingCollection<T>();
        private readonly CancellationTokenSource Stopping = new CancellationTokenSource();

        public EventProcessingUnit(EventConsumerHandler<T> handler, int threadPoolSize, string name)
        {
            Handler = handler;
            ThreadPoolSize = threadPoolSize;
            Name = name;
        }

        public void Start()
        {
            // A pool size of zero or less starts no worker, and events just pile up; calling Start
            // again adds another set of workers.
            for (int i = 0; i < ThreadPoolSize; i++)
            {
                Thread worker = new Thread(Work);
                worker.Name = Name + "-" + i;
                // Background threads do not keep the process alive, which lets the service exit
                // once Main returns.
                worker.IsBackground = true;
                worker.Start();
            }
        }

        public void ProcessEvent(T e)
        {
            Events.Add(e);
        }

        private void Work()
        {
            try
            {
                // Blocks until an item arrives or Stopping is cancelled; cancelling throws
                // OperationCanceledException, caught below so the thread ends quietly. An
                // exception from Handler is not caught and ends that worker.
                foreach (T e in Events.GetConsumingEnumerable(Stopping.Token))
                {
                    Handler(e);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void Dispose()
        {
            // Only cancels: events still queued are dropped, and events added afterwards are
            // accepted but no worker takes them.
            Stopping.Cancel();
        }
    }
}
