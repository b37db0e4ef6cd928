namespace Weldatix.Net.Internet.Client
{
    public delegate string MailClientAccountHandler(object sender);
    public delegate void MailClientEMailHandler(object sender, Weldatix.Net.Internet.Mail.EMail email);
}
