// Stand-in for the Net2 client library and the Net2 server behind it. The server is an XML data
// file (DataSet ReadXml) whose path the environment variable NET2_STANDIN_DATA gives, with the
// tables Operators (UserId, Name, Password), Doors (Id, Address, Name) and Events (EventID,
// EventType, EventSubType, Address, DeviceName, Username, EventDate). Only the members that the
// service and the config app call are here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Paxton.Net2.OemClientLibrary
{
    public class OemClient : IDisposable
    {
        private readonly string _ip;
        private readonly int _port;
        private DateTime? _lastGoodRead;

        public OemClient(string ip, int port)
        {
            _ip = ip;
            _port = port;
            Read();
        }

        public event EventHandler<Net2OemDisconnectedEventArgs> Net2ServerDisconnected;

        public event EventHandler<Net2OemReconnectedEventArgs> Net2ServerReconnected;

        /// <summary>
        /// Null while the server could be read on the last call.
        /// </summary>
        public string LastErrorMessage { get; private set; }

        public OperatorsView GetListOfOperators()
        {
            var data = Read();
            return new OperatorsView(data?.Tables["Operators"].Rows.Cast<DataRow>()
                .ToDictionary(row => (int) row["UserId"], row => row["Name"] as string));
        }

        /// <summary>
        /// Non-null only for that operator's password: then the operator's name.
        /// </summary>
        public string AuthenticateUser(int userId, string password)
        {
            var data = Read();
            var row = data?.Tables["Operators"].Select($"UserId = {userId}").FirstOrDefault();
            return row != null && row["Password"] as string == password ? row["Name"] as string : null;
        }

        public DoorsView ViewDoors()
        {
            var data = Read();
            return new DoorsView(data?.Tables["Doors"].Rows.Cast<DataRow>()
                .Select(row => new DoorView((int) row["Address"], row["Name"] as string)).ToList());
        }

        /// <summary>
        /// Reads the server afresh and answers the first count events that match where, in the
        /// order of sort, or null when the server can't be read. The first failed read after a
        /// good one raises Net2ServerDisconnected, the first good read after that
        /// Net2ServerReconnected.
        /// </summary>
        public EventsView ViewEvents(int count, string where, string sort)
        {
            var wasUp = _lastGoodRead;
            var data = Read();
            if (data == null)
            {
                if (wasUp != null)
                {
                    _lastGoodRead = null;
                    Net2ServerDisconnected?.Invoke(this, new Net2OemDisconnectedEventArgs(_ip, DateTime.Now, wasUp.Value));
                }
                return null;
            }

            if (wasUp == null)
            {
                Net2ServerReconnected?.Invoke(this, new Net2OemReconnectedEventArgs(_ip, DateTime.Now, true));
            }

            var events = data.Tables["Events"].Select(where, sort).Take(count)
                .ToDictionary(row => (int) row["EventID"], row => (IEventView) new EventView(row));
            return new EventsView(events);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Null, with LastErrorMessage set, when the file can't be read.
        /// </summary>
        private DataSet Read()
        {
            var data = new DataSet("Net2");
            data.Tables.Add(Table("Operators", ("UserId", typeof(int)), ("Name", typeof(string)), ("Password", typeof(string))));
            data.Tables.Add(Table("Doors", ("Id", typeof(int)), ("Address", typeof(int)), ("Name", typeof(string))));
            data.Tables.Add(Table("Events", ("EventID", typeof(int)), ("EventType", typeof(int)), ("EventSubType", typeof(int)),
                ("Address", typeof(int)), ("DeviceName", typeof(string)), ("Username", typeof(string)), ("EventDate", typeof(DateTime))));
            try
            {
                data.ReadXml(Environment.GetEnvironmentVariable("NET2_STANDIN_DATA") ?? string.Empty, XmlReadMode.IgnoreSchema);
            }
            catch (Exception)
            {
                LastErrorMessage = $"The Net2 server at {_ip}:{_port} can't be reached";
                return null;
            }
            LastErrorMessage = null;
            _lastGoodRead = DateTime.Now;
            return data;
        }

        private static DataTable Table(string name, params (string Name, Type Type)[] columns)
        {
            var table = new DataTable(name);
            foreach (var column in columns)
            {
                table.Columns.Add(column.Name, column.Type);
            }
            return table;
        }
    }
}
