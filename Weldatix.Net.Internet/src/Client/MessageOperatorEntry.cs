/*
 * Plain data holder for one operator entry: each constructor sets Type and fills only its matching
 * fields (nothing for Bulk, Message for a NetMessage, both paths for a caller-given type,
 * httpQuery for HttpQuery), leaving the rest null.
 */
using System;
using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet.HTTP;

namespace Weldatix.Net.Internet.Client
{
    public class MessageOperatorEntry
    {
        #region Fields
        public MessageOperatorEntryType Type;
        public NetMessage Message;
        public HttpQuery httpQuery;
        public string LocalFilePath;
        public string RemoteFilePath;
        #endregion

        #region Costructors
        public MessageOperatorEntry()
        {
            Type = MessageOperatorEntryType.Bulk;
        }
        public MessageOperatorEntry(NetMessage Message)
        {
            Type = MessageOperatorEntryType.Message;
            this.Message = Message;
        }
        /// <summary>
        /// The type is taken as given and not checked against the path fields.
        /// </summary>
        public MessageOperatorEntry(MessageOperatorEntryType type, string LocalFilePath, string RemoteFilePath)
        {
            Type = type;
            
            this.LocalFilePath = LocalFilePath;
            this.RemoteFilePath = RemoteFilePath;
        }
        public MessageOperatorEntry(HttpQuery httpQuery)
        {
            Type = MessageOperatorEntryType.HttpQuery;
            this.httpQuery = httpQuery;
        }
        #endregion
    }
}
