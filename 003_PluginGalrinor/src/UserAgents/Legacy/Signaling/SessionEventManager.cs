/*
 * Runs session-event callbacks in strict queue order on one long-running worker task, away from
 * the thread that queues them. Enqueue adds the callback and then releases a semaphore. Each
 * release lets the worker take one item. StopProcess cancels the worker, but the queue and the
 * semaphore count survive, so events queued while stopped run after the next StartProcess. A
 * handler that throws is logged, and processing goes on.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Plugin.XamarinUtil.Logging;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// One queued raise of a session event.
    /// </summary>
    internal class SessionEvent
    {
        /// <summary>
        /// The callback is stored as given; a null action throws only when Invoke runs it.
        /// </summary>
        private readonly Action _eventInvokeAction;

        public SessionEvent(Action eventInvokeAction)
        {
            _eventInvokeAction = eventInvokeAction;
        }

        public void Invoke()
        {
            _eventInvokeAction();
        }
    }

    /// <summary>
    /// Runs the queued events one at a time, in the order they were queued,
    /// on a worker of its own, so that handlers never run on the receive thread. Events queued
    /// before StartProcess wait for it.
    /// </summary>
    internal class SessionEventManager
    {
        private readonly ConcurrentQueue<SessionEvent> _events = new ConcurrentQueue<SessionEvent>();
        /// <summary>
        /// Counts queued but not yet taken events; it starts at zero, so the worker blocks until
        /// the first Enqueue.
        /// </summary>
        private readonly SemaphoreSlim _queued = new SemaphoreSlim(0);
        private readonly object _sync = new object();
        /// <summary>
        /// Non-null exactly while a worker is meant to run; the lock keeps start and stop from
        /// racing on it.
        /// </summary>
        private CancellationTokenSource _processCts;
        /// <summary>
        /// Type name of the owner, used only in error log lines; it is null when the owner is null.
        /// </summary>
        private string _ownerName;

        public void StartProcess(object owner)
        {
            lock (_sync)
            {
                // A second StartProcess while running does nothing, so only one worker takes
                // events.
                if (_processCts != null)
                {
                    return;
                }
                _ownerName = owner?.GetType().Name;
                _processCts = new CancellationTokenSource();
                var token = _processCts.Token;
                // LongRunning asks for a dedicated thread, since this loop blocks for the whole
                // session.
                Task.Factory.StartNew(() => Process(token), TaskCreationOptions.LongRunning);
            }
        }

        public void StopProcess()
        {
            lock (_sync)
            {
                // Cancellation is seen only inside Wait, so a handler that is already running
                // finishes first.
                _processCts?.Cancel();
                _processCts = null;
            }
        }

        public void Enqueue(SessionEvent sessionEvent)
        {
            // The item is queued before the count is released, so a passed Wait has an item ready
            // to dequeue.
            _events.Enqueue(sessionEvent);
            _queued.Release();
        }

        private void Process(CancellationToken token)
        {
            while (true)
            {
                try
                {
                    _queued.Wait(token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is the only way out of the loop.
                    break;
                }

                if (_events.TryDequeue(out var sessionEvent))
                {
                    try
                    {
                        sessionEvent.Invoke();
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps one faulty handler from ending the worker and
                        // stranding later events.
                        EventLogger.LogError("GalrinorXamarinSDK", $"{_ownerName} のイベント処理中に予期しないエラーが発生しました。", ex, false);
                    }
                }
            }
        }
    }
}
