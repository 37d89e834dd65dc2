// Stands in for the phone's main thread: one thread pumping a queue, with its own SynchronizationContext
// that also counts running async void operations (so the host can tell when the UI is idle).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace DorveNo.Phone
{
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Tuple<SendOrPostCallback, object>> _queue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();
        readonly Thread _thread;
        int _queued, _operations;
        volatile bool _running;

        public UiThread()
        {
            _thread = new Thread(Pump) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public bool IsIdle => !_running && Volatile.Read(ref _queued) == 0 && Volatile.Read(ref _operations) == 0;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _queued);
            _queue.Add(Tuple.Create<SendOrPostCallback, object>(s => { Interlocked.Decrement(ref _queued); d(s); }, state));
        }

        // Timer ticks and animation frames: run on the UI thread but do not keep it from being idle.
        public void PostTick(Action action) => _queue.Add(Tuple.Create<SendOrPostCallback, object>(_ => action(), null));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } catch (Exception e) { error = e; } finally { done.Set(); } }, state);
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        void Pump()
        {
            SetSynchronizationContext(this);
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                _running = true;
                try { item.Item1(item.Item2); }
                catch (Exception e) { DeviceSetup.Report(e); }
                finally { _running = false; }
            }
        }
    }
}
