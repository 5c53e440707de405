using System;
using System.Threading;
using System.Windows;

namespace ElroNex
{
    /// <summary>
    /// Runs an action once after a quiet period. Each Defer restarts the wait, so a burst of calls
    /// runs the action only once, on the UI thread, after the last call.
    /// </summary>
    public class DeferredAction
    {
        private readonly Action _action;
        private readonly Timer _timer;

        private DeferredAction(Action action)
        {
            _action = action;
            _timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        public static DeferredAction Create(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            return new DeferredAction(action);
        }

        public void Defer(TimeSpan delay)
        {
            _timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        private void OnTimer(object state)
        {
            Application app = Application.Current;
            if (app != null)
            {
                app.Dispatcher.BeginInvoke(_action);
            }
        }
    }
}
