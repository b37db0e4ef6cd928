/*
 * Holds one HTTP request as data: the HttpQueryQueue it belongs to, a URI, a method string and an
 * argument array. All four are set in the constructor and exposed through getter-only properties;
 * the args array is returned as the same reference that was passed in.
 */
using System;
using System.Collections.Generic;

namespace Weldatix.Net.Internet.HTTP
{
    public class HttpQuery
    {
        HttpQueryQueue queue;
        string uri, method;
        object[] args;

        public HttpQueryQueue Queue
        {
            get
            {
                return queue;
            }
        }
        public string Uri
        {
            get
            {
                return uri;
            }
        }
        public string Method
        {
            get
            {
                return method;
            }
        }
        public object[] Args
        {
            get
            {
                return args;
            }
        }
        public HttpQuery(HttpQueryQueue queue, string uri, string method, object[] args)
        {
            this.queue = queue;
            this.uri = uri;
            this.method = method;
            this.args = args;
        }
    }
}
