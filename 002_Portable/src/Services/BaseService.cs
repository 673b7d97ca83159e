/*
 * Shared timer plumbing for polling services: a subclass sets action, and Start builds a PclTimer
 * from IntervalSeconds and AutoReset on first call, then reuses it.
 */
using Portable.Helper;
using System;

namespace Portable.Services
{
    class BaseService : IService
    {
        public int IntervalSeconds { get; set; }
        public bool AutoReset { get; set; }

        public IHybridWebViewPortable WebView { get; set; }
        public IDataAccess DataAccess { get; set; }

        protected EventHandler action { get; set; }

        private PclTimer timer;

        public void Start()
        {
            if (timer == null)
            {
                timer = new PclTimer(TimeSpan.FromSeconds(IntervalSeconds), action, !AutoReset);
            }
            timer.Start();
        }

        /// <summary>
        /// Start must have run first, since the timer is created there.
        /// </summary>
        public void Stop()
        {
            timer.Stop();
        }

    }
}
