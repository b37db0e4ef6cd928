namespace Weldatix.Net.Internet.HTTP
{
    /// <summary>
    /// Client di query HTTP usato dagli operator (MessageOperator.AddHttpQuery), che le mandano una
    /// alla volta.
    /// </summary>
    public class HttpQueryQueue : HttpQueryClient
    {
        public HttpQueryQueue(ServerSelector serverSelector, int timeOut, int maxErrorNumber, string password)
            : base(serverSelector, timeOut, maxErrorNumber, password)
        {
        }

        public HttpQueryQueue(string hostName, int timeOut, int maxErrorNumber, string password)
            : base(hostName, timeOut, maxErrorNumber, password)
        {
        }
    }
}
