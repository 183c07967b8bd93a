/*
 * An exception whose message carries the failed response's code, e.g. "HTTP communication failed,
 * response code 404".
 */
using System;
using Com.HP.App.Device.HPHTTPProxy;

namespace Com.HP.App.Device.Communication
{
    public class HttpCommunicationException : Exception
    {
        public HttpCommunicationException(HttpResponse response)
            : base("HTTP communication failed, response code " + response.ResponseCode)
        {
        }
    }
}
