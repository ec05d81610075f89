/*
 * Backs the configuration window that links a Net2 access-control server to a VX system and sets
 * which Net2 doors and events are monitored. The constructor reads the saved config. LoadConfig
 * then fills the password boxes, builds the event lists from Helpers.EventDefinitions and the door
 * lists from the saved doors, and tries a quiet Net2 connection to get the full door list. Each
 * master list holds every item offered in EditWindow, while DoorList and EventsList hold only the
 * monitored items, and the edit commands rebuild those from the masters. Saving writes the
 * selected subsets and passwords through Helpers.WriteConfig, then asks the local service to
 * reload its config.
 */
using Pelco.Phoenix.Common.Commands;
using Pelco.Phoenix.Common.Dialogs;
using Pelco.Phoenix.Common.Threading;
using Pelco.Phoenix.Common.Windows;
using Paxton.Net2.OemClientLibrary;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using VxNet2Events.Common;
using VxNet2Events.Common.Properties;
using VxSdkNet;
using static VxSdkNet.Results;
using Net2AcuModel = VxNet2Events.Common.Net2AcuModel;
using System.Reflection;
using Environment = System.Environment;
using LogHelper = VxNet2Events.Common.LogHelper;

namespace VxNet2Events.Config
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DialogWindow, INotifyPropertyChanged
    {
        #region Private Data Members

        /// <summary>
        /// Loaded once in the constructor and edited in place by the bound properties;
        /// ExecuteSaveConfigCommand writes this same object back.
        /// </summary>
        private readonly Common.Config _config;
        /// <summary>
        /// Monitored doors only; this is what is saved as SelectedDoors, and after edits it is
        /// cleared and refilled rather than replaced.
        /// </summary>
        private ObservableCollection<INet2ObjectModel> _doorList = new ObservableCollection<INet2ObjectModel>();
        private ObservableCollection<INet2ObjectModel> _eventsList = new ObservableCollection<INet2ObjectModel>();
        /// <summary>
        /// Every door offered in the edit window, refilled from the Net2 server by GetNet2DoorList
        /// and replaced by the edited collection when an edit is accepted.
        /// </summary>
        private ObservableCollection<INet2ObjectModel> _masterDoorList = new ObservableCollection<INet2ObjectModel>();
        /// <summary>
        /// Every event from Helpers.EventDefinitions, filled once by LoadConfig; EventsList is the
        /// monitored subset of it.
        /// </summary>
        private ObservableCollection<INet2ObjectModel> _masterEventList = new ObservableCollection<INet2ObjectModel>();
        /// <summary>
        /// True when at least one door is monitored or all doors are; saving is refused while it is
        /// false.
        /// </summary>
        private bool _areDoorsConfigured;
        private bool _areEventsConfigured;

        #endregion Private Data Members

        /// <summary>
        /// Each connect disposes the previous client first, and a failed connect leaves this null,
        /// which GetNet2DoorList reads as no connection.
        /// </summary>
        private OemClient _net2Client;

        /// <summary>
        /// Set only by the VX connect command and left logged in after a successful login; a failed
        /// login disposes and clears it.
        /// </summary>
        private VXSystem _vxSystem;

        public StrongActionRelayCommand ConnectNet2ServiceCommand { get; private set; }

        public StrongActionRelayCommand ConnectVxSystemCommand { get; private set; }

        public StrongActionRelayCommand EditDoorsCommand { get; private set; }

        public StrongActionRelayCommand EditEventsCommand { get; private set; }

        public StrongActionRelayCommand SaveConfigCommand { get; private set; }

        public bool AreDoorsConfigured
        {
            get { return _areDoorsConfigured; }
            set
            {
                _areDoorsConfigured = value;
                OnPropertyChanged();
            }
        }

        public bool AreEventsConfigured
        {
            get { return _areEventsConfigured; }
            set
            {
                _areEventsConfigured = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<INet2ObjectModel> DoorList
        {
            get
            {
                return _doorList;
            }
            set
            {
                _doorList = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<INet2ObjectModel> EventsList
        {
            get
            {
                return _eventsList;
            }
            set
            {
                _eventsList = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<INet2ObjectModel> MasterDoorList
        {
            get
            {
                return _masterDoorList;
            }
            set
            {
                _masterDoorList = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<INet2ObjectModel> MasterEventsList
        {
            get
            {
                return _masterEventList;
            }
            set
            {
                _masterEventList = value;
                OnPropertyChanged();
            }
        }

        public string Net2ServiceIp
        {
            get
            {
                return _config?.Net2ServerInfo.Ip;
            }
            set
            {
                _config.Net2ServerInfo.Ip = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text view of the stored integer port so it can bind to a text box.
        /// </summary>
        public string Net2ServicePort {
            get {
                return _config?.Net2ServerInfo.Port.ToString();
            }
            set {
                // If parsing fails, TryParse gives 0, so non-numeric or out-of-range
                // text stores port 0.
                int.TryParse(value, out var port);
                _config.Net2ServerInfo.Port = port;
                OnPropertyChanged();
            }
        }

        public string Net2ServiceUsername
        {
            get
            {
                return _config?.Net2ServerInfo.Username;
            }
            set
            {
                _config.Net2ServerInfo.Username = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads and writes the config object directly, so a change here is stored with the next
        /// save.
        /// </summary>
        public bool MonitorAllDoors
        {
            get
            {
                return _config.MonitorAllDoors;
            }
            set
            {
                _config.MonitorAllDoors = value;
                OnPropertyChanged();
            }
        }

        public bool MonitorAllEvents
        {
            get
            {
                return _config.MonitorAllEvents;
            }
            set
            {
                _config.MonitorAllEvents = value;
                OnPropertyChanged();
            }
        }

        public string VxSystemIp
        {
            get
            {
                return _config?.VxServerInfo.Ip;
            }
            set
            {
                _config.VxServerInfo.Ip = value;
                OnPropertyChanged();
            }
        }

        public string VxSystemPort {
            get {
                return _config?.VxServerInfo.Port.ToString();
            }
            set {
                // If parsing fails, TryParse gives 0, so non-numeric or out-of-range
                // text stores port 0.
                int.TryParse(value, out var port);
                _config.VxServerInfo.Port = port;
                OnPropertyChanged();
            }
        }

        public string VxUsername
        {
            get
            {
                return _config?.VxServerInfo.Username;
            }
            set
            {
                _config.VxServerInfo.Username = value;
                OnPropertyChanged();
            }
        }

        public MainWindow()
        {
            // Registered first, before LoadConfig creates an OemClient, so that requests for
            // assemblies whose simple name starts with "Paxton." are answered from the Paxton
            // Access\Access Control folder under Program Files (x86). Any other name returns null,
            // leaving normal resolution unchanged.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                AssemblyName assemblyName = new AssemblyName(e.Name);
                if (assemblyName.Name.StartsWith("Paxton."))
                {
                    return Assembly.LoadFile(string.Format("{0}\\Paxton Access\\Access Control\\{1}.dll", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), assemblyName.Name));
                }
                return null;
            };

            LogHelper.Log.Info(string.Format(Common.Properties.Resources.ClientVersionFormat, Helpers.GetVersion()));
            // The config is read before InitializeComponent because several bound getters and
            // setters dereference _config without a null check.
            _config = Helpers.ReadConfig();
            EditEventsCommand = new StrongActionRelayCommand(ExecuteEditEventsCommand);
            EditDoorsCommand = new StrongActionRelayCommand(ExecuteEditDoorsCommand);
            ConnectVxSystemCommand = new StrongActionRelayCommand(ExecuteConnectVxSystemCommand);
            ConnectNet2ServiceCommand = new StrongActionRelayCommand(ExecuteConnectNet2ServiceCommand);
            SaveConfigCommand = new StrongActionRelayCommand(ExecuteSaveConfigCommand);
            // LoadConfig runs after InitializeComponent because it writes to Net2PasswordBox and
            // VxPasswordBox, which exist only once the XAML is loaded.
            InitializeComponent();
            LoadConfig();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The normal close is cancelled, and the process is ended through Win32.ExitProcess
            // with exit code 0 instead.
            e.Cancel = true;

            Win32.ExitProcess(0);
        }

        /// <summary>
        /// The new modifier hides an inherited PropertyChanged; this is the event that
        /// INotifyPropertyChanged exposes for this class and that OnPropertyChanged raises.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Asks the locally hosted service, over a BasicHttpBinding channel, to reload its config
        /// after a save. The call runs on a thread-pool task; any failure, including no service
        /// listening, aborts the factory and is only logged, so the user sees no error.
        /// </summary>
        private static async void UpdateServiceConfig()
        {
            ChannelFactory<IServiceMessenger> client = null;
            try
            {
                client = new ChannelFactory<IServiceMessenger>(new BasicHttpBinding(), "http://localhost/Service");
                await Task.Run(() => { client.CreateChannel().UpdateConfig(); });
                client.Close();
            }
            catch (Exception e)
            {
                client?.Abort();
                LogHelper.Log.Exception(e);
            }
        }

        /// <summary>
        /// Dialog-free form of the Net2 connect, used by GetNet2DoorList. On success it returns
        /// with _net2Client connected and authenticated; every failure path falls through to
        /// dispose the client and set it to null.
        /// </summary>
        private void ConnectToNet2Service()
        {
            // The getter formats the stored integer, so parsing fails only when it returns null;
            // in that case 8025 is used.
            var success = int.TryParse(Net2ServicePort, out var port);
            if (!success)
            {
                port = 8025;
            }
            _net2Client?.Dispose();
            _net2Client = new OemClient(Net2ServiceIp, port);
            // OemClient reports errors through LastErrorMessage rather than exceptions, so each
            // step checks it before going on.
            if (_net2Client.LastErrorMessage == null)
            {
                var list = _net2Client.GetListOfOperators();
                if (_net2Client.LastErrorMessage == null)
                {
                    // We need to get the ID of the user from the list of users.
                    foreach (var key in list.UsersDictionary().Keys)
                    {
                        // Operators are matched by name; if several share the configured username,
                        // each is tried with the password in turn and the first that authenticates
                        // ends the search.
                        if (list.UsersDictionary()[key] != Net2ServiceUsername) continue;
                        var authenticateUser = _net2Client.AuthenticateUser(key, Net2PasswordBox.Password);
                        if (authenticateUser != null)
                        {
                            return;
                        }
                    }
                }
            }
            // Reached on a connect error, a list error, no matching name, or a rejected password.
            _net2Client?.Dispose();
            _net2Client = null;
        }

        private void ExecuteConnectNet2ServiceCommand()
        {
            // Filled only by the username and password checks; a non-null LastErrorMessage from
            // the client takes priority when the message is built below.
            string loginErrorMessage = string.Empty;
            var success = int.TryParse(Net2ServicePort, out var port);
            if (!success)
            {
                port = 8025;
            }
            _net2Client?.Dispose();
            _net2Client = new OemClient(Net2ServiceIp, port);
            if (_net2Client.LastErrorMessage == null)
            {
                var list = _net2Client.GetListOfOperators();
                if (_net2Client.LastErrorMessage == null)
                {
                    // We need to get the ID of the user from the list of users.
                    var userDict = list.UsersDictionary();
                    // Checking ContainsValue first gives a missing username its own message
                    // instead of the password one; with duplicate names, FirstOrDefault
                    // authenticates only the first match.
                    if (!userDict.ContainsValue(Net2ServiceUsername))
                    {
                        loginErrorMessage = Common.Properties.Resources.UserNameNotFoundMessage;
                    }
                    else
                    {
                        var userPair = userDict.FirstOrDefault(op => op.Value == Net2ServiceUsername);
                        var authenticateUser = _net2Client.AuthenticateUser(userPair.Key, Net2PasswordBox.Password);
                        if (authenticateUser != null)
                        {
                            // The auto-dismiss dialog needs a scheduler built on the application
                            // dispatcher so it can close itself after 3 seconds.
                            var appDispatcher = new ApplicationDispatcher(Application.Current.Dispatcher);
                            var dispatcherFactory = new SchedulerFactory(appDispatcher);
                            var message = new AutoDismissConfirmationDialog(
                                new AutoDismissConfirmationViewModel(Common.Properties.Resources.ConnSuccessMessage, "  ",
                                    TimeSpan.FromSeconds(3), dispatcherFactory))
                            {
                                Owner = Application.Current.MainWindow,
                                IsFooterLineVisible = false,
                                IsHeaderLineVisible = true,
                                FooterHorizontalAlignment = HorizontalAlignment.Center
                            };
                            message.ShowDialog();
                            return;
                        }
                        else
                        {
                            loginErrorMessage = Common.Properties.Resources.IncorrectPasswordMessage;
                        }
                    }
                }
            }
            // Example: after a client error its text is shown, but with the client clear and a bad
            // password IncorrectPasswordMessage is shown. Each match of the DetailsRegex resource
            // is replaced by a space followed by its first group.
            string detailedErrorMessage = Regex.Replace(_net2Client?.LastErrorMessage ?? loginErrorMessage, Common.Properties.Resources.DetailsRegex, " $1");

            var failedMessage = new ConfirmationDialog(new ConfirmationDialogViewModel(Common.Properties.Resources.ConnFailedMessage, detailedErrorMessage, 600,
                new DialogButtonModel(Common.Properties.Resources.OkLabel))) { Owner = Application.Current.MainWindow, IsHeaderLineVisible = true, FooterHorizontalAlignment = HorizontalAlignment.Center };
            failedMessage.ShowDialog();
            // The failed client is released so later commands see no connection.
            _net2Client?.Dispose();
            _net2Client = null;
        }

        private void ExecuteConnectVxSystemCommand()
        {
            // Same fallback as for Net2: 443 is used when the port text does not parse.
            var success = int.TryParse(VxSystemPort, out var port);
            if (!success)
            {
                port = 443;
            }
            // Any earlier system object is disposed first, so only one VX session is held.
            _vxSystem?.Dispose();
            _vxSystem = new VXSystem(VxSystemIp, port, true, Common.Properties.Resources.LicenseKey);
            var result = _vxSystem.Login(VxUsername, VxPasswordBox.Password);
            switch (result)
            {
                // GraceLicense still counts as connected. The session is kept and a warning dialog
                // shows the grace expiry in RFC 1123 form ("R"), whereas plain Success shows a
                // 3-second auto-dismiss notice.
                case Results.Value.Success:
                case Results.Value.GraceLicense:
                    if (result == Results.Value.GraceLicense)
                    {
                        string msgWarning = string.Format(Common.Properties.Resources.LicenseWarningFormat, _vxSystem.GraceLicenseExpirationTime.ToString("R"));
                        var message = new ConfirmationDialog(new ConfirmationDialogViewModel(Common.Properties.Resources.ConnSuccessMessage, msgWarning, 600,
                            new DialogButtonModel(Common.Properties.Resources.OkLabel)))
                        {
                            Owner = Application.Current.MainWindow,
                            IsHeaderLineVisible = true,
                            FooterHorizontalAlignment = HorizontalAlignment.Center
                        };
                        message.ShowDialog();
                        return;
                    }
                    else
                    {
                        var appDispatcher = new ApplicationDispatcher(Application.Current.Dispatcher);
                        var dispatcherFactory = new SchedulerFactory(appDispatcher);
                        var message = new AutoDismissConfirmationDialog(
                            new AutoDismissConfirmationViewModel(Common.Properties.Resources.ConnSuccessMessage, "  ",
                                TimeSpan.FromSeconds(3), dispatcherFactory))
                        {
                            Owner = Application.Current.MainWindow,
                            IsFooterLineVisible = false,
                            IsHeaderLineVisible = true,
                            FooterHorizontalAlignment = HorizontalAlignment.Center
                        };
                        message.ShowDialog();
                        return;
                    }

                // The named results fall into default along with every other code; the enum name
                // goes through DetailsRegex before being shown in the dialog.
                case Results.Value.TimedOut:
                case Results.Value.IncorrectResponseReceived:
                case Results.Value.InsufficientCredentials:
                default:
                    string detailedErrorMessage = Regex.Replace(result.ToString(), Common.Properties.Resources.DetailsRegex, " $1");

                    var failedMessage = new ConfirmationDialog(new ConfirmationDialogViewModel(Common.Properties.Resources.ConnFailedMessage, detailedErrorMessage, 600,
                        new DialogButtonModel(Common.Properties.Resources.OkLabel)))
                    {
                        Owner = Application.Current.MainWindow,
                        IsHeaderLineVisible = true,
                        FooterHorizontalAlignment = HorizontalAlignment.Center
                    };
                    failedMessage.ShowDialog();
                    // Only this failure branch clears _vxSystem; both success branches return with
                    // it still logged in.
                    _vxSystem?.Dispose();
                    _vxSystem = null;
                    break;
            }
        }

        /// <summary>
        /// Refreshes the doors from Net2, opens EditWindow on a new collection of them, and on OK
        /// makes that collection the master list and rebuilds DoorList from its monitored items.
        /// </summary>
        private void ExecuteEditDoorsCommand()
        {
            ObservableCollection<INet2ObjectModel> editDoorsList;
            // A failed connect leaves MasterDoorList unchanged rather than cleared.
            var getNetDoorsSuccess = GetNet2DoorList();
            // When no master list has loaded but saved doors exist, the saved doors are edited
            // instead. The new collection holds the same item objects, not copies.
            if (_masterDoorList.Count == 0 && _doorList.Count > 0)
            {
                editDoorsList = new ObservableCollection<INet2ObjectModel>(_doorList);
            }
            else
            {
                editDoorsList = new ObservableCollection<INet2ObjectModel>(_masterDoorList);
            }
            // Without a connection: if there is nothing to edit, the dialog only informs and the
            // method returns whatever is clicked. Otherwise Cancel (false) returns, and OK or a
            // null result goes on to edit the existing doors.
            if (!getNetDoorsSuccess)
            {
                var showMsg = _masterDoorList.Count == 0 && _doorList.Count == 0;
                var msg = Common.Properties.Resources.EditExistingDoorsMessage;
                if (showMsg)
                {
                    msg = Common.Properties.Resources.CheckSettingsMessage;
                }
                var buttons = new List<DialogButtonModel>();
                buttons.Add(new DialogButtonModel(Common.Properties.Resources.CancelLabel) { CancelButton = true });
                buttons.Add(new DialogButtonModel(Common.Properties.Resources.OkLabel) { DefaultButton = true });
                var confirmation = new ConfirmationDialog(new ConfirmationDialogViewModel(Common.Properties.Resources.UnableToConnectMessage, msg, 500, buttons.ToArray()))
                { Owner = Application.Current.MainWindow, IsHeaderLineVisible = true, FooterHorizontalAlignment = HorizontalAlignment.Center };
                var result = confirmation.ShowDialog();
                if (showMsg || result != null && result == false)
                {
                    return;
                }
            }

            // The third argument seeds the monitor-all option; the window's MonitorAllEnabled is
            // read back only when the dialog is accepted.
            var editDoors = new EditWindow(editDoorsList, true, MonitorAllDoors) { Owner = Application.Current.MainWindow };
            var isAccepted = editDoors.ShowDialog();
            if (isAccepted == null || isAccepted == false)
            {
                return;
            }
            MonitorAllDoors = editDoors.MonitorAllEnabled;
            // The edited collection becomes the master for the next edit. DoorList keeps its own
            // object and is cleared and refilled, so its bindings stay on the same collection.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MasterDoorList = editDoorsList;
            });
            Application.Current.Dispatcher.Invoke(() =>
            {
                DoorList.Clear();
            });

            foreach (var doorInfo in MasterDoorList)
            {
                if (doorInfo.IsMonitored)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DoorList.Add(doorInfo);
                    });
                }
            }

            // Example: no doors ticked but monitor-all on gives true, so saving is allowed.
            AreDoorsConfigured = DoorList.Count > 0 || MonitorAllDoors;
        }

        /// <summary>
        /// Events come from the fixed definitions loaded at start, so unlike doors, no Net2
        /// connection is made before editing.
        /// </summary>
        private void ExecuteEditEventsCommand()
        {
            var editEventsList = new ObservableCollection<INet2ObjectModel>(_masterEventList);
            var editEvents = new EditWindow(editEventsList, false, MonitorAllEvents) { Owner = Application.Current.MainWindow };
            var isAccepted = editEvents.ShowDialog();
            if (isAccepted == null || isAccepted == false)
            {
                return;
            }
            MonitorAllEvents = editEvents.MonitorAllEnabled;
            Application.Current.Dispatcher.Invoke(() =>
            {
                MasterEventsList = editEventsList;
            });

            Application.Current.Dispatcher.Invoke(() =>
            {
                EventsList.Clear();
            });

            foreach (var eventInfo in MasterEventsList)
            {
                if (eventInfo.IsMonitored)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        EventsList.Add(eventInfo);
                    });
                }
            }

            // Same rule as for doors, though saving checks only AreDoorsConfigured.
            AreEventsConfigured = EventsList.Count > 0 || MonitorAllEvents;
        }

        private void ExecuteSaveConfigCommand()
        {
            try
            {
                // Only doors are required; an empty event selection with monitor-all off still
                // saves.
                if (!AreDoorsConfigured)
                {
                    var noDoorsMessage = new ConfirmationDialog(
                        new ConfirmationDialogViewModel(Common.Properties.Resources.ConfigSaveErrorMessage, Common.Properties.Resources.NoDoorsErrorMessage, 600,
                            new DialogButtonModel(Common.Properties.Resources.OkLabel)))
                    {
                        Owner = Application.Current.MainWindow,
                        IsHeaderLineVisible = true,
                        FooterHorizontalAlignment = HorizontalAlignment.Center
                    };
                    noDoorsMessage.ShowDialog();
                    return;
                }
                // Selections are rebuilt from the monitored lists on each save, so items unticked
                // since the last save drop out.
                _config.SelectedEvents.Clear();
                foreach (var net2Event in EventsList)
                {
                    _config.SelectedEvents.Add(net2Event.Id);
                }
                _config.SelectedDoors.Clear();
                foreach (var net2Door in DoorList)
                {
                    // Each door keeps its name alongside its Id so LoadConfig can show it without
                    // reaching Net2.
                    _config.SelectedDoors.Add(new Common.Config.DoorInfo { Id = net2Door.Id, Name = net2Door.Name });
                }
                // The passwords are read from the PasswordBoxes only here, just before writing.
                _config.Net2ServerInfo.Password = Net2PasswordBox.Password;
                _config.VxServerInfo.Password = VxPasswordBox.Password;

                // A write failure throws into the catch below, which skips both the saved notice
                // and the service update.
                Helpers.WriteConfig(_config);

                var appDispatcher = new ApplicationDispatcher(Application.Current.Dispatcher);
                var dispatcherFactory = new SchedulerFactory(appDispatcher);
                var message = new AutoDismissConfirmationDialog(new AutoDismissConfirmationViewModel(Common.Properties.Resources.ConfigSavedMessage, string.Empty, TimeSpan.FromSeconds(1), dispatcherFactory)) { Owner = Application.Current.MainWindow, IsFooterLineVisible = false, Width = 210, IsHeaderLineVisible = false, HeaderPadding = new Thickness(5, 20, 0, 0), FooterContent = null};
                // ShowDialog blocks while the 1-second notice is up; the service is told to reload
                // only after it closes.
                message.ShowDialog();
                // Runs on a pool thread; failures are logged inside UpdateServiceConfig and never
                // reach this catch.
                Task.Run(() => { UpdateServiceConfig(); });
            }
            catch (Exception ex)
            {
                var message = new ConfirmationDialog(
                    new ConfirmationDialogViewModel(Common.Properties.Resources.ConfigSaveErrorMessage, ex.Message, 600,
                        new DialogButtonModel(Common.Properties.Resources.OkLabel)))
                { Owner = Application.Current.MainWindow, IsHeaderLineVisible = true, FooterHorizontalAlignment = HorizontalAlignment.Center };
                message.ShowDialog();
            }
        }

        /// <summary>
        /// Uses the quiet connect; false means no connection and MasterDoorList left as it was. A
        /// door starts monitored when a saved door has its address as Id.
        /// </summary>
        private bool GetNet2DoorList()
        {
            ConnectToNet2Service();
            if (_net2Client == null)
            {
                return false;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                MasterDoorList.Clear();
            });
            var doors = _net2Client.ViewDoors();
            foreach (var door in doors.DoorsList())
            {
                // Example: a saved door with Id 5 ticks the server door whose Address is 5, while
                // a saved door missing from the server gets no entry here.
                var select = _config.SelectedDoors.Any(cfgDoor => cfgDoor.Id == door.Address);
                var info = new Net2AcuModel() { Id = door.Address, Name = door.Name, IsMonitored = select };
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MasterDoorList.Add(info);
                });
            }
            return _net2Client != null;
        }

        /// <summary>
        /// Fills the window from the saved config; called once from the constructor.
        /// </summary>
        private void LoadConfig()
        {
            // Saved passwords are set on the PasswordBoxes in code, since their Password property
            // is not bound here.
            Net2PasswordBox.Password = _config.Net2ServerInfo.Password;
            VxPasswordBox.Password = _config.VxServerInfo.Password;
            MonitorAllEvents = _config.MonitorAllEvents;
            MonitorAllDoors = _config.MonitorAllDoors;

            foreach (var eventDef in Helpers.EventDefinitions)
            {
                // Definitions whose Id is already in EventsList are skipped, so no event is listed
                // twice.
                var isPresent = EventsList.Any(evt => evt.Id == eventDef.Key);
                if (!isPresent)
                {
                    // Example: when the saved event ids contain this key, the item starts ticked
                    // and goes into both lists.
                    var select = _config.SelectedEvents.Any(evt => evt == eventDef.Key);
                    var info = new Net2EventModel() { Name = eventDef.Value, Id = eventDef.Key, IsMonitored = select };
                    MasterEventsList.Add(info);
                    if (select)
                    {
                        EventsList.Add(info);
                    }
                }
            }

            // Tries the quiet Net2 connect at startup; its result is ignored, leaving
            // MasterDoorList empty if Net2 cannot be reached.
            GetNet2DoorList();

            // DoorList is built from the saved doors rather than the server, so the current
            // selection shows even offline; these items are separate objects from those in
            // MasterDoorList.
            foreach (var door in _config.SelectedDoors)
            {
                DoorList.Add(new Net2AcuModel() { Name = door.Name, Id = door.Id, IsMonitored = true });
            }

            AreDoorsConfigured = DoorList.Count > 0 || MonitorAllDoors;
            AreEventsConfigured = EventsList.Count > 0 || MonitorAllEvents;

            // Refreshes the default views after the direct adds above, so the bound lists show the
            // loaded items.
            CollectionViewSource.GetDefaultView(DoorList).Refresh();
            CollectionViewSource.GetDefaultView(EventsList).Refresh();
        }

    }
}
