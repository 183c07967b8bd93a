using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Com.HP.App.Device.HPHTTPProxy;

namespace Com.HP.App.Device.Communication
{
    /// <summary>
    /// Talks to a network device's embedded web server at the first of its known addresses
    /// </summary>
    public class HttpWebCommunication : IHttpCommunication
    {
        public HttpWebCommunication(List<string> addressList)
        {
            AddressList = addressList;
            PortName = String.Empty;
        }

        public int TcpPort { get; set; }

        public DeviceConnectionType ConnectionType
        {
            get { return DeviceConnectionType.Network; }
        }

        public string PortName { get; set; }

        public string PrintQueueFriendlyName { get; set; }

        public string PrintQueueDriverName { get; set; }

        public string MacAddress { get; set; }

        public List<string> AddressList { get; private set; }

        /// <summary>
        /// The current address, always the first of AddressList. Setting it puts it first in a reordered copy
        /// of the list, so that a loop over the old list goes on.
        /// </summary>
        public string Address
        {
            get { return AddressList[0]; }
            set
            {
                List<string> addressList = new List<string>(AddressList);
                addressList.Remove(value);
                addressList.Insert(0, value);
                AddressList = addressList;
            }
        }

        public HttpResponse HttpGetRequest(HttpRequest request, bool secure)
        {
            return SendRequest("GET", Address, request, secure);
        }

        public HttpResponse HttpPostRequest(HttpRequest request, bool secure)
        {
            return SendRequest("POST", Address, request, secure);
        }

        public HttpResponse HttpPutRequest(HttpRequest request, bool secure)
        {
            return SendRequest("PUT", Address, request, secure);
        }

        public HttpResponse HttpDeleteRequest(HttpRequest request, bool secure)
        {
            return SendRequest("DELETE", Address, request, secure);
        }

        /// <returns>
        /// The responses in order, or, when the device could not be reached, a list holding just that "904" response
        /// </returns>
        public List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests, bool secure)
        {
            List<HttpResponse> responses = new List<HttpResponse>();
            foreach (HttpRequest request in requests)
            {
                HttpResponse response = HttpGetRequest(request, secure);
                if (response.ResponseCode.Equals("904"))
                {
                    return new List<HttpResponse> { response };
                }
                responses.Add(response);
            }
            return responses;
        }

        /// <summary>
        /// Looks for the device with the stored MAC address at the other known addresses and makes it the current one
        /// </summary>
        /// <returns> TRUE if the device was found </returns>
        public bool DiscoverDevice()
        {
            foreach (String address in AddressList)
            {
                if (!address.Equals(Address))
                {
                    HttpResponse response = SendRequest("GET", address, new HttpRequest("/jd_diag.htm"), true);
                    if (response.ResponseCode.Equals("200") && MacAddress.Equals(HPWSDevice.GetMacAddress(response.Body)))
                    {
                        Address = address;
                        return true;
                    }
                }
            }
            return false;
        }

        private HttpResponse SendRequest(string method, string address, HttpRequest request, bool secure)
        {
            string host = address.Contains(":") ? "[" + address + "]" : address;
            string url = secure ? "https://" + host + request.Uri : "http://" + host + ":" + TcpPort + request.Uri;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = method;
            if (!String.IsNullOrEmpty(request.Password))
            {
                webRequest.Headers[HttpRequestHeader.Authorization] =
                    "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + request.Password));
            }
            try
            {
                if (request.Body != null && (method == "POST" || method == "PUT"))
                {
                    byte[] body = Encoding.UTF8.GetBytes(request.Body);
                    using (Stream stream = webRequest.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    return ReadResponse(webResponse);
                }
            }
            catch (WebException e)
            {
                if (e.Response == null)
                {
                    // no HTTP answer: the device could not be reached
                    return new HttpResponse("904");
                }
                using (HttpWebResponse webResponse = (HttpWebResponse)e.Response)
                {
                    return ReadResponse(webResponse);
                }
            }
        }

        private static HttpResponse ReadResponse(HttpWebResponse webResponse)
        {
            using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
            {
                return new HttpResponse(((int)webResponse.StatusCode).ToString(), reader.ReadToEnd());
            }
        }
    }
}
