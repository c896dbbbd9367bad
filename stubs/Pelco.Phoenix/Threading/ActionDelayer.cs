// Stand-in for Pelco.Phoenix's ActionDelayer: each Execute postpones the action until calls have paused for the delay;
// executeFirst also runs the first call of a burst at once.
using System;
using System.Threading;

namespace Pelco.Phoenix.Common.Threading
{
    public class ActionDelayer
    {
        private readonly TimeSpan _delay;
        private readonly bool _executeFirst;
        private readonly Timer _timer;
        private Action _action;
        private bool _busy;

        public ActionDelayer(TimeSpan delay, bool executeFirst, bool onCallerContext)
        {
            _delay = delay;
            _executeFirst = executeFirst;
            _timer = new Timer(_ => Run());
        }

        public void Execute(Action action)
        {
            Action now = null;
            lock (_timer)
            {
                if (_executeFirst && !_busy)
                    now = action;
                else
                    _action = action;
                _busy = true;
                _timer.Change(_delay, Timeout.InfiniteTimeSpan);
            }
            now?.Invoke();
        }

        private void Run()
        {
            Action action;
            lock (_timer)
            {
                action = _action;
                _action = null;
                _busy = false;
            }
            action?.Invoke();
        }
    }
}
