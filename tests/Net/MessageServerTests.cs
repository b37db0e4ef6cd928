using Weldatix.Net.Internet;
using Weldatix.Net.Internet.Client;
using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet.Server;
using Xunit;

namespace Weldatix.Tests.Net
{
    [Collection("Net")]
    public class MessageServerTests : NetTestBase
    {
        public MessageServerTests()
        {
            Server.LoginRequest += (MessageServer s, MessageConnection c, string login, string pwd, string mac, byte mode, out string user) =>
            {
                user = login;
                return pwd == "secret" ? LoginSessionResult.OK : LoginSessionResult.PasswordWrong;
            };
            // commands are answered with cmd+1 and the first argument echoed back
            Server.ReceiveCommand += (s, conn, cmd) => conn.Send(new CommandMessage(cmd, cmd.Cmd + 1, new[] { "echo " + cmd.Args[0] }));
            Server.ReceiveMessage += (s, conn, msg) =>
            {
                if (msg is StringArrayMessage) conn.Send(new StringArrayMessage((StringArrayMessage)msg, new[] { "got " + ((StringArrayMessage)msg).Message[0] }));
            };
        }

        private MessageRequest Send(MessageClient client, NetMessage msg)
        {
            MessageRequest done = null;
            client.MessageReceived += (c, req) => { if (req.StateObj == msg) done = req; };
            client.SendMessage(msg, msg);
            Assert.True(WaitFor(() => done != null));
            return done;
        }

        [Fact]
        public void LoginAcceptedThenCommandsAndMessagesBothWays()
        {
            Client.LoginRequest += (MessageClient c, ref string u, ref string p, ref byte m) => { u = "bob"; p = "secret"; };

            MessageRequest cmd = Send(Client, new CommandMessage(7, new[] { "hi" }));
            Assert.False(cmd.HaveError, cmd.ErrorDescription);
            CommandMessage answer = (CommandMessage)((MessageRequestQueryAnswer)cmd).Response;
            Assert.Equal(8, answer.Cmd);
            Assert.Equal("echo hi", answer.Args[0]);

            MessageRequest msg = Send(Client, new StringArrayMessage(new[] { "ping" }));
            Assert.Equal("got ping", ((StringArrayMessage)((MessageRequestQueryAnswer)msg).Response).Message[0]);
            msg = Send(Client, new StringArrayMessage(new[] { "città.txt" }));
            Assert.Equal("got città.txt", ((StringArrayMessage)((MessageRequestQueryAnswer)msg).Response).Message[0]);
            var sessions = Server.SessionManager.SessionRecordList(null);
            Assert.True(sessions.MoveNext());
            Assert.Equal("bob", ((SessionRecord)sessions.Current).session.User);
        }

        [Fact]
        public void LoginRefusedEndsTheRequestWithALoginError()
        {
            Client.LoginRequest += (MessageClient c, ref string u, ref string p, ref byte m) => { u = "bob"; p = "wrong"; };

            MessageRequest cmd = Send(Client, new CommandMessage(7, new[] { "hi" }));
            Assert.True(cmd.HaveError);
            Assert.Equal(ErrorMessageType.Login, cmd.ErrorType);
            Assert.Equal("Bad password", cmd.ErrorDescription);
            Assert.Equal(0, Server.SessionManager.Count);
        }
    }
}
