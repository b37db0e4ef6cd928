/*
 * Models an internal mail and its address lists. EMail holds sender, To and Cc lists, a subject
 * and attached NetMessages, and counts as sent once its To list does. MailAddress parses a
 * ';'-separated string into trimmed, non-empty entries and records which of them have been marked
 * delivered.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Mail;
using Weldatix.Net.Internet.Server;

namespace Weldatix.Net.Internet.Mail
{
    public delegate NetMessage EMailAttachHandler(EMail email);

    /// <summary>
    /// Mail interna: mittente, destinatari, oggetto e messaggi allegati.
    /// </summary>
    public class EMail
    {
        /// <summary>
        /// Each new mail starts with empty address lists and an empty subject rather than nulls.
        /// </summary>
        public MailAddress From = new MailAddress();
        public MailAddress To = new MailAddress();
        public MailAddress Cc = new MailAddress();
        public string Object = "";
        /// <summary>Mail che viene da un archivio esterno (MailServer.GetMails)</summary>
        public bool External = false;

        private List<NetMessage> attachs = new List<NetMessage>();

        public int AttachCount { get { return attachs.Count; } }

        /// <summary>Consegnata a tutti i destinatari</summary>
        public bool IsSended { get { return To.IsSended; } }

        public NetMessage GetAttach(int i)
        {
            return attachs[i];
        }

        public void Attach(NetMessage msg)
        {
            attachs.Add(msg);
        }
    }

    /// <summary>
    /// Lista di indirizzi separati da ';', con lo stato di consegna di ciascuno.
    /// </summary>
    public class MailAddress : IEnumerable
    {
        private List<string> addresses = new List<string>();
        private List<string> sended = new List<string>();

        /// <summary>
        /// Compares marked entries against listed ones, so an empty list reports sent at once;
        /// Sended only records listed addresses and each of them once.
        /// </summary>
        public bool IsSended { get { return sended.Count >= addresses.Count; } }

        public static MailAddress FromString(string list)
        {
            MailAddress a = new MailAddress();
            // Example: " a; ;b " gives the entries "a" and "b", as blank pieces are dropped and
            // spaces trimmed; a null string fails on the Split call.
            foreach (string s in list.Split(';'))
                if (s.Trim() != "") a.addresses.Add(s.Trim());
            return a;
        }

        public void Sended(string address)
        {
            // Matching is exact and case-sensitive, since List<string>.Contains uses ordinary
            // string equality, so "A" does not mark "a".
            if (addresses.Contains(address) && !sended.Contains(address)) sended.Add(address);
        }

        public IEnumerator GetEnumerator()
        {
            return addresses.GetEnumerator();
        }

        public override string ToString()
        {
            // Joins with ';' and no spaces, so FromString("a; b").ToString() gives "a;b".
            return string.Join(";", addresses.ToArray());
        }
    }
}
