using System.Net.Mail;
using Weldatix.Net.Internet.Server;

namespace Weldatix.Net.Internet.Mail
{
    public delegate NetMessage EMailAttachHandler(EMail email);
}
