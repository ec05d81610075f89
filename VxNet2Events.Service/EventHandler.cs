/*
 * Forwards events from a Net2 access-control server into a VX system as injected situation events,
 * keeping all state in static fields that the instance methods and static handlers share. Start
 * logs into VX, connects to Net2 and authenticates by matching the configured username in the
 * operator list, adds any missing situation types, attaches the disconnect and reconnect handlers,
 * then starts an EventPoller. The access-event handler filters each event by type and door
 * settings, maps it to a situation type and injects it into VX. Stop tears this down, and
 * UpdateConfig rereads configuration between Stop and Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Paxton.Net2.OemClientLibrary;
using VxNet2Events.Common;
using VxNet2Events.Common.LogHelper;
using VxNet2Events.Common.Properties;
using VxSdkNet;
using static VxSdkNet.Results;

namespace VxNet2Events.Service
{
    /// <summary>
    /// Implements IServiceMessenger. Because every field is static, all instances and the static
    /// handlers read and write one shared set of connections and configuration.
    /// </summary>
    public class EventHandler : IServiceMessenger
    {
        #region Public Member Variables

        /// <summary>
        /// Set by InitNet2Client only after an operator authenticates. It is nulled when that fails
        /// and again by Stop, so callers guard it with null checks.
        /// </summary>
        public static OemClient Net2Client;

        #endregion // Public Member Variables

        #region Private Member Variables

        /// <summary>
        /// Loaded in the constructor and again in UpdateConfig. It drives the event, door and
        /// server-connection filters used by the static handlers.
        /// </summary>
        private static Config _config;
        /// <summary>
        /// Filled from SelectedDoors only when MonitorAllDoors is false.
        /// UnsubscribeToAccessControlUnits only logs and clears it, and door filtering in the
        /// access handler reads _config.SelectedDoors directly.
        /// </summary>
        private static List<int> _masterDoorList;
        /// <summary>
        /// Created only as the last step of a fully successful Start. The access handler moves its
        /// LastEventId forward.
        /// </summary>
        private static EventPoller _poller;
        /// <summary>
        /// Operator key that authenticated in InitNet2Client. The reconnect handler reuses it to
        /// authenticate again.
        /// </summary>
        private static int _userId;
        /// <summary>
        /// Non-null only after a successful VX login. Every handler returns early while it is null,
        /// so events arriving before Start completes or after Stop are dropped.
        /// </summary>
        private static VXSystem _vxSystem;

        #endregion // Private Member Variables

        #region Public Member Functions

        /// <summary>
        /// Because the fields are static, constructing another instance resets the door list and
        /// configuration shared with any running instance.
        /// </summary>
        public EventHandler()
        {
            _masterDoorList = new List<int>();
            _config = Helpers.ReadConfig();
        }

        /// <summary>
        /// Stop runs before the reread so the poller, handlers and connections built from the old
        /// settings are released. Start then rebuilds everything from the new _config.
        /// </summary>
        public void UpdateConfig()
        {
            Log.Info(Resources.StoppingEventHandlerMessage);
            Stop();
            Log.Info(Resources.ReadingConfigMessage);
            _config = Helpers.ReadConfig();
            Log.Info(Resources.RestartingEventHandlerMessage);
            Start();
        }

        #endregion // Public Member Functions

        #region Internal Member Functions

        /// <summary>
        /// Turns one Net2 event into a VX event. Access-control types use fixed situation names,
        /// and other types must be in EventDefinitions and pass the event filter. Every event then
        /// passes the door filter before injection, and any exception is logged rather than thrown
        /// to the caller.
        /// </summary>
        internal static void OemClient_OnNet2AccessEvent(object sender, IEventView net2Event)
        {
            try
            {
                if (_vxSystem == null) return;

                // LastEventId only moves forward. With LastEventId 100, event 105 sets it to 105,
                // while a late event 90 leaves it at 100.
                if (_poller != null &&
                    net2Event.EventId > _poller.LastEventId)
                {
                    _poller.LastEventId = net2Event.EventId;
                }

                // An empty result means the type is not in the access-control switch, so it is
                // handled through EventDefinitions instead.
                var situation = GetAccessControlType(net2Event.EventTypeEnumerated);
                var isAccessControlEvent = !string.IsNullOrEmpty(situation);
                if (!isAccessControlEvent)
                {
                    // Types with no definition are dropped without logging, since no situation
                    // type exists for them.
                    if (!Helpers.EventDefinitions.ContainsKey((int) net2Event.EventType)) return;

                    // The event-type filter applies only to non-access-control events. Access
                    // granted, denied and door events bypass SelectedEvents.
                    if (!_config.MonitorAllEvents &&
                        !_config.SelectedEvents.Contains((int) net2Event.EventType))
                    {
                        Log.Debug(string.Format(Resources.IgnoringEventMessage, net2Event.EventType));
                        return;
                    }

                    // Uses the same formatting as SetUpSituations, so the name matches a situation
                    // type created at start-up.
                    situation = FormatEnumType((int) net2Event.EventType);
                    if (string.IsNullOrEmpty(situation)) return;
                }

                // An address of 0 or less skips the door filter. With SelectedDoors ids {3, 7},
                // address 5 is dropped, while address 0 or door 7 passes.
                if (net2Event.Address > 0 &&
                    !_config.MonitorAllDoors &&
                    _config.SelectedDoors.All(door => door.Id != net2Event.Address))
                {
                    Log.Debug(string.Format(Resources.IgnoringDoorMessage, net2Event.Address));
                    return;
                }

                Log.Info(string.Format(Resources.AddingEventMessage, net2Event.EventId, situation));
                var newEvent = new NewEvent
                {
                    Time = net2Event.EventDateTime.ToUniversalTime(),
                    SituationType = situation,
                    SourceDeviceId = Resources.VxNet2EventServiceName,
                    Properties = new List<KeyValuePair<string, string>>()
                };

                // Door id and name are attached for access-control events even when Address is 0,
                // and for any other event that carries a door address.
                if (isAccessControlEvent || net2Event.Address > 0)
                {
                    newEvent.Properties.Add(new KeyValuePair<string, string>(Resources.APIdKey, net2Event.Address.ToString()));
                    newEvent.Properties.Add(new KeyValuePair<string, string>(Resources.APNameKey, net2Event.DeviceName));
                }

                if (!string.IsNullOrEmpty(net2Event.Username))
                {
                    newEvent.Properties.Add(new KeyValuePair<string, string>(Resources.DataKey, string.Format(Resources.UserIdDataFormat, net2Event.Username)));
                }

                // Send this event to Viewer
                Value value = _vxSystem.InjectEvent(newEvent);

                // The returned status is only logged; the handler does not branch on it.
                Log.Debug(string.Format(Resources.InjectEventFormat, net2Event.EventId, value));
            }
            catch (Exception e)
            {
                Log.Exception(string.Format(Resources.AddEventErrorFormat, net2Event.EventId), e);
            }
        }

        /// <summary>
        /// Injects a reconnect situation whose source is the server host name. Afterwards it
        /// authenticates again with the stored _userId and the configured password, and an
        /// exception anywhere is logged and stops the rest of the method.
        /// </summary>
        internal static void OemClient_OnNet2ServerReconnected(object sender, Net2OemReconnectedEventArgs args)
        {
            Log.Info(string.Format(Resources.ReconnectEventFormat, args.ServerHostName));
            try
            {
                if (_vxSystem == null) return;

                // Formats the same resource string that SetUpSituations registers, so the injected
                // type matches an existing situation.
                var situation = FormatEnumType(Resources.Net2ReconnectMessage);
                var newEvent = new NewEvent
                {
                    Time = args.ThisEventTime.ToUniversalTime(),
                    SituationType = situation,
                    SourceDeviceId = args.ServerHostName,
                    Properties = new List<KeyValuePair<string, string>>()
                };
                newEvent.Properties.Add(new KeyValuePair<string, string>(Resources.DataKey, string.Format(Resources.ReauthDataFormat, args.ReAuthenticationRequired)));

                // Send this event to Viewer
                Value value = _vxSystem.InjectEvent(newEvent);
                Log.Debug(string.Format(Resources.InjectEventFormatShort, value));

                // Authenticate user to resume event stream
                Net2Client?.AuthenticateUser(_userId, _config.Net2ServerInfo.Password);
            }
            catch (Exception e)
            {
                Log.Exception(Resources.AddEventErrorMessage, e);
            }
        }

        /// <summary>
        /// Injects a disconnect situation with the server's last known uptime as data. Unlike the
        /// reconnect path, it attempts no authentication.
        /// </summary>
        internal static void OemClient_OnNet2ServerDisconnected(object sender, Net2OemDisconnectedEventArgs args)
        {
            Log.Info(string.Format(Resources.DisconnectEventFormat, args.ServerHostName));
            try
            {
                if (_vxSystem == null) return;

                var situation = FormatEnumType(Resources.Net2DisconnectMessage);
                var newEvent = new NewEvent
                {
                    Time = args.ThisEventTime.ToUniversalTime(),
                    SituationType = situation,
                    SourceDeviceId = args.ServerHostName,
                    Properties = new List<KeyValuePair<string, string>>()
                };
                // The custom pattern uses 12-hour time with an AM/PM designator taken from the
                // current culture.
                newEvent.Properties.Add(new KeyValuePair<string, string>(Resources.DataKey, string.Format(Resources.UptimeDataFormat, args.ServerLastKnowUpTime.ToString("M/d/yyyy h:mm:ss tt"))));

                // Send this event to Viewer
                Value value = _vxSystem.InjectEvent(newEvent);
                Log.Debug(string.Format(Resources.InjectEventFormatShort, value));
            }
            catch (Exception e)
            {
                Log.Exception(Resources.AddEventErrorMessage, e);
            }
        }

        /// <summary>
        /// Order matters: the VX login must exist before SetUpSituations queries it, and Net2Client
        /// must exist before its handlers are attached. Any failing step returns early without
        /// starting the poller, and resources already created stay open until Stop.
        /// </summary>
        internal void Start()
        {
            if (!InitVxSystem() || _vxSystem == null) return;
            if (!InitNet2Client() || Net2Client == null) return;
            if (!SetUpSituations()) return;
            if (!SubscribeToNet2Events()) return;

            _poller = new EventPoller();
            _poller.Start();
        }

        /// <summary>
        /// Each teardown stage has its own try block, so an exception in one still lets the later
        /// stages run. Nulling the fields makes the handlers' null guards drop any event that
        /// arrives afterwards.
        /// </summary>
        internal void Stop()
        {
            try
            {
                _poller?.Stop();
                UnsubscribeToAccessControlUnits();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            try
            {
                Log.Debug(Resources.DisposeSystemMessage);
                _vxSystem?.Dispose();
                _vxSystem = null;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            try
            {
                Log.Debug(Resources.DisposeClientMessage);
                Net2Client?.Dispose();
                Net2Client = null;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        #endregion // Internal Member Functions

        #region Private Member Functions

        /// <summary>
        /// Returns an empty string for undefined event numbers, and the access handler drops the
        /// event in that case.
        /// </summary>
        private static string FormatEnumType(int value)
        {
            var result = string.Empty;
            if (Helpers.EventDefinitions.TryGetValue(value, out var type))
            {
                result = FormatEnumType(type);
            }
            return result;
        }

        /// <summary>
        /// Each regex match is replaced by a space followed by its first capture group. Spaces and
        /// hyphens then become underscores, the result is lowercased and BaseSituationType is
        /// prefixed; for a value the pattern does not match, "Door-Held Open" becomes the prefix
        /// plus "door_held_open".
        /// </summary>
        private static string FormatEnumType(string value)
        {
            // Split words and format as snake_case
            var formattedValue = string.Concat(
                Regex.Replace(value, Resources.DetailsRegex, " $1")
                     .Replace(' ', '_')
                     .Replace('-', '_')
                     .ToLower());

            return Resources.BaseSituationType + formattedValue;
        }

        /// <summary>
        /// Groups several Net2 event types under one situation name, for example both
        /// AccessDoorOpened and AccessDoorNoLongerPropped map to AccessDoorOpened. Unlisted types
        /// return an empty string.
        /// </summary>
        private static string GetAccessControlType(Net2EventTypes eventType)
        {
            string result = string.Empty;
            switch (eventType)
            {
                case Net2EventTypes.AccessGranted:
                case Net2EventTypes.AccessGrantedExit:
                case Net2EventTypes.AccessGrantedExitLaunchedByFirstPersonIn:
                case Net2EventTypes.CardOrPinPlusEntry:
                case Net2EventTypes.CardOrPinPlusExit:
                case Net2EventTypes.AccessGrantedOneTimeRequestToExit:
                case Net2EventTypes.CardPlusPinGranted:
                case Net2EventTypes.CardPlusPinGrantedExit:
                case Net2EventTypes.CardPlusPinExitAlarmAcknowledgement:
                case Net2EventTypes.EnteredValidPin1:
                    result = Resources.AccessGranted;
                    break;
                case Net2EventTypes.AccessDenied:
                case Net2EventTypes.AccessDeniedExit:
                case Net2EventTypes.CardTimezoneDoesNotMatchDoorTimezone:
                case Net2EventTypes.PinRequiredButCardInvalidForExit:
                case Net2EventTypes.PinRequiredButOTRStillActiveForExit:
                case Net2EventTypes.PinRequiredButAccessedByAntiPASS:
                case Net2EventTypes.CardPlusPinNotAllowed:
                case Net2EventTypes.CardPlusPinNotAllowedExit:
                case Net2EventTypes.CardPlusPinFailed:
                    result = Resources.AccessDenied;
                    break;
                case Net2EventTypes.AccessDoorOpened:
                case Net2EventTypes.AccessDoorNoLongerPropped:
                    result = Resources.AccessDoorOpened;
                    break;
                case Net2EventTypes.AccessDoorClosed:
                    result = Resources.AccessDoorClosed;
                    break;
                case Net2EventTypes.AccessDoorRelockedWhenClosed:
                    result = Resources.AccessDoorLocked;
                    break;
                case Net2EventTypes.AccessDoorUnlatched:
                case Net2EventTypes.RemoteRelayOpenApCasonly:
                    result = Resources.AccessDoorUnlocked;
                    break;
                case Net2EventTypes.AccessDoorForced:
                    result = Resources.AccessDoorForced;
                    break;
                case Net2EventTypes.AccessDoorPropped:
                    result = Resources.AccessDoorPropped;
                    break;
                case Net2EventTypes.AccessDoorFault:
                    result = Resources.AccessDoorFaulted;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Each missing setting logs a warning and returns false. Every failure path, including no
        /// matching operator, falls through to the disposal below, so Net2Client is null whenever
        /// this returns false.
        /// </summary>
        private static bool InitNet2Client()
        {
            try
            {
                if (_config?.Net2ServerInfo == null)
                {
                    Log.Warn(Resources.Net2ConfigNotFoundMessage);
                    return false;
                }
                if (string.IsNullOrEmpty(_config.Net2ServerInfo.Ip))
                {
                    Log.Warn(Resources.Net2IpErrorMessage);
                    return false;
                }
                if (string.IsNullOrEmpty(_config.Net2ServerInfo.Username))
                {
                    Log.Warn(Resources.Net2UsernameErrorMessage);
                    return false;
                }
                if (string.IsNullOrEmpty(_config.Net2ServerInfo.Password))
                {
                    Log.Warn(Resources.Net2PasswordErrorMessage);
                    return false;
                }

                // A port of 0 or less falls back to 8025.
                var serverPort = (_config.Net2ServerInfo.Port > 0) ?
                                 _config.Net2ServerInfo.Port :
                                 8025;

                Net2Client = new OemClient(_config.Net2ServerInfo.Ip, serverPort);
                // A null LastErrorMessage right after construction is taken as a successful
                // connection.
                if (Net2Client.LastErrorMessage == null)
                {
                    Dictionary<int, string> usersList = Net2Client.GetListOfOperators().UsersDictionary();

                    // Names are compared with ==, which is case-sensitive. If several operators
                    // share the name, each is tried in turn until one authenticates, and each
                    // failure is logged.
                    foreach (int key in usersList.Keys)
                    {
                        if (usersList[key] == _config.Net2ServerInfo.Username)
                        {
                            var user = Net2Client.AuthenticateUser(key, _config.Net2ServerInfo.Password);
                            if (user != null)
                            {
                                _userId = key;

                                return true;
                            }

                            var errorMessage = string.IsNullOrEmpty(Net2Client.LastErrorMessage) ?
                                               Resources.LoginFailedMessage :
                                               Net2Client.LastErrorMessage;
                            Log.Error(errorMessage);
                        }
                    }
                }
                else
                {
                    Log.Error(Net2Client.LastErrorMessage);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            // Reached on every failure path, including an exception above, so no half-initialised
            // client is left in the shared field.
            try
            {
                Log.Debug(Resources.DisposeClientMessage);
                Net2Client?.Dispose();
                Net2Client = null;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return false;
        }

        /// <summary>
        /// Validates the VX settings, then connects and logs in. It returns false, leaving
        /// _vxSystem null, on any missing setting or rejected login.
        /// </summary>
        private static bool InitVxSystem()
        {
            if (_config?.VxServerInfo == null)
            {
                Log.Warn(Resources.VxConfigNotFoundMessage);
                return false;
            }
            if (string.IsNullOrEmpty(_config.VxServerInfo.Ip))
            {
                Log.Warn(Resources.VxIpErrorMessage);
                return false;
            }
            if (string.IsNullOrEmpty(_config.VxServerInfo.Username))
            {
                Log.Warn(Resources.VxUsernameErrorMessage);
                return false;
            }
            if (string.IsNullOrEmpty(_config.VxServerInfo.Password))
            {
                Log.Warn(Resources.VxPasswordErrorMessage);
                return false;
            }

            // A port of 0 or less falls back to 443.
            var serverPort = (_config.VxServerInfo.Port > 0) ?
                             _config.VxServerInfo.Port :
                             443;

            _vxSystem = new VXSystem(_config.VxServerInfo.Ip,
                                     serverPort,
                                     true,
                                     Resources.LicenseKey);

            var result = _vxSystem.Login(_config.VxServerInfo.Username,
                                         _config.VxServerInfo.Password);
            // GraceLicense is treated as a successful login, the same as Success.
            // Any other result disposes the system so _vxSystem stays null.
            switch (result)
            {
                case Value.Success:
                case Value.GraceLicense:
                    Log.Info(Resources.VxLoggedInMessage);
                    return true;

                default:
                    Log.Error(string.Format(Resources.VxLoginErrorFormat, result));
                    _vxSystem?.Dispose();
                    _vxSystem = null;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Registers a situation type for each event definition plus the disconnect and reconnect
        /// messages, skipping types that already exist so a restart adds no duplicates. A failing
        /// add marks the result false but the loop continues with the rest.
        /// </summary>
        private static bool SetUpSituations()
        {
            var success = true;

            var filter = new Dictionary<Filters.Value, string>
            {
                { Filters.Value.SearchText, Resources.SituationQuery }
            };
            var situations = _vxSystem?.GetSituations(filter);
            // A null result means the query could not be made, so Start stops before touching Net2
            // events.
            if (situations == null) return false;

            var situationNames = Helpers.EventDefinitions.Values.ToList();
            situationNames.Add(Resources.Net2DisconnectMessage);
            situationNames.Add(Resources.Net2ReconnectMessage);
            foreach (var situationName in situationNames)
            {
                try
                {
                    var situationType = FormatEnumType(situationName);

                    // First make sure it's not already there
                    if (situations.Any(sit => sit.Type == situationType)) continue;

                    // NOTE: Opening situations:
                    // -show popup
                    // -expand banner
                    // -log event
                    // -notify
                    Log.Debug(string.Format(Resources.AddingSituationFormat, situationType));
                    var newSituation = new NewSituation
                    {
                        ShouldExpandBanner = true,
                        ShouldLog = true,
                        ShouldNotify = true,
                        ShouldPopupBanner = true,
                        AutoAcknowledge = -1, // Never auto-acknowledge
                        Severity = 5,
                        Type = situationType
                    };

                    _vxSystem?.AddSituation(newSituation);
                }
                catch (Exception e)
                {
                    success = false;
                    Log.Exception(e);
                }
            }

            return success;
        }

        /// <summary>
        /// Builds the door list and attaches the disconnect and reconnect handlers. A door-list
        /// error only marks the result false, while a failed handler attachment returns false at
        /// once.
        /// </summary>
        private static bool SubscribeToNet2Events()
        {
            var success = true;

            if (Net2Client == null) return false;

            // Fill the door list
            try
            {
                // Cleared first so a restart through UpdateConfig does not keep door ids from the
                // previous configuration.
                _masterDoorList.Clear();
                if (!_config.MonitorAllDoors)
                {
                    foreach (var door in _config.SelectedDoors)
                    {
                        try
                        {
                            Log.Debug(string.Format(Resources.SubscribingACUFormat, door.Id));
                            _masterDoorList.Add(door.Id);
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e);
                            success = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
                success = false;
            }

            try
            {
                Net2Client.Net2ServerDisconnected += OemClient_OnNet2ServerDisconnected;
                Net2Client.Net2ServerReconnected += OemClient_OnNet2ServerReconnected;
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return false;
            }

            return success;
        }

        /// <summary>
        /// Runs in Stop before Net2Client is disposed, so the handlers are detached from the client
        /// that still holds them. Each stored door id is only logged before the list is cleared.
        /// </summary>
        private static void UnsubscribeToAccessControlUnits()
        {
            try
            {
                Log.Debug(Resources.UnsubscribingACUMessage);
                foreach (var doorId in _masterDoorList)
                {
                    Log.Debug(string.Format(Resources.UnsubscribingACUFormat, doorId));
                }
                _masterDoorList.Clear();

                if (Net2Client == null) return;
                Net2Client.Net2ServerDisconnected -= OemClient_OnNet2ServerDisconnected;
                Net2Client.Net2ServerReconnected -= OemClient_OnNet2ServerReconnected;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        #endregion // Private Member Functions
    }
}
