/*
 * Declares the callback a task collection raises, passing itself and the task concerned.
 */
using System.Net.Sockets;
using System.Xml.Serialization;
using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet.Server;
using log4net;

namespace Weldatix.Net.Internet.Client
{
    public delegate void MessageRequestTaskCollectionHandler(MessageRequestTaskCollection taskColl, MessageRequestTask task);
}
