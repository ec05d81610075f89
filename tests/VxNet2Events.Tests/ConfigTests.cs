/*
 * Round-trips a Config through Helpers.WriteConfig and ReadConfig at the machine-wide config path,
 * overwriting whatever file is there. It then deletes the file and checks that a missing file
 * reads back with non-null parts.
 */
using System.IO;
using System.Linq;
using VxNet2Events.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VxNet2Events.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void WrittenConfigReadsBackAndMissingFileReadsAsDefault()
        {
            // The collection initializer adds to the list that Config's own property initializer
            // already made.
            var config = new Config { MonitorAllEvents = true, SelectedEvents = { 101, 103 } };
            config.Net2ServerInfo.Ip = "127.0.0.1";
            config.Net2ServerInfo.Port = 8025;
            config.VxServerInfo.Password = "secret";
            config.SelectedDoors.Add(new Config.DoorInfo { Id = 1001, Name = "Front door" });
            Helpers.WriteConfig(config);

            var read = Helpers.ReadConfig();
            Assert.Equal("127.0.0.1", read.Net2ServerInfo.Ip);
            Assert.Equal(8025, read.Net2ServerInfo.Port);
            Assert.Equal("secret", read.VxServerInfo.Password);
            Assert.True(read.MonitorAllEvents);
            Assert.False(read.MonitorAllDoors);
            Assert.Equal(new[] { 101, 103 }, read.SelectedEvents);
            Assert.Equal("1001 Front door", read.SelectedDoors.Select(door => door.Id + " " + door.Name).Single());

            // Deleting first sends ReadConfig down its File.Exists branch, which returns a fresh
            // Config.
            File.Delete(Helpers.ConfigPath);
            var missing = Helpers.ReadConfig();
            Assert.NotNull(missing.Net2ServerInfo);
            Assert.NotNull(missing.VxServerInfo);
            Assert.Empty(missing.SelectedEvents);
            Assert.Empty(missing.SelectedDoors);
        }
    }
}
