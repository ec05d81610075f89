/*
 * Runs the event handler end to end against two XML data files in a fresh temporary folder, whose
 * paths the constructor publishes through environment variables. Tests add Net2 events by
 * rewriting the Net2 file, then poll the VX file until the expected event row appears, failing
 * after fifteen seconds. The handler and its poller are reached through static members, some by
 * reflection, so each test waits for the poller's baseline before adding events. Dispose stops the
 * handler and deletes the folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using VxNet2Events.Common;
using VxNet2Events.Service;
using Xunit;
using EventHandler = VxNet2Events.Service.EventHandler;

namespace VxNet2Events.Tests
{
    /// <summary>
    /// Runs the event handler and its poller on the two stand-ins' data files. Each test starts
    /// with event 1 in the Net2 file, which the poller takes as its baseline.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder keeps each instance's files apart, since xunit builds a new instance
        /// for every test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _net2Path;
        private readonly string _vxPath;
        private readonly EventHandler _handler;
        /// <summary>
        /// Holds the concatenated Events elements, and WriteNet2 rebuilds the whole Net2 file from
        /// it, so every file starts with event 1 and gives the poller a nonzero baseline.
        /// </summary>
        private string _net2Events = Event(1, 1, 1001);

        public ServiceTests()
        {
            Directory.CreateDirectory(_folder);
            _net2Path = Path.Combine(_folder, "net2.xml");
            _vxPath = Path.Combine(_folder, "vx.xml");
            Environment.SetEnvironmentVariable("NET2_STANDIN_DATA", _net2Path);
            Environment.SetEnvironmentVariable("VX_STANDIN_DATA", _vxPath);
            WriteNet2();
            // The VX file starts with no Situations or Events rows, which
            // WrongPasswordsStartNothing checks are still empty at its end.
            File.WriteAllText(_vxPath, "<Vx><Users><Name>admin</Name><Password>vxpass</Password></Users></Vx>");
            // Unless a test rewrites the config, only door 1001 and event type 101 are selected.
            WriteConfig("vxpass", 1001);
            _handler = new EventHandler();
        }

        public void Dispose()
        {
            // Runs after every test, including those that never started this handler.
            _handler.Stop();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void AccessEventAtSelectedDoorGoesInAsAccessSituation()
        {
            StartAndWaitForBaseline();

            // The count expects two situations beyond Helpers.EventDefinitions, and the two net2
            // types asserted next must be among them.
            var situations = ReadVx().Tables["Situations"].Rows.Cast<DataRow>().Select(row => row["Type"]).ToList();
            Assert.Equal(Helpers.EventDefinitions.Count + 2, situations.Count);
            Assert.Contains("net2/fire_alarm_activated", situations);
            Assert.Contains("net2/net2_server_disconnected", situations);

            // Id 2 is above the baseline of 1, so the poller treats it as new; the test expects
            // type 1 at the selected door to give access/granted with the user name in the data
            // property.
            AddNet2Event(Event(2, 1, 1001, "Jane Doe"));
            var injected = WaitForVxEvent("access/granted");
            Assert.Equal("access_point_id=1001;access_point_name=Door 1001;data=User: Jane Doe", injected["Properties"]);
            Assert.Equal("VxNet2EventsService", injected["SourceDeviceId"]);
        }

        [Fact]
        public void UnselectedDoorsAndEventsAreDroppedAndChosenEventsGoInByName()
        {
            StartAndWaitForBaseline();

            // Id 2 is at the unselected door 1002, type 102 is not in SelectedEvents, and type 101
            // is selected, so only the fire alarm should reach VX.
            AddNet2Event(Event(2, 1, 1002) + Event(3, 102, 0) + Event(4, 101, 0));
            WaitForVxEvent("net2/fire_alarm_activated");
            Assert.Single(ReadVx().Tables["Events"].Rows);
        }

        [Fact]
        public void MonitorAllPassesEveryDoorAndDefinedEventButNoUndefinedOne()
        {
            var config = Helpers.ReadConfig();
            config.MonitorAllDoors = true;
            config.MonitorAllEvents = true;
            Helpers.WriteConfig(config);
            // The config is shared by all handlers; a new one reads it again.
            new EventHandler();
            StartAndWaitForBaseline();

            // Even with both flags set, type 999 is expected to be dropped, while types 102 and 1
            // at door 1002 pass in that order.
            AddNet2Event(Event(2, 999, 1001) + Event(3, 102, 1002) + Event(4, 1, 1002));
            WaitForVxEvent("access/granted");
            var events = ReadVx().Tables["Events"].Rows.Cast<DataRow>().Select(row => row["SituationType"] + " " + row["Properties"]);
            Assert.Equal(new[] { "net2/tamper_alarm access_point_id=1002;access_point_name=Door 1002", "access/granted access_point_id=1002;access_point_name=Door 1002" }, events);
        }

        [Fact]
        public void LosingTheNet2ServerAndGettingItBackAreReported()
        {
            StartAndWaitForBaseline();

            // With the file gone the Net2 server reads as lost; the following WriteNet2 then takes
            // its File.Move branch.
            File.Delete(_net2Path);
            WaitForVxEvent("net2/net2_server_disconnected");
            WriteNet2();
            WaitForVxEvent("net2/net2_server_reconnected");
        }

        [Fact]
        public void UpdateConfigOverWcfReloadsTheConfig()
        {
            // OnStart and OnStop are non-public, so they are invoked by reflection.
            LeaveTestSyncContext();
            var service = new Service.Service();
            var onStart = typeof(Service.Service).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance);
            onStart.Invoke(service, new object[] { new string[0] });
            try
            {
                WaitForBaseline();
                // Adds door 1002 to the config on disk; the running service keeps its old config
                // until UpdateConfig is called.
                WriteConfig("vxpass", 1001, 1002);

                var factory = new ChannelFactory<IServiceMessenger>(new BasicHttpBinding(), "http://localhost/Service");
                factory.CreateChannel().UpdateConfig();
                factory.Close();
                // Waits again so that a baseline is taken before event 2 is added.
                WaitForBaseline();

                // Type 11 at the newly selected door 1002 is expected to come out as
                // access/denied.
                AddNet2Event(Event(2, 11, 1002));
                WaitForVxEvent("access/denied");
            }
            finally
            {
                // Sits in finally so the service is stopped even when a wait times out.
                typeof(Service.Service).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
            }
        }

        [Fact]
        public void WrongPasswordsStartNothing()
        {
            WriteConfig("wrong", 1001);
            // The VX password is wrong here, so Net2Client is expected to stay null.
            new EventHandler().Start();
            Assert.Null(EventHandler.Net2Client);

            var config = Helpers.ReadConfig();
            config.VxServerInfo.Password = "vxpass";
            // Now VX is right and Net2 is wrong, and the client must still stay null.
            config.Net2ServerInfo.Password = "wrong";
            Helpers.WriteConfig(config);
            new EventHandler().Start();
            Assert.Null(EventHandler.Net2Client);

            var vx = ReadVx();
            Assert.Empty(vx.Tables["Situations"].Rows);
            Assert.Empty(vx.Tables["Events"].Rows);
        }

        private static string Event(int id, int type, int address, string user = null)
        {
            // For id 2 the EventDate seconds read "02"; a null user gives an empty Username
            // element.
            return $"<Events><EventID>{id}</EventID><EventType>{type}</EventType><EventSubType>0</EventSubType>" +
                   $"<Address>{address}</Address><DeviceName>Door {address}</DeviceName><Username>{user}</Username>" +
                   $"<EventDate>2026-12-13T09:00:{id:00}</EventDate></Events>";
        }

        private static void WriteConfig(string vxPassword, params int[] doors)
        {
            // Only event type 101 is selected; with no doors given, SelectedDoors stays empty.
            var config = new Config { SelectedEvents = { 101 } };
            config.Net2ServerInfo = new Config.ServerInfo { Ip = "127.0.0.1", Username = "admin", Password = "net2pass" };
            config.VxServerInfo = new Config.ServerInfo { Ip = "127.0.0.1", Username = "admin", Password = vxPassword };
            config.SelectedDoors.AddRange(doors.Select(door => new Config.DoorInfo { Id = door, Name = "Door " + door }));
            Helpers.WriteConfig(config);
        }

        /// <summary>
        /// Written aside and moved into place, so that the poller never reads a half-written file
        /// as a lost server.
        /// </summary>
        private void WriteNet2()
        {
            var temp = _net2Path + ".tmp";
            File.WriteAllText(temp, "<Net2><Operators><UserId>1</UserId><Name>admin</Name><Password>net2pass</Password></Operators>" +
                                    _net2Events + "</Net2>");
            // File.Replace needs an existing destination, so the first write, or one after the
            // file is deleted, moves it in instead.
            if (File.Exists(_net2Path)) File.Replace(temp, _net2Path, null);
            else File.Move(temp, _net2Path);
        }

        private void AddNet2Event(string events)
        {
            // Appending keeps the earlier events in the file, so the poller has to tell new events
            // from old by id.
            _net2Events += events;
            WriteNet2();
        }

        private void StartAndWaitForBaseline()
        {
            // The context is cleared before Start so that the poller's worker is created outside
            // xunit's context.
            LeaveTestSyncContext();
            _handler.Start();
            WaitForBaseline();
        }

        /// <summary>
        /// The poller's BackgroundWorker would count as an operation of xunit's context, which
        /// waits for it to end before it disposes the test, and so before the poller is stopped.
        /// </summary>
        private static void LeaveTestSyncContext()
        {
            SynchronizationContext.SetSynchronizationContext(null);
        }

        /// <summary>
        /// Waits until the running poller has taken the newest event as its baseline, so that
        /// the events added after it are new to it.
        /// </summary>
        private static void WaitForBaseline()
        {
            // The private static _poller field is null before any start, so the null-conditional
            // makes the condition false until a poller exists.
            var poller = typeof(EventHandler).GetField("_poller", BindingFlags.NonPublic | BindingFlags.Static);
            WaitFor(() => ((EventPoller) poller.GetValue(null))?.LastEventId > 0);
        }

        private DataRow WaitForVxEvent(string situationType)
        {
            DataRow row = null;
            // Filters the Events table by SituationType; FirstOrDefault yields null until a
            // matching row is written.
            WaitFor(() => (row = ReadVx().Tables["Events"].Select($"SituationType = '{situationType}'").FirstOrDefault()) != null);
            return row;
        }

        private DataSet ReadVx()
        {
            var vx = new DataSet();
            vx.Tables.Add("Situations").Columns.Add("Type");
            vx.Tables.Add("Events").Columns.AddRange(new[] { new DataColumn("SituationType"), new DataColumn("SourceDeviceId"), new DataColumn("Properties") });
            // FileShare.ReadWrite lets this read open the file while the service also has it open
            // for writing.
            using (var stream = new FileStream(_vxPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // IgnoreSchema fills only the tables and columns added above, so other VX elements
                // are skipped.
                vx.ReadXml(stream, XmlReadMode.IgnoreSchema);
            }
            return vx;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // A 15-second deadline checked every 200 ms, so one wait tries the condition about 75
            // times.
            var end = DateTime.Now.AddSeconds(15);
            while (!Try(condition))
            {
                // A failed assert throws and ends the test with "timed out".
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The service may be writing the VX file while it is read.
        /// </summary>
        private static bool Try(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException)
            {
                return false;
            }
        }
    }
}
