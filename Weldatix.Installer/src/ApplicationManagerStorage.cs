/*
 * Persists an ApplicationManager's login, proxy and server-selector settings to an XML file and
 * reads them back. Load streams a Synolin root whose first child carries the credentials and both
 * proxy accounts as attributes, followed by optional child elements in a fixed order. Save writes
 * the same layout and encrypts the three passwords that Load decrypts with the same key. Besides
 * the manager, the only state kept here is the data directory path, which Load captures so that a
 * later Save can write it back. A file that fails to load is renamed with a .bak suffix and the
 * error is rethrown.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using Weldatix.Net.Internet.Client.Proxy;
using Weldatix.Net.Internet.Encrypt;

namespace Weldatix.Installer
{
    /// <summary>
    /// Storage and restore data for ApplicationManager
    /// </summary>
    public class ApplicationManagerStorage
    {
        /// <summary>
        /// Shared target: Load writes parsed values into it and Save reads them from it.
        /// </summary>
        private ApplicationManager applicationManager;
        /// <summary>
        /// Set only by Load from a DataDirPath element. Save writes that element only while this is
        /// non-null, so the path survives a load-then-save cycle without being held by the manager.
        /// </summary>
        private String synolinDataPath = null;

        public ApplicationManagerStorage(ApplicationManager applicationManager)
        {
            this.applicationManager = applicationManager;
        }

        private String ReadAttributeString(XmlTextReader reader, String name)
        {
            // A missing attribute becomes an empty string rather than null, so the assignments and
            // Decrypt calls below always receive a string.
            return reader.GetAttribute(name) != null ? reader.GetAttribute(name) : "";
        }

        private int ReadAttributeInt(XmlTextReader reader, String name, int def)
        {
            // Only a missing attribute falls back to def. A present but non-numeric value makes
            // Convert.ToInt32 throw, and Load's outer catch turns that into a backup and rethrow.
            return reader.GetAttribute(name) != null ? Convert.ToInt32(reader.GetAttribute(name)) : def;
        }

        /// <summary>
        /// Fills the manager from the file at configPath. If the file is absent nothing changes. If
        /// reading fails the file is moved aside, so the next call finds no file and returns at
        /// once.
        /// </summary>
        public void Load(String configPath)
        {
            // Apertura del file di configurazione del synolin nell modalita' streaming ed estrazione dei
            // dati per la configurazione
            if (!File.Exists(configPath))
                return;

            XmlTextReader reader = null;
            try
            {
                // The using block sits inside the try, so the reader is disposed and its file
                // handle released before the catch tries to move the file.
                using (reader = new XmlTextReader(configPath))
                {
                    // Whitespace between elements is not returned as nodes, so the reader.Name
                    // checks below see element names directly.
                    reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;

                    // Consumes the Synolin start tag, so the reader now sits on the first child
                    // element (Server) and every attribute read below comes from that element.
                    reader.ReadStartElement("Synolin"); //Synolin

                    this.applicationManager.VirtualUser = this.ReadAttributeString(reader, "vUser");

                    this.applicationManager.Login = this.ReadAttributeString(reader, "login");

                    this.applicationManager.Password = this.ReadAttributeString(reader, "password");

                    // Enum.Parse expects a member name, which is what Save writes through
                    // ToString. An unknown name throws and leads to the backup path.
                    if (reader.GetAttribute("loginMode") != null)
                        this.applicationManager.LoginMode = (LoginMode)Enum.Parse(typeof (LoginMode), this.ReadAttributeString(reader, "loginMode"));

                    try
                    {
                        // A value that cannot be decrypted resets the password to empty instead of
                        // aborting the whole load.
                        this.applicationManager.Password = RijndaelEncrypt.Decrypt(this.applicationManager.Password, "CONFIG_KEY_PLACEHOLDER");
                    }
                    catch (Exception)
                    {
                        this.applicationManager.Password = "";
                    }

                    // Proxy

                    this.applicationManager.ProxyAccount.Enable =
                                    (this.ReadAttributeInt(reader, "proxyEnabled", 0) == 1) ? true : false;

                    // Stored as the integer value of ProxyTypes. When the attribute is absent the
                    // type defaults to Socks5, and the port below defaults to 1080.
                    this.applicationManager.ProxyAccount.Type =
                                    (ProxyTypes) this.ReadAttributeInt(reader, "proxyType", (int) ProxyTypes.Socks5);

                    this.applicationManager.ProxyAccount.User = this.ReadAttributeString(reader, "proxyUser");

                    this.applicationManager.ProxyAccount.Password = this.ReadAttributeString(reader, "proxyPassword");

                    // Decripta la password proxy

                    try
                    {
                        this.applicationManager.ProxyAccount.Password = RijndaelEncrypt.Decrypt(this.applicationManager.ProxyAccount.Password, "CONFIG_KEY_PLACEHOLDER");
                    }
                    catch (Exception)
                    {
                        this.applicationManager.ProxyAccount.Password = "";
                    }

                    this.applicationManager.ProxyAccount.Host = this.ReadAttributeString(reader, "proxyHost");

                    this.applicationManager.ProxyAccount.Port = this.ReadAttributeInt(reader, "proxyPort", 1080);

                    // HTTPProxy

                    this.applicationManager.HttpProxyAccount.Enable =
                                    (this.ReadAttributeInt(reader, "httpProxyEnabled", 0) == 1) ? true : false;

                    // Same layout as the SOCKS proxy, but the defaults are the HTTP type and port
                    // 80.
                    this.applicationManager.HttpProxyAccount.Type =
                                    (ProxyTypes) this.ReadAttributeInt(reader, "httpProxyType", (int) ProxyTypes.HTTP);

                    this.applicationManager.HttpProxyAccount.User = this.ReadAttributeString(reader, "httpProxyUser");

                    this.applicationManager.HttpProxyAccount.Password = this.ReadAttributeString(reader, "httpProxyPassword");

                    // Decripta la password proxy

                    try
                    {
                        this.applicationManager.HttpProxyAccount.Password = RijndaelEncrypt.Decrypt(this.applicationManager.HttpProxyAccount.Password, "CONFIG_KEY_PLACEHOLDER");
                    }
                    catch (Exception)
                    {
                        this.applicationManager.HttpProxyAccount.Password = "";
                    }

                    this.applicationManager.HttpProxyAccount.Host = this.ReadAttributeString(reader, "httpProxyHost");

                    this.applicationManager.HttpProxyAccount.Port = this.ReadAttributeInt(reader, "httpProxyPort", 80);

                    // Moves past the Server element, which Save writes as an empty element, onto
                    // the first optional child.
                    reader.ReadStartElement();

                    // Region and GuiConfigName are read only to advance the reader; their values
                    // are not applied to the manager.
                    if (reader.Name == "Region")
                        reader.ReadElementString();

                    if (reader.Name == "GuiConfigName")
                        reader.ReadElementString();

                    // Each optional element is matched only in the order Save writes them. An
                    // element that appears out of that order is not picked up by these checks.
                    if (reader.Name == "DataDirPath")
                        this.synolinDataPath = reader.ReadElementString();

                    if (reader.Name == "ServerSelector")
                        this.applicationManager.ServerSelectorUrl = reader.ReadElementString();

                    // One unexpected element is skipped so ReadEndElement can reach the closing
                    // Synolin tag; a second one would still make it throw.
                    if (reader.Name != "Synolin")
                        reader.Skip();

                    // Throws unless the reader is now on the closing Synolin tag.
                    reader.ReadEndElement();
                }
            }
            catch (Exception ex)
            {
                // Any existing backup is deleted first, so the move can take its name; for
                // example, settings.xml becomes settings.xml.bak.
                String backupPath = configPath + ".bak";
                if (File.Exists(backupPath))
                    File.Delete(backupPath);
                File.Move(configPath, backupPath);
                // Rethrown after the rename, so the caller still sees the failure.
                throw ex;
            }
        }

        /// <summary>
        /// Salvataggio del file di configurazione di Synolin
        /// </summary>
        public void Save(String configPath)
        {
            // Salvataggio del file di configurazione del synolin nell modalita' streaming usando i
            // dati per la configurazione
            XmlTextWriter writer = null;

            try
            {
                // Creates the file at configPath as UTF-8, or overwrites it if it exists.
                writer = new XmlTextWriter(configPath, System.Text.Encoding.UTF8);
                writer.IndentChar = ' ';
                // Indented output uses the writer's default indent count, here made of spaces.
                writer.Formatting = System.Xml.Formatting.Indented;

                // Passing true marks the XML declaration as standalone="yes".
                writer.WriteStartDocument(true);

                writer.WriteStartElement("Synolin"); //Synolin
                {
                    // server
                    writer.WriteStartElement("Server");
                    {
                        // With no server address, ip and port are written as empty strings, so
                        // both attributes are always present.
                        if (this.applicationManager.ServerAddress != null)
                        {
                            writer.WriteAttributeString("ip", this.applicationManager.ServerAddress.Address.ToString());
                            writer.WriteAttributeString("port", this.applicationManager.ServerAddress.Port + "");
                        }
                        else
                        {
                            writer.WriteAttributeString("ip", "");
                            writer.WriteAttributeString("port", "");
                        }

                        writer.WriteAttributeString("vUser", this.applicationManager.VirtualUser);

                        writer.WriteAttributeString("login", this.applicationManager.Login);

                        // Viene codificato la password dell'utente per nn salvarla in chiaro
                        writer.WriteAttributeString("password", RijndaelEncrypt.Encrypt(this.applicationManager.Password, "CONFIG_KEY_PLACEHOLDER"));

                        // Written as the enum member name so that Load can parse it back with
                        // Enum.Parse.
                        writer.WriteAttributeString("loginMode", this.applicationManager.LoginMode.ToString());

                        // Proxy

                        writer.WriteAttributeString("proxyEnabled",
                                                        this.applicationManager.ProxyAccount.Enable ? "1" : "0");

                        // The type is written as its integer value, which Load casts back to
                        // ProxyTypes.
                        writer.WriteAttributeString("proxyType", "" + (int)this.applicationManager.ProxyAccount.Type);

                        writer.WriteAttributeString("proxyUser", this.applicationManager.ProxyAccount.User);

                        // Crittografa la password del proxy
                        writer.WriteAttributeString("proxyPassword", RijndaelEncrypt.Encrypt(this.applicationManager.ProxyAccount.Password, "CONFIG_KEY_PLACEHOLDER"));

                        writer.WriteAttributeString("proxyHost", this.applicationManager.ProxyAccount.Host);

                        writer.WriteAttributeString("proxyPort", "" + this.applicationManager.ProxyAccount.Port);

                        // HTTP Proxy

                        writer.WriteAttributeString("httpProxyEnabled",
                                                        this.applicationManager.HttpProxyAccount.Enable ? "1" : "0");

                        writer.WriteAttributeString("httpProxyType", "" + (int)this.applicationManager.HttpProxyAccount.Type);

                        writer.WriteAttributeString("httpProxyUser", this.applicationManager.HttpProxyAccount.User);

                        // Crittografa la password del proxy
                        writer.WriteAttributeString("httpProxyPassword", RijndaelEncrypt.Encrypt(this.applicationManager.HttpProxyAccount.Password, "CONFIG_KEY_PLACEHOLDER"));

                        writer.WriteAttributeString("httpProxyHost", this.applicationManager.HttpProxyAccount.Host);

                        writer.WriteAttributeString("httpProxyPort", "" + this.applicationManager.HttpProxyAccount.Port);
                    }
                    // Server has only attributes, so it closes as an empty element, which Load
                    // steps over with a single ReadStartElement.
                    writer.WriteEndElement();

                    // Region is taken from the manager on every save, since Load never reads it
                    // back.
                    writer.WriteElementString("Region", this.applicationManager.Region.ToString());

                    writer.WriteElementString("GuiConfigName", this.applicationManager.GuiConfigName);

                    // Both optional elements are left out when null; Load then goes straight to
                    // the closing Synolin tag.
                    if (this.synolinDataPath != null)
                        writer.WriteElementString("DataDirPath", this.synolinDataPath);

                    if (this.applicationManager.ServerSelectorUrl != null)
                        writer.WriteElementString("ServerSelector", this.applicationManager.ServerSelectorUrl);
                }
                writer.WriteEndElement();

                writer.WriteEndDocument();
            }
            finally
            {
                // Closing in finally releases the file even when a write throws.
                if (writer != null)
                    writer.Close();
            }
        }
    }
}
