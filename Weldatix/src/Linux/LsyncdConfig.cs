/*
 * Holds the lsyncd settings that are read from and written to an LsyncdConfig XML element. These
 * are an enabled flag, the local and remote root directories, the remote server, and the
 * directories for logs and generated configs. Load and Save use the same element order, so a saved
 * element loads back.
 */
using System;
using System.Xml;

namespace Weldatix.Linux
{
    public class LsyncdConfig
    {
        public bool Enabled { get; private set; }
        public string RootLocalDir { get; private set; } = "";
        public string RootRemoteDir { get; private set; } = "";
        public string RemoteServer { get; private set; } = "";
        public string LogDir { get; private set; } = "";
        public string ConfigDir { get; private set; } = "";

        public LsyncdConfig()
        {
            Enabled = false;
        }

        /// <summary>
        /// The reader must be on the LsyncdConfig start element, which needs an enabled attribute,
        /// because ToLower is called on its value. The children must appear in exactly this order,
        /// since each ReadElementString call expects the next name.
        /// </summary>
        public void Load(XmlReader reader)
        {
            Enabled = reader.GetAttribute("enabled").ToLower() == "true";
            reader.ReadStartElement("LsyncdConfig");
            RootLocalDir = reader.ReadElementString("RootLocalDir");
            RootRemoteDir = reader.ReadElementString("RootRemoteDir");
            RemoteServer = reader.ReadElementString("RemoteServer");
            LogDir = reader.ReadElementString("LogDir");
            ConfigDir = reader.ReadElementString("ConfigDir");
            reader.ReadEndElement();
        }

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("LsyncdConfig");
            // Writes True or False; Load lowercases the value before comparing, so both forms load
            // back correctly.
            writer.WriteAttributeString("enabled", Enabled.ToString());

            writer.WriteElementString("RootLocalDir", RootLocalDir);
            writer.WriteElementString("RootRemoteDir", RootRemoteDir);
            writer.WriteElementString("RemoteServer", RemoteServer);

            writer.WriteElementString("LogDir", LogDir);
            writer.WriteElementString("ConfigDir", ConfigDir);
            writer.WriteEndElement();
        }
    }
}
