/*
 * Transport contract for a device: connection type, port and queue names, a MAC address, the known
 * addresses, and GET, POST, PUT, DELETE and batched GET requests, each sent with or without the
 * secure flag per call.
 */
using System.Collections.Generic;
using Com.HP.App.Device.HPHTTPProxy;

namespace Com.HP.App.Device.Communication
{
    public interface IHttpCommunication
    {
        int TcpPort { get; set; }

        DeviceConnectionType ConnectionType { get; }

        string PortName { get; }

        string PrintQueueFriendlyName { get; }

        string PrintQueueDriverName { get; }

        string MacAddress { get; }

        List<string> AddressList { get; }

        HttpResponse HttpGetRequest(HttpRequest request, bool secure);

        HttpResponse HttpPostRequest(HttpRequest request, bool secure);

        HttpResponse HttpPutRequest(HttpRequest request, bool secure);

        HttpResponse HttpDeleteRequest(HttpRequest request, bool secure);

        List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests, bool secure);
    }
}
