/*
 * Shows a dialog listing door or event objects so the user can set each one's monitored flag, one
 * at a time or all at once through the check and uncheck commands. The list passed to the
 * constructor becomes both ObjectCollection and the DataContext. MonitorAllEnabled and both bulk
 * handlers read the list from DataContext, not from the field. After a bulk change, the handlers
 * raise change notifications so bindings re-read MonitorAllEnabled and MonitorAllSet. The exit
 * command closes the dialog with a positive result.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Pelco.Phoenix.Common.Commands;
using Pelco.Phoenix.Common.Dialogs;
using Pelco.Phoenix.Common.Interfaces;
using VxNet2Events.Common;
using VxNet2Events.Common.Properties;

namespace VxNet2Events.Config
{
    /// <summary>
    /// Interaction logic for EditWindow.xaml
    /// </summary>
    public partial class EditWindow : LargeHighVisibilityDialog, INotifyPropertyChanged
    {
        /// <summary>
        /// The empty collection created in the constructor is replaced at once by the setter, so
        /// only the list passed in stays referenced here.
        /// </summary>
        private ObservableCollection<INet2ObjectModel> _objectCollection;

        public EditWindow()
        {
            InitializeComponent();
            CheckAllCheckChangedCommand = new StrongActionRelayCommand(ExecuteCheckAllChecked);
            UnCheckCheckChangedCommand = new StrongActionRelayCommand(ExecuteCheckAllUnChecked);
            // With this empty DataContext, MonitorAllEnabled returns true, because All over no
            // items is true.
            DataContext = new ObservableCollection<INet2ObjectModel>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditWindow"/> class.
        /// isDoor sets the title, the header texts and the first column heading. It also hides the
        /// description column for doors and shows it for events.
        /// </summary>
        public EditWindow(ObservableCollection<INet2ObjectModel> list, bool isDoor, bool monitorAll)
        {
            _objectCollection = new ObservableCollection<INet2ObjectModel>();

            // This runs before InitializeComponent, so the PropertyChanged it raises reaches no
            // bindings yet.
            ObjectCollection = list;

            // Door and event modes share this dialog; the header texts, the title and the columns
            // depend on isDoor.
            HeaderText = isDoor ? Common.Properties.Resources.EditDoorsHeader : Common.Properties.Resources.EditEventsHeader;
            HeaderMessage = isDoor ? Common.Properties.Resources.EditDoorsMessage : Common.Properties.Resources.EditEventsMessage;

            ExitCommand = new RelayCommand<ICloseable>(ExecuteExitCommand);
            CheckAllCheckChangedCommand = new StrongActionRelayCommand(ExecuteCheckAllChecked);
            UnCheckCheckChangedCommand = new StrongActionRelayCommand(ExecuteCheckAllUnChecked);

            // The named controls below are created here; touching them before this call would
            // throw on null.
            InitializeComponent();
            if (isDoor)
            {
                Title = "Edit doors";
                DataGridColHeading.Header = "Door";
                DataGridDescriptionCol.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                Title = "Edit events";
                DataGridColHeading.Header = "Event";
                DataGridDescriptionCol.Visibility = System.Windows.Visibility.Visible;
            }
            // The same instance as ObjectCollection, so edits through the grid and the bulk
            // handlers change the caller's objects.
            DataContext = list;
            // The checkbox starts from the caller's flag, not from the items; the notifications
            // below then let bindings recompute from the items.
            MonitorAllCheck.IsChecked = monitorAll;
            OnPropertyChanged("MonitorAllEnabled");
            OnPropertyChanged("MonitorAllSet");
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
                _objectCollection = value;
                OnPropertyChanged();
            }
        }

        public StrongActionRelayCommand CheckAllCheckChangedCommand { get; set; }

        public StrongActionRelayCommand UnCheckCheckChangedCommand { get; set; }

        public bool MonitorAllEnabled
        {
            get
            {
                if (DataContext is ObservableCollection<INet2ObjectModel> list)
                {
                    // Example: with three items and one not monitored, this gives false. An empty
                    // list gives true.
                    return list.All(o => o.IsMonitored);
                }
                else
                {
                    // Any other DataContext type counts as not all monitored.
                    return false;
                }
            }
        }

        public bool MonitorAllSet
        {
            get
            {
                return false;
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
            // The result is set before closing so the caller reads true once the dialog returns.
            dialog.DialogResult = true;
            dialog.Close();
        }

        /// <summary>
        /// Method is used to fire the PropertyChanged event.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ExecuteCheckAllChecked()
        {
            // If DataContext is not this collection type, no items change, but the notifications
            // below still fire.
            if (DataContext is ObservableCollection<INet2ObjectModel> list)
            {
                foreach (var obj in list)
                {
                    obj.IsMonitored = true;
                }
            }
            // These names must match the property names as written, or bindings will not refresh.
            OnPropertyChanged("MonitorAllEnabled");
            OnPropertyChanged("MonitorAllSet");
        }

        private void ExecuteCheckAllUnChecked()
        {
            if (DataContext is ObservableCollection<INet2ObjectModel> list)
            {
                foreach (var obj in list)
                {
                    // Afterwards MonitorAllEnabled is false for a non-empty list and true for an
                    // empty one.
                    obj.IsMonitored = false;
                }
            }
            OnPropertyChanged("MonitorAllEnabled");
            OnPropertyChanged("MonitorAllSet");
        }
    }
}
