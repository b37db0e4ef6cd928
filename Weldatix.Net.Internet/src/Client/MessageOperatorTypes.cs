/*
 * Declares the lifecycle states of a message operator and the kinds of entries it handles, from
 * plain messages to HTTP queries.
 */
using log4net;

namespace Weldatix.Net.Internet.Client
{
    #region Enums
    public enum MessageOperatorState
    {
        Init,
        Running,
        Done,
        Error,
        Aborted
    }

    public enum MessageOperatorEntryType
    {
        Message,
        Download,
        Upload,
        Bulk,
        HttpQuery
    }

    #endregion
}
