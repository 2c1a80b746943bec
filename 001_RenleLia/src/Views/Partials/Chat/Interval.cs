using System;
using System.Threading;
using Xamarin.Forms;

namespace RenleLia.Views.Partials.Chat
{
    /// <summary>
    /// Runs an action again and again on the UI thread, every so many milliseconds, until it is
    /// stopped (like a script's setInterval). One interval runs at a time: _timer is the current
    /// one, and a Set while it runs hands it the new action and keeps its beat, so that steady
    /// keystrokes do not keep putting its first run off.
    /// </summary>
    public static class Interval
    {
        public static CancellationTokenSource _timer;
        static Action _action;

        public static CancellationTokenSource Set(Action action, int milliseconds)
        {
            _action = action;
            if (_timer != null)
                return _timer;
            var timer = new CancellationTokenSource();
            _timer = timer;
            Device.StartTimer(TimeSpan.FromMilliseconds(milliseconds), () =>
            {
                if (timer.IsCancellationRequested)
                    return false;
                _action();
                return !timer.IsCancellationRequested;
            });
            return timer;
        }

        public static void Stop(CancellationTokenSource timer)
        {
            if (timer == null)
                return;
            timer.Cancel();
            if (_timer == timer)
                _timer = null;
        }
    }
}
