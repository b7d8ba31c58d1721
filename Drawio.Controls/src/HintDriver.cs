/*
 * Pushes a random hint text to a subscriber's callback on a timer: Subscribe binds a shape and
 * callback and starts a thread-pool timer, each tick runs Process under a one-slot semaphore, and
 * Unsubscribe or Close stops the timer and drops both references.
 */
using System;
using System.Threading;

namespace Drawio
{
    public class HintDriver
    {
        private readonly SemaphoreSlim _updateLock = new SemaphoreSlim(1, 1);
        private Random _random = new Random();

        private Timer _timer;
        private volatile bool _updating;

        private Shape sh;
        private Action<string> updateHint;

        public HintDriver()
        { }

        public virtual void Close()
        {
            Unsubscribe();
        }

        public virtual void Subscribe(Shape sh, Action<string> updateHint)
        {
            // Subscribing the same shape again is ignored, so its callback is kept and the timer
            // is not restarted.
            if (this.sh != sh)
            {
                this.sh = sh;
                this.updateHint = updateHint;

                _timer?.Dispose();
                // The first tick comes after 100 ms, then one every 200 ms.
                _timer = new Timer(Process, null, 100, 200);
            }
        }

        public virtual void Unsubscribe()
        {
            if (_timer != null)
            {
                _timer?.Dispose();
                _timer = null;
            }

            this.sh = null;
            this.updateHint = null;
        }

        private async void Process(object obj)
        {
            await _updateLock.WaitAsync();

            try
            {
                // Still processing, skip this tick
                if (_updating == true)
                {
                    return;
                }

                _updating = true;

                // Next excludes its upper bound, so values run from 1000 to 9998.
                updateHint?.Invoke($"Random: {_random.Next(1000, 9999)}");

                _updating = false;
            }
            finally
            {
                _updateLock.Release();
            }
        }
    }
}
