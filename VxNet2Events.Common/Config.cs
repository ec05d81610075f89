using System.Collections.Generic;

namespace VxNet2Events.Common
{
    /// <summary>
    /// The settings that the config app writes and the service reads. Every part has a value
    /// after construction, so a file that lacks one still reads without nulls.
    /// </summary>
    public class Config
    {
        public ServerInfo Net2ServerInfo { get; set; } = new ServerInfo();

        public ServerInfo VxServerInfo { get; set; } = new ServerInfo();

        public bool MonitorAllDoors { get; set; }

        public bool MonitorAllEvents { get; set; }

        /// <summary>
        /// Net2 event type ids.
        /// </summary>
        public List<int> SelectedEvents { get; set; } = new List<int>();

        public List<DoorInfo> SelectedDoors { get; set; } = new List<DoorInfo>();

        public class ServerInfo
        {
            public string Ip { get; set; } = string.Empty;

            public int Port { get; set; }

            public string Username { get; set; } = string.Empty;

            public string Password { get; set; } = string.Empty;
        }

        public class DoorInfo
        {
            /// <summary>
            /// The door's Net2 address.
            /// </summary>
            public int Id { get; set; }

            public string Name { get; set; }
        }
    }
}
