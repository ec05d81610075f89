using Pelco.Phoenix.Common.Commands;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using VxNet2Events.Common;

namespace VxNet2Events.Config
{
    /// <summary>
    /// Interaction logic for EditWindow.xaml
    /// </summary>
    public partial class EditWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// Sets IsMonitored on every item in the bound list, then refreshes the "all" flags.
        /// </summary>
        public StrongActionRelayCommand CheckAllCheckChangedCommand { get; set; }

        /// <summary>
        /// Clears IsMonitored on every item in the bound list, then refreshes the "all" flags.
        /// </summary>
        public StrongActionRelayCommand UnCheckCheckChangedCommand { get; set; }

        /// <summary>
        /// True when every item in the bound list is monitored. Enumerable.All returns true for an
        /// empty list, so an empty list reads as "monitor all". Any other DataContext gives false.
        /// </summary>
        public bool MonitorAllEnabled
        {
            get
            {
                if (DataContext != null && DataContext is ObservableCollection<INet2ObjectModel>)
                {
                    var list = DataContext as ObservableCollection<INet2ObjectModel>;
                    return list.All(o => o.IsMonitored);
                }
                else
                {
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
        /// Binds to an empty list, so MonitorAllEnabled starts out true.
        /// </summary>
        public EditWindow()
        {
            InitializeComponent();
            CheckAllCheckChangedCommand = new StrongActionRelayCommand(ExecuteCheckAllChecked);
            UnCheckCheckChangedCommand = new StrongActionRelayCommand(ExecuteCheckAllUnChecked);
            DataContext = new ObservableCollection<INet2ObjectModel>();
        }

        /// <summary>
        /// isDoor sets the title and the first column heading. It also hides the description column
        /// for doors and shows it for events.
        /// </summary>
        public EditWindow(ObservableCollection<INet2ObjectModel> list, bool isDoor, bool monitorAll)
        {
            InitializeComponent();
            CheckAllCheckChangedCommand = new StrongActionRelayCommand(ExecuteCheckAllChecked);
            UnCheckCheckChangedCommand = new StrongActionRelayCommand(ExecuteCheckAllUnChecked);;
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
            DataContext = list;
            // The check box starts from the caller's flag, but MonitorAllEnabled is worked out
            // from the items, so the two can differ until a check-all command runs.
            MonitorAllCheck.IsChecked = monitorAll;
            // Raised after DataContext is replaced so bindings re-read values that depend on the
            // new list.
            OnPropertyChanged("MonitorAllEnabled");
            OnPropertyChanged("MonitorAllSet");
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Nothing here listens to changes on single items, so both notifications are raised by
        /// hand once every item is updated.
        /// </summary>
        private void ExecuteCheckAllChecked()
        {
            if (DataContext != null && DataContext is ObservableCollection<INet2ObjectModel>)
            {
                var list = DataContext as ObservableCollection<INet2ObjectModel>;
                foreach (var obj in list)
                {
                    obj.IsMonitored = true;
                }
            }
            OnPropertyChanged("MonitorAllEnabled");
            OnPropertyChanged("MonitorAllSet");
        }

        /// <summary>
        /// After this MonitorAllEnabled is false, unless the list is empty.
        /// </summary>
        private void ExecuteCheckAllUnChecked()
        {
            if (DataContext != null && DataContext is ObservableCollection<INet2ObjectModel>)
            {
                var list = DataContext as ObservableCollection<INet2ObjectModel>;
                foreach (var obj in list)
                {
                    obj.IsMonitored = false;
                }
            }
            OnPropertyChanged("MonitorAllEnabled");
            OnPropertyChanged("MonitorAllSet");
        }
    }
}
