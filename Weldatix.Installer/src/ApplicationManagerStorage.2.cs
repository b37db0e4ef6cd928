using Weldatix.Net.Internet;
using Weldatix.Net.Internet.Client.Proxy;
using Weldatix.Net.Internet.Encrypt;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Weldatix.Installer
{
    /// <summary>
    /// Classe che gestisce il salvataggio/lettura dei dati dell'applicazione
    /// </summary>
    public class ApplicationManagerStorage
    {
        private ApplicationManager applicationManager;

        public ApplicationManagerStorage(ApplicationManager applicationManager)
        {
            this.applicationManager = applicationManager;
        }

        private string ReadAttributeString(XmlTextReader reader, string name)
        {
            // A missing attribute reads as an empty string, never null, so the setters and the
            // decryption never receive null.
            return reader.GetAttribute(name) != null ? reader.GetAttribute(name) : "";
        }

        private int ReadAttributeInt(XmlTextReader reader, string name, int def)
        {
            // A missing attribute gives the default. A non-numeric value makes Convert.ToInt32
            // throw, and the exception leaves Load after the reader is closed.
            return reader.GetAttribute(name) != null ? Convert.ToInt32(reader.GetAttribute(name)) : def;
        }

        /// <summary>
        /// Carica la configurazione da un file
        /// </summary>
        /// <param name="configPath">Il percorso completo per il file di configurazione</param>
        public void Load(string configPath)
        {
            // se non esiste
            if (!File.Exists(configPath))
                return; // esco

            // The reader starts as null so the finally block closes it only if opening succeeded.
            XmlTextReader reader = null;
            try
            {
                // apro il file
                reader = new XmlTextReader(configPath);
                // elimino gli spazi
                reader.WhitespaceHandling = WhitespaceHandling.None;
                // leggo il tag iniziale
                reader.ReadStartElement("Synolin");

                // LOGIN
                applicationManager.Login = ReadAttributeString(reader, "user");
                // This first holds the stored ciphertext, which the next step replaces with the
                // plaintext.
                applicationManager.Password = ReadAttributeString(reader, "password");
                try
                {
                    // If decryption fails, the password is cleared so that a corrupt or unreadable
                    // value still lets the rest of the settings load.
                    applicationManager.Password = RijndaelEncrypt.Decrypt(applicationManager.Password, "ENCRYPTION_KEY_PLACEHOLDER");
                }
                catch (Exception)
                {
                    applicationManager.Password = "";
                }
                
                //PROXY
                applicationManager.ProxyAccount.Enable = 1 == ReadAttributeInt(reader, "proxyEnabled", 0);
                // The integer is cast without a range check, so an unknown value becomes an
                // undefined ProxyTypes value.
                applicationManager.ProxyAccount.Type = (ProxyTypes)ReadAttributeInt(reader, "proxyType", 0);
                applicationManager.ProxyAccount.User = ReadAttributeString(reader, "proxyUser");
                applicationManager.ProxyAccount.Password = ReadAttributeString(reader, "proxyPassword");
                try
                {
                    // The proxy password follows the same rule as the login password: any failure
                    // leaves it empty.
                    applicationManager.ProxyAccount.Password = RijndaelEncrypt.Decrypt(applicationManager.ProxyAccount.Password, "ENCRYPTION_KEY_PLACEHOLDER");
                }
                catch (Exception)
                {
                    applicationManager.ProxyAccount.Password = "";
                }
                applicationManager.ProxyAccount.Host = ReadAttributeString(reader, "proxyHost");
                // 1080 is used when the attribute is absent, for example in a file written without
                // proxy settings.
                applicationManager.ProxyAccount.Port = ReadAttributeInt(reader, "proxyPort", 1080);

                // fine del tag del documento
                reader.ReadStartElement(); // <-- questa è una pezza, altrimenti
                // la funzione seguente restituisce un eccezione
                // una soluzione migliore, sarebbe quella di implementare un metodo ad-hoc
                // per la lettura del file di configurazione...
                reader.ReadEndElement();
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Salva la configurazione su file
        /// </summary>
        /// <param name="configPath">Il percorso completo per il file di configurazione</param>
        public void Save(string configPath)
        {
            // The writer starts as null so the finally block closes it only if the file was
            // opened.
            XmlTextWriter writer = null;
            try
            {
                // apro il file
                writer = new XmlTextWriter(configPath, Encoding.UTF8);
                // imposto l'indentazione
                writer.IndentChar = ' ';
                // Indented output with spaces keeps the file readable by hand.
                writer.Formatting = Formatting.Indented;
                // scrivo l'intestazione XML
                writer.WriteStartDocument(true);
                // apro il tag Synolin
                writer.WriteStartElement("Synolin");
                // apro il tag <Server>
                writer.WriteStartElement("Server");
                // salvo i dati
                if (applicationManager.ServerAddress != null)
                {
                    writer.WriteAttributeString("ip", applicationManager.ServerAddress.Address.ToString());
                    writer.WriteAttributeString("port", "" + applicationManager.ServerAddress.Port);
                }
                else
                {
                    // Empty attributes keep the element shape the same when no server address is
                    // set.
                    writer.WriteAttributeString("ip", "");
                    writer.WriteAttributeString("port", "");
                }

                // All values are attributes of the Server element, the first child of Synolin, which
                // is where Load reads them after its ReadStartElement("Synolin").
                writer.WriteAttributeString("user", applicationManager.Login);
                // The key must match the one used in Load, or Load cannot decrypt the value and
                // clears the password.
                writer.WriteAttributeString("password", RijndaelEncrypt.Encrypt(applicationManager.Password, "ENCRYPTION_KEY_PLACEHOLDER"));

                //PROXY
                writer.WriteAttributeString("proxyEnabled", applicationManager.ProxyAccount.Enable ? "1" : "0");
                // The proxy type is stored as its integer value, matching the cast in Load.
                writer.WriteAttributeString("proxyType", "" + (int)applicationManager.ProxyAccount.Type);
                writer.WriteAttributeString("proxyUser", applicationManager.ProxyAccount.User);
                writer.WriteAttributeString("proxyPassword", RijndaelEncrypt.Encrypt(applicationManager.ProxyAccount.Password, "ENCRYPTION_KEY_PLACEHOLDER"));
                writer.WriteAttributeString("proxyHost", applicationManager.ProxyAccount.Host);
                writer.WriteAttributeString("proxyPort", "" + applicationManager.ProxyAccount.Port);

                // chiudo il tag </Server>
                writer.WriteEndElement();
                // chiudo il tag </Synolin>
                writer.WriteEndElement();
                // chiudo il documento XML
                writer.WriteEndDocument();
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }
    }
}
