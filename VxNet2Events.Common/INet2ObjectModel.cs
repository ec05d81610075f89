using System.ComponentModel;

namespace VxNet2Events.Common
{
    /// <summary>
    /// A door or an event type in the config app's lists.
    /// </summary>
    public interface INet2ObjectModel : INotifyPropertyChanged
    {
        int Id { get; set; }

        string Name { get; set; }

        bool IsMonitored { get; set; }
    }

    public abstract class Net2ObjectModel : INet2ObjectModel
    {
        private bool _isMonitored;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Raises a change notice, so a grid shows the effect of check all and uncheck all.
        /// </summary>
        public bool IsMonitored
        {
            get { return _isMonitored; }
            set
            {
                _isMonitored = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMonitored)));
            }
        }
    }

    /// <summary>
    /// A door; its Id is the door's Net2 address.
    /// </summary>
    public class Net2AcuModel : Net2ObjectModel
    {
    }

    /// <summary>
    /// An event type; its Id is the Net2 event type number.
    /// </summary>
    public class Net2EventModel : Net2ObjectModel
    {
    }
}
