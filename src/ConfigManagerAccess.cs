/*
 * Reads and writes the settings as one XML file beside the program. DataRead gives the first-start
 * settings while there is no file yet.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Quatarex
{
    /// <summary>
    /// Settings persistence: XmlSerializer maps the public fields of ConfigManager to the XML file
    /// and back, and skips the brush properties marked XmlIgnore.
    /// </summary>
    public class ConfigManagerAccess
    {
        public static string CONFIG_FILE = "Quatarex.config.xml";

        /// <summary>
        /// The path is built on the application's base directory rather than the current working
        /// directory, so the same file is used wherever the program is started from.
        /// </summary>
        private static string GetConfigFilePath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONFIG_FILE);
        }

        public static ConfigManager DataRead()
        {
            string _filepath = GetConfigFilePath();
            // With no file yet, the field initialisers of a new ConfigManager serve as the
            // settings; nothing is created on disk until DataWrite runs.
            if(File.Exists(_filepath) == false)
            {
                return new ConfigManager();
            }
            XmlSerializer _serializer = new XmlSerializer(typeof(ConfigManager));
            using(StreamReader sr = new StreamReader(_filepath, System.Text.Encoding.UTF8))
            {
                return (ConfigManager)_serializer.Deserialize(sr);
            }
        }

        public static void DataWrite(ConfigManager _configManager)
        {
            XmlSerializer _serializer = new XmlSerializer(typeof(ConfigManager));
            // The append flag is false, so an existing file is truncated and every write replaces
            // the whole file.
            using(StreamWriter sw = new StreamWriter(GetConfigFilePath(), false, System.Text.Encoding.UTF8))
            {
                _serializer.Serialize(sw, _configManager);
            }
        }
    }
}
