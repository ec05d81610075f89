using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Pelco.Phoenix.Common.Dialogs;
using Pelco.Phoenix.Common.Interfaces;
using VxNet2Events.Common;
using VxNet2Events.Common.Properties;

namespace VxNet2Events.Config
{
    public partial class EditWindow : LargeHighVisibilityDialog, INotifyPropertyChanged
    {
        private bool _monitorAllEnabled;
        private ObservableCollection<INet2ObjectModel> _objectCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditWindow"/> class.
        /// </summary>
        public EditWindow(
            ObservableCollection<INet2ObjectModel> objectCollection,
            bool isDoorConfig,
            bool monitorAllEnabled)
        {
            _objectCollection = new ObservableCollection<INet2ObjectModel>();

            // Assigning through the properties raises PropertyChanged, but no handler is attached
            // yet inside the constructor.
            ObjectCollection = objectCollection;
            MonitorAllEnabled = monitorAllEnabled;

            // Door and event modes share this dialog; only the header texts depend on
            // isDoorConfig.
            HeaderText = isDoorConfig ? Resources.EditDoorsHeader : Resources.EditEventsHeader;
            HeaderMessage = isDoorConfig ? Resources.EditDoorsMessage : Resources.EditEventsMessage;

            // The dialog to close arrives as the command parameter rather than being captured
            // here.
            ExitCommand = new RelayCommand<ICloseable>(ExecuteExitCommand);

            // Runs after the properties are set, so anything the XAML reads while loading sees the
            // initial values.
            InitializeComponent();
        }

        /// <summary>
        /// PropertyChanged handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the collection of events or doors.
        /// </summary>
        public ObservableCollection<INet2ObjectModel> ObjectCollection
        {
            get
            {
                return _objectCollection;
            }

            set
            {
                // The caller's collection reference is kept, so later changes to it appear here
                // too.
                _objectCollection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to monitor all events.
        /// </summary>
        public bool MonitorAllEnabled
        {
            get
            {
                return _monitorAllEnabled;
            }

            set
            {
                _monitorAllEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the exit command.
        /// </summary>
        public RelayCommand<ICloseable> ExitCommand { get; }

        /// <summary>
        /// Closes the dialog with a positive result.
        /// </summary>
        private static void ExecuteExitCommand(ICloseable dialog)
        {
            // The result is set before closing so the opener reads a confirmed outcome.
            dialog.DialogResult = true;
            dialog.Close();
        }

        /// <summary>
        /// Method is used to fire the PropertyChanged event.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The caller's member name becomes the property name; nothing is raised without
            // subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
