// Stand-in for the VX SDK and the VX server behind it. The server is an XML data file (DataSet
// ReadXml/WriteXml) whose path the environment variable VX_STANDIN_DATA gives, with the tables
// Users (Name, Password), Situations (Type, Severity) and Events (Time, SituationType,
// SourceDeviceId, Properties). Only the members that the service and the config app call are here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VxSdkNet
{
    public class VXSystem : IDisposable
    {
        private bool _loggedIn;

        public VXSystem(string ip, int port, bool useSsl, string licenseKey)
        {
        }

        /// <summary>
        /// Never set: this server gives no grace licence.
        /// </summary>
        public DateTime GraceLicenseExpirationTime { get; }

        public Results.Value Login(string username, string password)
        {
            var data = Read();
            if (data == null) return Results.Value.TimedOut;

            _loggedIn = data.Tables["Users"].Rows.Cast<DataRow>()
                .Any(row => row["Name"] as string == username && row["Password"] as string == password);
            return _loggedIn ? Results.Value.Success : Results.Value.InsufficientCredentials;
        }

        /// <summary>
        /// The situations whose type contains the filter's search text; null before a good login
        /// or when the server can't be read.
        /// </summary>
        public List<Situation> GetSituations(Dictionary<Filters.Value, string> filter)
        {
            var data = _loggedIn ? Read() : null;
            filter.TryGetValue(Filters.Value.SearchText, out var text);
            return data?.Tables["Situations"].Rows.Cast<DataRow>()
                .Select(row => new Situation { Type = row["Type"] as string })
                .Where(situation => situation.Type.Contains(text ?? string.Empty))
                .ToList();
        }

        public Results.Value AddSituation(NewSituation situation)
        {
            return Add("Situations", situation.Type, situation.Severity);
        }

        public Results.Value InjectEvent(NewEvent newEvent)
        {
            var properties = string.Join(";", newEvent.Properties.Select(pair => pair.Key + "=" + pair.Value));
            return Add("Events", newEvent.Time, newEvent.SituationType, newEvent.SourceDeviceId, properties);
        }

        public void Dispose()
        {
            _loggedIn = false;
        }

        private Results.Value Add(string table, params object[] values)
        {
            if (!_loggedIn) return Results.Value.InsufficientCredentials;
            var data = Read();
            if (data == null) return Results.Value.TimedOut;

            data.Tables[table].Rows.Add(values);
            data.WriteXml(Path);
            return Results.Value.Success;
        }

        private static string Path => Environment.GetEnvironmentVariable("VX_STANDIN_DATA") ?? string.Empty;

        /// <summary>
        /// Null when the file can't be read.
        /// </summary>
        private static DataSet Read()
        {
            var data = new DataSet("Vx");
            data.Tables.Add("Users").Columns.AddRange(new[] { new DataColumn("Name"), new DataColumn("Password") });
            data.Tables.Add("Situations").Columns.AddRange(new[] { new DataColumn("Type"), new DataColumn("Severity", typeof(int)) });
            data.Tables.Add("Events").Columns.AddRange(new[]
            {
                new DataColumn("Time", typeof(DateTime)), new DataColumn("SituationType"),
                new DataColumn("SourceDeviceId"), new DataColumn("Properties")
            });
            try
            {
                data.ReadXml(Path, XmlReadMode.IgnoreSchema);
            }
            catch (Exception)
            {
                return null;
            }
            return data;
        }
    }

    public class Situation
    {
        public string Type { get; set; }
    }

    public class NewSituation
    {
        public bool ShouldExpandBanner { get; set; }

        public bool ShouldLog { get; set; }

        public bool ShouldNotify { get; set; }

        public bool ShouldPopupBanner { get; set; }

        /// <summary>
        /// Seconds before the situation acknowledges itself; -1 for never.
        /// </summary>
        public int AutoAcknowledge { get; set; }

        public int Severity { get; set; }

        public string Type { get; set; }
    }

    public class NewEvent
    {
        public DateTime Time { get; set; }

        public string SituationType { get; set; }

        public string SourceDeviceId { get; set; }

        public List<KeyValuePair<string, string>> Properties { get; set; }
    }

    public static class Results
    {
        public enum Value
        {
            Success,
            GraceLicense,
            TimedOut,
            IncorrectResponseReceived,
            InsufficientCredentials
        }
    }

    public static class Filters
    {
        public enum Value
        {
            SearchText
        }
    }
}
