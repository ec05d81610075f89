// Stand-in for the dialog library's dispatcher wrapper and scheduler: plain WPF dispatcher timers.
using System;
using System.Windows.Threading;

namespace Pelco.Phoenix.Common.Threading
{
    public class ApplicationDispatcher
    {
        public ApplicationDispatcher(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public Dispatcher Dispatcher { get; }
    }

    public class SchedulerFactory
    {
        private readonly ApplicationDispatcher _dispatcher;

        public SchedulerFactory(ApplicationDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Runs the action once on the application's dispatcher after the delay.
        /// </summary>
        public void Schedule(TimeSpan delay, Action action)
        {
            new DispatcherTimer(delay, DispatcherPriority.Normal, (sender, e) =>
            {
                ((DispatcherTimer) sender).Stop();
                action();
            }, _dispatcher.Dispatcher);
        }
    }
}
