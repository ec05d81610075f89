// Stand-in for the Net2 client library: the views that OemClient answers with, over the rows of
// its data file (see OemClient.cs).
using System;
using System.Collections.Generic;
using System.Data;

namespace Paxton.Net2.OemClientLibrary
{
    public interface IEventView
    {
        int EventId { get; }

        int EventType { get; }

        Net2EventTypes EventTypeEnumerated { get; }

        int EventSubTypeEnumerated { get; }

        int Address { get; }

        string DeviceName { get; }

        string Username { get; }

        DateTime EventDateTime { get; }
    }

    internal class EventView : IEventView
    {
        private readonly DataRow _row;

        public EventView(DataRow row)
        {
            _row = row;
        }

        public int EventId => (int) _row["EventID"];

        public int EventType => (int) _row["EventType"];

        public Net2EventTypes EventTypeEnumerated => (Net2EventTypes) EventType;

        public int EventSubTypeEnumerated => _row["EventSubType"] as int? ?? 0;

        public int Address => _row["Address"] as int? ?? 0;

        public string DeviceName => _row["DeviceName"] as string;

        public string Username => _row["Username"] as string;

        public DateTime EventDateTime => (DateTime) _row["EventDate"];
    }

    public class EventsView
    {
        private readonly Dictionary<int, IEventView> _events;

        public EventsView(Dictionary<int, IEventView> events)
        {
            _events = events;
        }

        /// <summary>
        /// Keyed by event id, in the order asked for.
        /// </summary>
        public Dictionary<int, IEventView> EventsList() => _events;
    }

    public class OperatorsView
    {
        private readonly Dictionary<int, string> _users;

        public OperatorsView(Dictionary<int, string> users)
        {
            _users = users;
        }

        /// <summary>
        /// Operator names by user id.
        /// </summary>
        public Dictionary<int, string> UsersDictionary() => _users;
    }

    public class DoorView
    {
        public DoorView(int address, string name)
        {
            Address = address;
            Name = name;
        }

        public int Address { get; }

        public string Name { get; }
    }

    public class DoorsView
    {
        private readonly List<DoorView> _doors;

        public DoorsView(List<DoorView> doors)
        {
            _doors = doors;
        }

        public List<DoorView> DoorsList() => _doors;
    }

    public class Net2OemDisconnectedEventArgs : EventArgs
    {
        public Net2OemDisconnectedEventArgs(string serverHostName, DateTime thisEventTime, DateTime serverLastKnowUpTime)
        {
            ServerHostName = serverHostName;
            ThisEventTime = thisEventTime;
            ServerLastKnowUpTime = serverLastKnowUpTime;
        }

        public string ServerHostName { get; }

        public DateTime ThisEventTime { get; }

        public DateTime ServerLastKnowUpTime { get; }
    }

    public class Net2OemReconnectedEventArgs : EventArgs
    {
        public Net2OemReconnectedEventArgs(string serverHostName, DateTime thisEventTime, bool reAuthenticationRequired)
        {
            ServerHostName = serverHostName;
            ThisEventTime = thisEventTime;
            ReAuthenticationRequired = reAuthenticationRequired;
        }

        public string ServerHostName { get; }

        public DateTime ThisEventTime { get; }

        public bool ReAuthenticationRequired { get; }
    }

    /// <summary>
    /// The event types that the service maps to access situations. The numbers are this
    /// stand-in's own.
    /// </summary>
    public enum Net2EventTypes
    {
        AccessGranted = 1,
        AccessGrantedExit,
        AccessGrantedExitLaunchedByFirstPersonIn,
        CardOrPinPlusEntry,
        CardOrPinPlusExit,
        AccessGrantedOneTimeRequestToExit,
        CardPlusPinGranted,
        CardPlusPinGrantedExit,
        CardPlusPinExitAlarmAcknowledgement,
        EnteredValidPin1,
        AccessDenied,
        AccessDeniedExit,
        CardTimezoneDoesNotMatchDoorTimezone,
        PinRequiredButCardInvalidForExit,
        PinRequiredButOTRStillActiveForExit,
        PinRequiredButAccessedByAntiPASS,
        CardPlusPinNotAllowed,
        CardPlusPinNotAllowedExit,
        CardPlusPinFailed,
        AccessDoorOpened,
        AccessDoorNoLongerPropped,
        AccessDoorClosed,
        AccessDoorRelockedWhenClosed,
        AccessDoorUnlatched,
        RemoteRelayOpenApCasonly,
        AccessDoorForced,
        AccessDoorPropped,
        AccessDoorFault
    }
}
