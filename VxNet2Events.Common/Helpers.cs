using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace VxNet2Events.Common
{
    public static class Helpers
    {
        /// <summary>
        /// The folder in the machine-wide application data that holds the shared config and the
        /// log.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VxNet2Events");

        public static readonly string ConfigPath = Path.Combine(DataFolder, "Config.xml");

        /// <summary>
        /// The non-access Net2 event types a user can choose, by event type number. Access events
        /// are mapped by EventHandler.GetAccessControlType and are not listed here.
        /// </summary>
        public static readonly IReadOnlyDictionary<int, string> EventDefinitions = new Dictionary<int, string>
        {
            { 101, "FireAlarmActivated" },
            { 102, "TamperAlarm" },
            { 103, "MainsPowerFailure" },
            { 104, "IntruderAlarmActivated" },
            { 105, "AcuOffline" }
        };

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Config));

        /// <summary>
        /// A missing file reads as a new default Config.
        /// </summary>
        public static Config ReadConfig()
        {
            if (!File.Exists(ConfigPath)) return new Config();

            using (var stream = File.OpenRead(ConfigPath))
            {
                return (Config) Serializer.Deserialize(stream);
            }
        }

        public static void WriteConfig(Config config)
        {
            Directory.CreateDirectory(DataFolder);
            using (var stream = File.Create(ConfigPath))
            {
                Serializer.Serialize(stream, config);
            }
        }

        public static string GetVersion()
        {
            return typeof(Helpers).Assembly.GetName().Version.ToString();
        }
    }
}
