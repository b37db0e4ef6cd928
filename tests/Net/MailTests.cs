using Weldatix.Net.Internet.Client;
using Weldatix.Net.Internet.Mail;
using Weldatix.Net.Internet.Messages;
using Xunit;

namespace Weldatix.Tests.Net
{
    [Collection("Net")]
    public class MailTests : NetTestBase
    {
        [Fact]
        public void MailFromOneClientReachesAnotherThroughMailServer()
        {
            EMail mail = new EMail();
            mail.From = MailAddress.FromString("anna");
            mail.To = MailAddress.FromString("bruno");
            mail.Object = "hello";
            mail.Attach(new StringArrayMessage(new[] { "attached" }));
            Client.SendMessage(new EMailMessage(mail), null);

            MessageClient bruno = NewClient();
            EMail got = null;
            bruno.MailClient.Account += sender => "bruno";
            bruno.MailClient.Received += (sender, email) => got = email;
            try
            {
                Assert.True(WaitFor(() => got != null));
                Assert.Equal("anna", got.From.ToString());
                Assert.Equal("hello", got.Object);
                Assert.Equal("attached", ((StringArrayMessage)got.GetAttach(0)).Message[0]);
                // the receipt is confirmed: the server drops the delivered mail
                Assert.True(WaitFor(() => { bool sent = false; return !Server.MailServer.FindOnMessages((m, u) => true, null, ref sent); }));
            }
            finally { bruno.Dispose(); }
        }
    }
}
