using Weldatix.Net.Internet.Mail;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Client
{
    public delegate string MailClientAccountHandler(object sender);
    public delegate void MailClientEMailHandler(object sender, Weldatix.Net.Internet.Mail.EMail email);

    /// <summary>
    /// Client mail: ad ogni Tick, se non c'e' uno scambio in corso, chiede al server le mail
    /// dell'indirizzo dato da Account; le mail arrivate sono notificate con Received e, alla fine,
    /// confermate al server (EMailDoneNotify).
    /// </summary>
    public class MailClient
    {
        private MessageClient messageClient;
        private bool isSending = false;
        private string address = null;
        private int receivedCount = 0;

        public event MailClientAccountHandler Account;
        public event MailClientEMailHandler Received;

        public bool IsSending { get { return isSending; } }

        public MailClient(MessageClient messageClient)
        {
            this.messageClient = messageClient;
        }

        public void Tick()
        {
            if (isSending || Account == null || messageClient.IP == null) return;
            address = Account(this);
            if (address == null || address == "") return;
            isSending = true;
            receivedCount = 0;
            messageClient.SendMessage(new SystemMessage(messageClient.SessionGUID, SystemMessageType.EMailReq, address), this);
        }

        public void OnReceive(EMail email)
        {
            receivedCount++;
            if (Received != null) Received(this, email);
        }

        /// <summary>Fine dell'invio delle mail dal server: true se bisogna confermarne la ricezione.</summary>
        public bool OnReceiveAll(MessageConnection conn)
        {
            if (receivedCount == 0 || address == null)
            {
                isSending = false;
                return false;
            }
            receivedCount = 0;
            isSending = true;
            conn.Send(new SystemMessage(messageClient.SessionGUID, SystemMessageType.EMailDoneNotify, address));
            return true;
        }

        public void OnEnd()
        {
            isSending = false;
        }

        public void RequestTimeout()
        {
            isSending = false;
        }
    }
}
