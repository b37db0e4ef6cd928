using System;
using System.Collections;
using Weldatix.Net.Internet.Mail;

namespace Weldatix.Net.Internet.Server
{
    /// <summary>Mail in attesa nel MailServer, con l'ora di arrivo.</summary>
    public class MailServerMessageEntry
    {
        public EMail mail;
        public DateTime insertTime;

        public MailServerMessageEntry(EMail mail)
        {
            this.mail = mail;
            insertTime = DateTime.Now;
        }
    }

    /// <summary>Mail in attesa per un indirizzo.</summary>
    public class MailServerAddressEntry
    {
        private string address;
        private ArrayList emailList = new ArrayList();

        public ArrayList EMailList { get { return emailList; } }

        public MailServerAddressEntry(string address)
        {
            this.address = address;
        }
    }
}
