/*
 * Deserializes GUI_Config.xml from the application base directory into a new GUI_Config on every
 * call; a missing file or malformed XML throws to the caller.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace DCS_100_Control {
    static class ConfigurationLoader {
        public static GUI_Config LoadConfiguration() {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GUI_Config.xml");
            using (StreamReader reader = new StreamReader(path)) {
                return (GUI_Config)new XmlSerializer(typeof(GUI_Config)).Deserialize(reader);
            }
        }
    }
}
