/*
 * Polls a Net2 client for events on a background thread and passes each one to
 * EventHandler.OemClient_OnNet2AccessEvent. Start runs the worker loop, which calls Poll, sleeps,
 * and checks for a cancellation requested by Stop. LastEventId is the shared cursor, where -1
 * means no position yet. In that case Poll first reads one event, using the last-event sorting, to
 * set the cursor. It then fetches up to 1000 events with the query built from the cursor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace VxNet2Events.Service
{
    public class EventPoller
    {
        /// <summary>
        /// The loop sleeps POLL_SECONDS * 1000 = 5000 ms between polls.
        /// </summary>
        private const int POLL_SECONDS = 5;

        public int LastEventId { get; set; }

        private readonly BackgroundWorker _backgroundWorker = new BackgroundWorker();

        public EventPoller()
        {
            LastEventId = -1;
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.DoWork += BackgroundWorker_DoWork;
        }

        public void Start()
        {
            // RunWorkerAsync throws if the worker is already running, so Start does nothing while
            // it is busy.
            if (!_backgroundWorker.IsBusy)
            {
                _backgroundWorker.RunWorkerAsync();
            }
        }

        public void Stop()
        {
            // This only requests cancellation. The loop notices it on its next pass, after any
            // Poll in progress and up to five seconds of sleep.
            _backgroundWorker?.CancelAsync();
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            var worker = sender as BackgroundWorker;

            if (worker == null)
                return;
            
            Common.LogHelper.Log.Debug("Starting Event Poller");

            while (true)
            {
                if (worker.CancellationPending)
                {
                    args.Cancel = true;

                    // A later Start sets the cursor again from the last event instead of resuming
                    // from here.
                    LastEventId = -1;

                    return;
                }

                Poll();

                Thread.Sleep(POLL_SECONDS * 1000);
            }
        }

        private void Poll()
        {
            try
            {
                if (LastEventId == -1)
                {
                    // If this returns no events, LastEventId stays -1.
                    var lastEventView = EventHandler.Net2Client?.ViewEvents(1, string.Format(Common.Properties.Resources.EventPollSqlQuery, LastEventId), Common.Properties.Resources.LastEventSqlSorting);

                    if (lastEventView == null)
                    {
                        Common.LogHelper.Log.Debug("Event poll returned null");

                        return;
                    }

                    if (lastEventView.EventsList().Count > 0)
                    {
                        LastEventId = lastEventView.EventsList().Last().Value.EventId;
                    }

                    Common.LogHelper.Log.Debug($"LastEventId: {LastEventId}");
                }

                var eventViews = EventHandler.Net2Client?.ViewEvents(1000, string.Format(Common.Properties.Resources.EventPollSqlQuery, LastEventId), Common.Properties.Resources.EventPollSqlSorting);

                if (eventViews == null)
                {
                    Common.LogHelper.Log.Debug("Event poll returned null");

                    return;
                }

                if (eventViews.EventsList().Count > 0)
                {
                    // The cursor becomes the last event in list order, so the sorting decides
                    // which ID the next query starts from.
                    LastEventId = eventViews.EventsList().Last().Value.EventId;

                    Common.LogHelper.Log.Debug($"Event poll returned {eventViews.EventsList().Count} events.  LastEventId is now {LastEventId}");
                }

                foreach (var eventView in eventViews.EventsList())
                {
                    Common.LogHelper.Log.Debug($"Processing Event {eventView.Key}:  {eventView.Value.EventTypeEnumerated} - {eventView.Value.EventSubTypeEnumerated}");

                    EventHandler.OemClient_OnNet2AccessEvent(this, eventView.Value);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so polling continues on the next pass.
                Common.LogHelper.Log.Exception(ex);
            }
        }
    }
}
