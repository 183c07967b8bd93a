/*
 * Represents a networked printing device reached over HTTP(S). The class holds an
 * IHttpCommunication transport and forwards GET/POST/PUT/DELETE requests and raw socket data to
 * it. It also scrapes identity data and the MAC address out of HTML pages the device serves. Each
 * request method takes the shared writer lock, copies the stored device password into the request,
 * and sends it; if the result is response code "904" or a socket error, it calls TryConnect and
 * retries once. Identity properties are filled lazily by GetProductConfigInfo when their field is
 * still null. HttpCommunication must be assigned before almost any other member is used, because
 * they dereference it directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.DeviceSettings;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.HPTools.LogTools;

namespace Com.HP.App.Device
{
    public class HPWSDevice : IHPDevice
    {
        private readonly ILogger m_logger;


        //Make sure to acquire reader/writer lock when touching any of the shared data
        private ReaderWriterLock m_deviceReaderWriterLock;
        /// <summary>
        /// Passed to every AcquireWriterLock call in this class. When the wait exceeds it,
        /// ReaderWriterLock throws ApplicationException, which each locked member catches and turns
        /// into a log entry or a "904" result.
        /// </summary>
        private readonly int m_deviceReaderWriterLockTimeout = 180000; // 3 minutes

        /// <summary>
        /// Assigned only through the HttpCommunication setter, which also forces its TcpPort to 80.
        /// Read by nearly every property and request method without a null check.
        /// </summary>
        private IHttpCommunication m_httpCommunication;
        /// <summary>
        /// GetProductConfigInfo writes this field, m_makeAndModel and
        /// m_makeAndModelFirmwareDownload in one assignment, all from the same product-name text.
        /// </summary>
        private string m_makeAndModelBase;
        private string m_makeAndModel;
        private string m_makeAndModelFirmwareDownload;
        private string m_serialNumber;
        private string m_productNumber;
        private string m_serviceId;
        /// <summary>
        /// Stays null until the configuration page yields a firmware datecode. It is then a date
        /// built from that code's first eight characters.
        /// </summary>
        private DateTime? m_fwRevision;
        /// <summary>
        /// Written under the writer lock by the DevicePassword setter and copied into outgoing
        /// requests by SetPassword.
        /// </summary>
        private string m_devicePassword;

        public enum SetType
        {
            New,
            Change,
            Remove
        };

        /// <summary>
        /// Each construction adds one more AcceptAllCertificatePolicy handler to the process-wide
        /// ServicePointManager callback. The handler affects every HTTPS connection made through
        /// ServicePointManager in the process, not just this device's.
        /// </summary>
        public HPWSDevice(ILogger logger)
        {
            m_logger = logger;
            m_deviceReaderWriterLock = new ReaderWriterLock();
            m_fwRevision = null;

            ServicePointManager.ServerCertificateValidationCallback +=
                        new RemoteCertificateValidationCallback(AcceptAllCertificatePolicy);
        }

        // "public interface properties"

        public DeviceDataModelType DataModelType
        {
            get
            {
                // Fixed for this class; no device query is made.
                return DeviceDataModelType.WsType;
            }
        }

        public IHttpCommunication HttpCommunication
        {
            // Private getter. Other members read the transport through it without taking the
            // reader/writer lock.
            private get { return m_httpCommunication; }
            set
            {
                // If the lock times out, the ApplicationException is caught and logged, and the
                // previous transport stays in place.
                try
                {
                    // Get a writer lock since we are assigning the object/
                    m_deviceReaderWriterLock.AcquireWriterLock(m_deviceReaderWriterLockTimeout);
                    m_httpCommunication = value;
                    // Overrides whatever port the assigned transport carried. The value must not
                    // be null: this line dereferences it, and only ApplicationException is caught.
                    m_httpCommunication.TcpPort = 80;
                }
                catch (ApplicationException)
                {
                    // The writer lock request timed out.
                    m_logger.LogError("HttpCommunication, Device ReaderWriterLock timed out", LogMessageType.Debugging);
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (m_deviceReaderWriterLock.IsWriterLockHeld)
                    {
                        m_deviceReaderWriterLock.ReleaseWriterLock();
                    }
                }

            }
        }

        /// <summary>
        /// Passed unchanged to each transport request call.
        /// </summary>
        public bool UseSecureConnection { get; set; }

        public bool SetExclusiveUSBLock(UInt64 usbDuration)
        {
            // No lock is taken; the call always reports success.
            return true;
        }

        public bool ReleaseExclusiveUSBLock()
        {
            // Nothing is released; the call always reports success.
            return true;
        }

        public bool IsNetworkConnected
        {
            get
            {
                // Every connection type other than Usb counts as networked, including types not
                // named here.
                var networkConnected = true;
                if (HttpCommunication.ConnectionType == DeviceConnectionType.Usb)
                {
                    networkConnected = false;
                }
                return networkConnected;
            }
        }

        public string PrinterFriendlyName
        {
            get
            {
                return HttpCommunication.PrintQueueFriendlyName;
            }
        }

        public string PrinterDriverName
        {
            get
            {
                return HttpCommunication.PrintQueueDriverName;
            }
        }

        public string PortName
        {
            get
            {
                return HttpCommunication.PortName;
            }
        }
        
        public string Address
        {
            get
            {
                string address = null;
                // Yields the first entry of the transport's address list, or null when the list is
                // null or empty. IsAddressIpv6 and every URL builder below call Contains or
                // concatenate on this value, so they need a non-empty list.
                if (HttpCommunication.AddressList != null && HttpCommunication.AddressList.Count > 0)
                {
                    address = HttpCommunication.AddressList[0];
                }
                return address;
            }
        }

        public string MacAddress
        {
            get
            {
                return HttpCommunication.MacAddress;
            }
        }

        /// <summary>
        /// Retrieves the MAC address from the device and stores it in a local variable of
        /// the communication object
        /// </summary>
        /// <returns>
        /// Whether or not the MAC address was retrieved successfully
        /// </returns>
        public bool StoreMacAddress()
        {
            // Only acts when the transport is an HttpWebCommunication with no MAC address stored
            // yet. It downloads jd_diag.htm over HTTPS from Address and parses it with
            // GetMacAddress. It returns false in every other case, including when a MAC address is
            // already stored.
            m_logger.LogInfo("Trying to retrieve device MAC address", LogMessageType.Informational);
            bool retVal = false;
            HttpWebCommunication webCommunication = HttpCommunication as HttpWebCommunication;
            if (webCommunication != null && String.IsNullOrEmpty(webCommunication.MacAddress))
            {
                try
                {
                    using WebClient webClient = new WebClient();
                    String requestURL = null;
                    if (IsAddressIpv6())
                    {
                        requestURL = "https://[" + Address + "]/jd_diag.htm";
                    }
                    else
                    {
                        requestURL = "https://" + Address + "/jd_diag.htm";
                    }
                    m_logger.LogInfo("requestURL: " + requestURL, LogMessageType.Debugging);
                    // Network, HTTP and certificate failures surface as exceptions here. The catch
                    // below logs them and the method returns false.
                    string downloadString = webClient.DownloadString(requestURL);
                    if (downloadString != null)
                    {
                        String macAddress = GetMacAddress(downloadString);
                        // A null or empty parse result leaves the transport's stored MAC address
                        // unchanged.
                        if (!String.IsNullOrEmpty(macAddress))
                        {
                            webCommunication.MacAddress = macAddress;
                            retVal = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    m_logger.LogError("web communication exception: " + e.Message, LogMessageType.Debugging);
                }
            }
            else
            {
                m_logger.LogInfo("Not a network-connected device, returning false", LogMessageType.Informational);
            }
            return retVal;
        }

        public string MakeAndModelBase
        {
            get
            {
                // The configuration page is fetched only while the field is null. If the page
                // lacks the product-name tag, every later read downloads it again. Download
                // exceptions are not caught and reach the caller.
                if (m_makeAndModelBase == null)
                {
                    GetProductConfigInfo();
                }
                return m_makeAndModelBase;
            }
        }

        public string MakeAndModel
        {
            get
            {
                // When the port name contains "DOT4", the print queue driver name is returned and
                // the device is not contacted.
                if (m_httpCommunication.PortName.Contains("DOT4"))
                {
                    return m_httpCommunication.PrintQueueDriverName;
                }
                else if (m_makeAndModel == null)
                {
                    GetProductConfigInfo();
                }

                return m_makeAndModel;
            }
        }

        public string MakeAndModelFirmwareDownload
        {
            get
            {
                if (m_makeAndModelFirmwareDownload == null)
                {
                    GetProductConfigInfo();
                }
                return m_makeAndModelFirmwareDownload;
            }
        }
        public string SerialNumber
        {
            get
            {
                // The serial number is parsed even when other tags are missing, so a page carrying
                // only the serial-number tag still fills this field.
                if (m_serialNumber == null)
                {
                    GetProductConfigInfo();
                }
                return m_serialNumber;
            }
        }

        public string ProductNumber
        {
            get
            {
                if (m_productNumber == null)
                {
                    GetProductConfigInfo();
                }
                return m_productNumber;
            }
        }

        public string ServiceID
        {
            get
            {
                if (m_serviceId == null)
                {
                    GetProductConfigInfo();
                }
                return m_serviceId;
            }
        }

        public DateTime? FwRevision
        {
            get
            {
                // For "DOT4" ports the current time is returned instead of a firmware date.
                if (m_httpCommunication.PortName.Contains("DOT4"))
                {
                    return DateTime.Now;
                }
                // Unlike the other identity getters, this one has no null check and downloads the
                // configuration page on every read. It returns null if the page has no datecode
                // tag.
                GetProductConfigInfo();
                return m_fwRevision;
            }
        }

        public DeviceState DeviceState
        {
            // Fixed value; the device is not queried.
            get { return DeviceState.Good; }
        }

#region IDevice Members

        public bool IsDeviceFWUpdateReady
        {
            // Fixed true for every instance; no query is made.
            get {
                // we will presume this device supports FW update because it was discovered via EWS Device Service
                return true;
            }
        }

        public bool IsEPrintCapable
        {
            get
            {
                 // Fixed true for every instance.
                 return true;
            }
        }

        public string ePrintOptInUrl
        {
            get
            {
                // Downloads tab_info.hpx as XML and looks among the root's direct children for an
                // element whose id attribute is "HPWebServices". It returns that element's TabLink
                // text. It returns null when no such element exists, when TabLink is absent, or on
                // any download or XML parse exception.
                string requestUrl = null;
                if (IsAddressIpv6())
                {
                    requestUrl = "https://[" + Address + "]/hp/device/tab_info.hpx";
                }
                else
                {
                    requestUrl = "https://" + Address + "/hp/device/tab_info.hpx";
                }
                m_logger.LogInfo("requestUrl: " + requestUrl, LogMessageType.Debugging);
                try
                {
                    using WebClient webClient = new WebClient();
                    using XmlReader r = XmlReader.Create(new StringReader(webClient.DownloadString(requestUrl)));
                    XElement x = XElement.Load(r);

                    foreach (XElement e in x.Elements())
                    {
                        if (e.HasAttributes)
                        {
                            var idAttr = (string)e.Attribute("id");
                            if (idAttr != null && idAttr.Equals("HPWebServices"))
                            {
                                // The explicit string conversion of a missing XElement yields null
                                // rather than throwing, so an element without TabLink returns
                                // null.
                                return (string)e.Element("TabLink");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    m_logger.LogError("ePrintOptInUrl, Could not retrieve data from " + requestUrl + ", " + e.Message,
                        LogMessageType.Debugging);
                }
                return null;
            }
        }

        public string DevicePassword
        {
            // Private getter, read only by SetPassword.
            private get { return m_devicePassword; }
            set
            {
                // On lock timeout the exception is logged and the previous password is kept.
                try
                {
                    // Get a writer lock since we are assigning the object/
                    m_deviceReaderWriterLock.AcquireWriterLock(m_deviceReaderWriterLockTimeout);
                    m_devicePassword = value;
                }
                catch (ApplicationException)
                {
                    // The writer lock request timed out.
                    m_logger.LogError("DevicePassword, Device ReaderWriterLock timed out", LogMessageType.Debugging);
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (m_deviceReaderWriterLock.IsWriterLockHeld)
                    {
                        m_deviceReaderWriterLock.ReleaseWriterLock();
                    }
                }
            }
        }

        public bool IsDevicePasswordSet
        {
            // Reports false whatever has been assigned to DevicePassword.
            get { return false; }
        }

        /// <summary>
        /// Not for WSXML
        /// </summary>
        /// <param name="passwd"></param>
        /// <returns></returns>
        public bool TryDevicePassword(string passwd)
        {
            // No request is sent and the password is not stored; the result is always false.
            return false;
        }

        public string PrinterID
        {
            get
            {
                // No identifier is provided for this device type.
                return null;
            }
        }

        public void EnableWSOptIn()
        {
            // Callers must expect this exception on every call.
            throw new NotImplementedException("Not currently implemented for WS* products, launch EWS instead");
        }

        public bool IsDirectPrintSupported
        {
            get
            {
                return false;
            }
        }

        public bool IsDirectPrintEnabled
        {
            get
            {
                // Always false; the setter below ignores the assigned value.
                return false;
            }
            set
            {
            }
        }

        public T GetDeviceData<T>() where T : IDeviceSettings
        {
            // Returns null for reference types and the zero value for value types. No device
            // request is made.
            return default(T);
        }

        /// <summary>
        /// Settings passed here are discarded.
        /// </summary>
        public void SetDeviceData(IDeviceSettings settings)
        {
        }

        /// <summary>
        /// No-op; no settings are sent to the device.
        /// </summary>
        public void ApplySettings()
        {
        }

        public HttpResponse HttpGetRequest(HttpRequest request)
        {
            // The writer lock serialises this call with every other locked member, so only one
            // device operation runs at a time per instance. Exceptions other than a lock timeout
            // propagate after the lock is released.
            try
            {
                // Get a writer lock since we are accessing a device
                m_deviceReaderWriterLock.AcquireWriterLock(m_deviceReaderWriterLockTimeout);
                SetPassword(request);
                HttpResponse response = HttpCommunication.HttpGetRequest(request, UseSecureConnection);
                // Only code "904" triggers reconnection. The retry runs at most once, and its
                // response is returned whatever its code.
                if (response.ResponseCode.Equals("904"))
                {
                    // TryConnect runs while this thread still holds the writer lock. It either
                    // rediscovers the device through the transport or switches the transport to
                    // another address, and only on a true result is the request repeated.
                    if (TryConnect())
                    {
                        // try the request again
                        response = HttpCommunication.HttpGetRequest(request, UseSecureConnection);
                    }
                }
                return response;
            }
            catch (ApplicationException)
            {
                // The writer lock request timed out.
                m_logger.LogError("HttpGetRequest(), Device ReaderWriterLock timed out", LogMessageType.Debugging);
                // A lock timeout returns the same "904" code that triggers reconnection above, so
                // callers cannot tell the two cases apart by code.
                return new HttpResponse("904");
            }
            finally
            {
                // Ensure that the lock is released.
                if (m_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    m_deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
        }

        public void SendRawDataToDevice(byte[] data, int tcpPort)
        {
            try
            {
                // Get a writer lock since we are accessing a device
                m_deviceReaderWriterLock.AcquireWriterLock(m_deviceReaderWriterLockTimeout);
                // Networked devices get a new TCP connection to Address on the given port. Any
                // other device goes to SendDataUsingUsbConnection, which writes nothing.
                if (IsNetworkConnected)
                {
                    try
                    {
                        SendDataUsingTcpClient(data, tcpPort);
                    }
                    catch (SocketException se)
                    {
                        // A connection or write SocketException leads to one reconnection attempt
                        // and at most one resend. If TryConnect fails, the original exception is
                        // rethrown.
                        if (TryConnect())
                        {
                            SendDataUsingTcpClient(data, tcpPort);
                        }
                        else
                        {
                            throw se;
                        }
                    }
                }
                else
                {
                    SendDataUsingUsbConnection(data);
                }
            }
            catch (ApplicationException)
            {
                // The writer lock request timed out.
                m_logger.LogError("SendRawDataToDevice(), Device ReaderWriterLock timed out", LogMessageType.Debugging);
                // Unlike the HTTP methods, a lock timeout here is reported by throwing, wrapping a
                // "904" response.
                throw new HttpCommunicationException(new HttpResponse("904"));
            }
            finally
            {
                // Ensure that the lock is released.
                if (m_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    m_deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
        }

        public List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests)
        {
            try
            {
                // Get a writer lock since we are accessing a device
                m_deviceReaderWriterLock.AcquireWriterLock(m_deviceReaderWriterLockTimeout);
                // Every request in the batch gets the device password unless it already carries
                // its own.
                requests.ForEach(request =>
                {
                    SetPassword(request);
                });
                List<HttpResponse> responses = HttpCommunication.MultipleHttpGetRequests(requests, UseSecureConnection);
                // Reconnection and the whole-batch retry happen only when exactly one response
                // came back and its code is "904". With two or more responses, "904" entries are
                // returned unchanged. A null list is returned as is.
                if (responses != null && responses.Count == 1)
                {
                    if (responses[0].ResponseCode.Equals("904"))
                    {
                        if (TryConnect())
                        {
                            // try the request again
                            responses = HttpCommunication.MultipleHttpGetRequests(requests,
                                UseSecureConnection);
                        }
                    }
                }
                return responses;
            }
            catch (ApplicationException)
            {
                // The writer lock request timed out.
                m_logger.LogError("MultipleHttpGetRequests(), Device ReaderWriterLock timed out", LogMessageType.Debugging);

                // A lock timeout yields a one-element list holding "904", mirroring the
                // single-request methods.
                List<HttpResponse> responses = new List<HttpResponse>();
                responses.Add(new HttpResponse("904"));
                return responses;
            }
            finally
            {
                // Ensure that the lock is released.
                if (m_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    m_deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
        }

        public HttpResponse HttpPostRequest(HttpRequest request)
        {
            // Same lock, password, "904"-retry-once and timeout rules as HttpGetRequest, using the
            // transport's POST call.
            try
            {
                // Get a writer lock since we are accessing a device
                m_deviceReaderWriterLock.AcquireWriterLock(m_deviceReaderWriterLockTimeout);
                SetPassword(request);
                HttpResponse response = HttpCommunication.HttpPostRequest(request, UseSecureConnection);
                if (response.ResponseCode.Equals("904"))
                {
                    if (TryConnect())
                    {
                        // try the request again
                        response = HttpCommunication.HttpPostRequest(request, UseSecureConnection);
                    }
                }
                return response;
            }
            catch (ApplicationException)
            {
                // The writer lock request timed out.
                m_logger.LogError("HttpPostRequest(), Device ReaderWriterLock timed out", LogMessageType.Debugging);
                return new HttpResponse("904");
            }
            finally
            {
                // Ensure that the lock is released.
                if (m_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    m_deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
        }

        public HttpResponse HttpPutRequest(HttpRequest request)
        {
            // Same lock, password, "904"-retry-once and timeout rules as HttpGetRequest, using the
            // transport's PUT call.
            try
            {
                // Get a writer lock since we are accessing a device
                m_deviceReaderWriterLock.AcquireWriterLock(m_deviceReaderWriterLockTimeout);
                SetPassword(request);
                HttpResponse response = HttpCommunication.HttpPutRequest(request, UseSecureConnection);
                if (response.ResponseCode.Equals("904"))
                {
                    if (TryConnect())
                    {
                        // try the request again
                        response = HttpCommunication.HttpPutRequest(request, UseSecureConnection);
                    }
                }
                return response;
            }
            catch (ApplicationException)
            {
                // The writer lock request timed out.
                m_logger.LogError("HttpPutRequest(), Device ReaderWriterLock timed out", LogMessageType.Debugging);
                return new HttpResponse("904");
            }
            finally
            {
                // Ensure that the lock is released.
                if (m_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    m_deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
        }

        public HttpResponse HttpDeleteRequest(HttpRequest request)
        {
            // Same lock, password, "904"-retry-once and timeout rules as HttpGetRequest, using the
            // transport's DELETE call.
            try
            {
                // Get a writer lock since we are accessing a device
                m_deviceReaderWriterLock.AcquireWriterLock(m_deviceReaderWriterLockTimeout);
                SetPassword(request);
                HttpResponse response = HttpCommunication.HttpDeleteRequest(request, UseSecureConnection);
                if (response.ResponseCode.Equals("904"))
                {
                    if (TryConnect())
                    {
                        // try the request again
                        response = HttpCommunication.HttpDeleteRequest(request, UseSecureConnection);
                    }
                }
                return response;
            }
            catch (ApplicationException)
            {
                // The writer lock request timed out.
                m_logger.LogError("HttpDeleteRequest(), Device ReaderWriterLock timed out", LogMessageType.Debugging);
                return new HttpResponse("904");
            }
            finally
            {
                // Ensure that the lock is released.
                if (m_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    m_deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
        }

        private bool IsAddressIpv6()
        {
            if (Address.Contains(":"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method tries to re-acquire the IP address if it has changed. If it has, it will update the IP address
        /// and MAC address in the local device object.
        /// </summary>
        /// <returns> TRUE if IP address successfully re-acquired </returns>
        private bool TryConnect()
        {
            // Two paths. With a stored MAC address, it delegates to the transport's DiscoverDevice
            // and returns that result. Without one, it walks the address list, setting each
            // address that differs from the transport's current one as the transport address and
            // requesting jd_diag.htm to read a MAC address. A non-web transport returns false at
            // once.
            bool retVal = false;

            HttpWebCommunication webCommunication = HttpCommunication as HttpWebCommunication;
            if (webCommunication != null)
            {
                // First check to see if this device object has a MAC address
                if (webCommunication.MacAddress == null)
                {
                    m_logger.LogInfo("MAC address does not exist in local device object, need to request it from device", LogMessageType.Debugging);
                    // Try all of the addresses - hopefully the MAC address matches this device object
                    if (webCommunication.AddressList != null && webCommunication.AddressList.Count > 0)
                    {
                        foreach (String address in webCommunication.AddressList)
                        {
                            // The current address is skipped, so a list holding only that address
                            // makes no request and returns false.
                            if (!address.Equals(webCommunication.Address))
                            {
                                m_logger.LogInfo("Attempting to use address: " + address, LogMessageType.Debugging);
                                webCommunication.Address = address;
                                try
                                {
                                    using WebClient webClient = new WebClient();
                                    String requestURL = null;
                                    if (IsAddressIpv6())
                                    {
                                        requestURL = "https://[" + Address + "]/jd_diag.htm";
                                    }
                                    else
                                    {
                                        requestURL = "https://" + Address + "/jd_diag.htm";
                                    }
                                    m_logger.LogInfo("requestUrl: " + requestURL, LogMessageType.Debugging);

                                    string downloadString = webClient.DownloadString(requestURL);
                                    // Only a null check is made here, unlike StoreMacAddress's
                                    // empty check, so an empty parse result is still stored.
                                    if (downloadString != null)
                                    {
                                        String macAddress = GetMacAddress(downloadString);
                                        if (macAddress != null)
                                        {
                                            m_logger.LogInfo("macAddress, " + macAddress + ", retrieved for address: " + address, LogMessageType.Debugging);
                                            webCommunication.MacAddress = macAddress;
                                            retVal = true;
                                        }
                                        else
                                        {
                                            m_logger.LogError("Could not retrieve MAC address from /jd_diag.htm page with address: " + address, LogMessageType.Debugging);
                                        }
                                    }
                                    m_logger.LogError("Could not retrieve /jd_diag.htm page with address: " + address, LogMessageType.Debugging);
                                    // The loop ends after the first address whose page downloads
                                    // without throwing, whether or not a MAC address was found.
                                    // Later addresses are tried only after a WebException. Other
                                    // exception types leave TryConnect and reach the calling
                                    // request method.
                                    break;
                                }
                                catch (WebException e)
                                {
                                    m_logger.LogError("WebException using address: " + address + ", " + e.Message, LogMessageType.Debugging);
                                }
                            }
                        }
                    }
                    else
                    {
                        m_logger.LogError("No address(es) to use to attempt connection", LogMessageType.Debugging);
                    }
                }
                else
                {
                    m_logger.LogInfo("MAC address (" + webCommunication.MacAddress + ") valid, attempting to re-discover device", LogMessageType.Debugging);
                    retVal = webCommunication.DiscoverDevice();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Downloads the configuration page over HTTPS and, for each known tag, takes the text
        /// between the first occurrence of its opening marker and the next "&lt;/strong&gt;". No
        /// lock is taken while fields are written, and download exceptions propagate to the
        /// property getter that called this method.
        /// </summary>
        private void GetProductConfigInfo()
        {
            using WebClient webClient = new WebClient();
            String requestURL = null;
            if (IsAddressIpv6())
            {
                requestURL = "https://[" + Address + "]/hp/device/InternalPages/Index?id=ConfigurationPage";
            }
            else
            {
                requestURL = "https://" + Address + "/hp/device/InternalPages/Index?id=ConfigurationPage";
            }
            m_logger.LogInfo("requestURL: " + requestURL, LogMessageType.Debugging);
            string responseString = webClient.DownloadString(requestURL);
            // Each marker must match the page byte for byte, including the quotes and the space
            // before id; any difference leaves the field unset.
            const string serialNumberKeyword = "<strong id=\"SerialNumber\">";
            const string serviceIdKeyword = "<strong id=\"ServiceID\">";
            const string modelNumberKeyword = "<strong id=\"ModelNumber\">";
            const string fwRevisionKeyword = "<strong id=\"FirmwareDatecode\">";
            const string productNameKeyword = "<strong id=\"ProductName\">";
            const string closingElement = "</strong>";

            if (!String.IsNullOrEmpty(responseString))
            {
                int indexFirmwareDatecodeTagStart = responseString.IndexOf(fwRevisionKeyword);
                if (indexFirmwareDatecodeTagStart != -1)
                {
                    string trimResponseString = responseString.Substring(indexFirmwareDatecodeTagStart + fwRevisionKeyword.Length);
                    int indexFirmwareDatecodeTagEnd = trimResponseString.IndexOf(closingElement);
                    if (indexFirmwareDatecodeTagEnd != -1)
                    {
                        string finalString = trimResponseString.Substring(0, indexFirmwareDatecodeTagEnd);
                        // The datecode is read as yyyyMMdd, so "20150312" gives 12 March 2015.
                        // Text shorter than eight characters or non-numeric digits throws an
                        // uncaught exception from Substring or int.Parse.
                        int year = int.Parse(finalString.Substring(0, 4));
                        int month = int.Parse(finalString.Substring(4, 2));
                        int day = int.Parse(finalString.Substring(6, 2));
                        m_fwRevision = new DateTime(year, month, day);
                        m_logger.LogInfo("FW Revision: " + m_fwRevision.ToString(), LogMessageType.Debugging);
                    }
                    else
                    {
                        m_logger.LogInfo("No FW Revision", LogMessageType.Debugging);
                    }
                }

                int indexProductNameTagStart = responseString.IndexOf(productNameKeyword);
                if (indexProductNameTagStart != -1)
                {
                    string trimResponseString = responseString.Substring(indexProductNameTagStart + productNameKeyword.Length);
                    int indexProductNameTagEnd = trimResponseString.IndexOf(closingElement);
                    if (indexProductNameTagEnd != -1)
                    {
                        // One product-name value feeds all three make-and-model fields, so they
                        // always hold the same text after a successful parse.
                        m_makeAndModel = m_makeAndModelBase = m_makeAndModelFirmwareDownload = trimResponseString.Substring(0, indexProductNameTagEnd);
                        m_logger.LogInfo("Product Name: " + m_makeAndModel, LogMessageType.Debugging);
                    }
                    else
                    {
                        m_logger.LogInfo("No Product Name", LogMessageType.Debugging);
                    }
                }

                int indexModelNumberTagStart = responseString.IndexOf(modelNumberKeyword);
                if (indexModelNumberTagStart != -1)
                {
                    string trimResponseString = responseString.Substring(indexModelNumberTagStart + modelNumberKeyword.Length);
                    int indexModelNumberTagEnd = trimResponseString.IndexOf(closingElement);
                    if (indexModelNumberTagEnd != -1)
                    {
                        m_productNumber = trimResponseString.Substring(0, indexModelNumberTagEnd);
                        m_logger.LogInfo("Model Number: " + m_productNumber, LogMessageType.Debugging);
                    }
                    else
                    {
                        m_logger.LogInfo("No Model Number", LogMessageType.Debugging);
                    }
                }

                int indexServiceIDTagStart = responseString.IndexOf(serviceIdKeyword);
                if (indexServiceIDTagStart != -1)
                {
                    string trimResponseString = responseString.Substring(indexServiceIDTagStart + serviceIdKeyword.Length);
                    int indexServiceIDTagEnd = trimResponseString.IndexOf(closingElement);
                    if (indexServiceIDTagEnd != -1)
                    {
                        m_serviceId = trimResponseString.Substring(0, indexServiceIDTagEnd);
                        m_logger.LogInfo("Service ID: " + m_serviceId, LogMessageType.Debugging);
                    }
                    else
                    {
                        m_logger.LogInfo("No Service ID", LogMessageType.Debugging);
                    }
                }
            }

            // This block sits outside the empty-response check. On an empty string IndexOf returns
            // -1 and nothing is set.
            int indexSerialNumberTagStart = responseString.IndexOf(serialNumberKeyword);
            if (indexSerialNumberTagStart != -1)
            {
                string trimResponseString = responseString.Substring(indexSerialNumberTagStart + serialNumberKeyword.Length);
                int indexSerialNumberTagEnd = trimResponseString.IndexOf(closingElement);
                if (indexSerialNumberTagEnd != -1)
                {
                    m_serialNumber = trimResponseString.Substring(0, indexSerialNumberTagEnd);
                    m_logger.LogInfo("Serial Number: " + m_serialNumber, LogMessageType.Debugging);
                }
                else
                {
                    m_logger.LogInfo("No Serial Number", LogMessageType.Debugging);
                }
            }
        }

        private static bool AcceptAllCertificatePolicy(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts every server certificate whatever SslPolicyErrors reports, so the HTTPS
            // downloads in this class complete even when the device certificate fails validation.
            return true;
        }

        private void SetPassword(HttpRequest request)
        {
            // A password already placed on the request takes precedence; only requests without one
            // receive the device password.
            if (!request.PasswordSet)
            {
                // Normal case that the request objects do not contain the password.  use the one in the device object
                request.Password = this.DevicePassword;
            }
        }

        private void SendDataUsingTcpClient(byte[] data, int tcpPort)
        {
            // The TcpClient constructor connects immediately to the first address in the list, so
            // an unreachable host throws SocketException here. The using blocks close the stream
            // and the connection after the single write.
            using (TcpClient client = new TcpClient(Address, tcpPort))
            {
                using (NetworkStream stream = client.GetStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Empty; data routed here is not sent anywhere.
        /// </summary>
        private void SendDataUsingUsbConnection(byte[] data)
        {
        }

        internal static String GetMacAddress(string networkStatsHtmlPage)
        {
            // Finds "Hardware Address:", then the first "<td >" cell after it (exactly with one
            // space), and returns that cell's trimmed text. For example, "Hardware
            // Address:</td><td > 00:11:22:33:44:55 </td>" yields "00:11:22:33:44:55". It returns
            // null when any of the three markers is missing.
            var tag = "Hardware Address:";
            int indexTagStart = networkStatsHtmlPage.IndexOf(tag);
            if (indexTagStart != -1)
            {
                string trimResponseString = networkStatsHtmlPage.Substring(indexTagStart);
                int indexCellStart = trimResponseString.IndexOf("<td >");
                if (indexCellStart != -1)
                {
                    //The meat of the info is within the specified tag
                    string content = trimResponseString.Substring(indexCellStart + "<td >".Length);

                    //Trim off the end tag
                    int indexCellEnd = content.IndexOf("</td>");
                    if (indexCellEnd != -1)
                    {
                        String macAddress = content.Substring(0, indexCellEnd);
                        //Strip the extra spaces off the string
                        macAddress = macAddress.Trim();
                        return macAddress;
                    }
                }
            }
            return null;
        }
#endregion
    }
}
