/*
 * Contract for one printer as the app uses it. It covers connection and queue facts, identity and
 * capability values, password handling, typed settings read and written through IDeviceSettings,
 * HTTP requests, and raw bytes sent to a TCP port. The transport is handed in through the
 * write-only HttpCommunication, and the other members are then used against it.
 */
using System;
using System.Collections.Generic;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.DeviceSettings;
using Com.HP.App.Device.HPHTTPProxy;

namespace Com.HP.App.Device
{
    public interface IHPDevice
    {
        DeviceDataModelType DataModelType { get; }

        /// <summary>
        /// Write-only: the transport is attached here and is seen only through the device's own
        /// properties.
        /// </summary>
        IHttpCommunication HttpCommunication { set; }

        bool UseSecureConnection { get; set; }

        bool SetExclusiveUSBLock(UInt64 usbDuration);

        bool ReleaseExclusiveUSBLock();

        bool IsNetworkConnected { get; }

        string PrinterFriendlyName { get; }

        string PrinterDriverName { get; }

        string PortName { get; }

        string Address { get; }

        string MacAddress { get; }

        bool StoreMacAddress();

        string MakeAndModelBase { get; }

        string MakeAndModel { get; }

        string MakeAndModelFirmwareDownload { get; }

        string SerialNumber { get; }

        string ProductNumber { get; }

        string ServiceID { get; }

        /// <summary>
        /// Nullable, so callers must handle a missing firmware date.
        /// </summary>
        DateTime? FwRevision { get; }

        DeviceState DeviceState { get; }

        bool IsDeviceFWUpdateReady { get; }

        bool IsEPrintCapable { get; }

        string ePrintOptInUrl { get; }

        string DevicePassword { set; }

        bool IsDevicePasswordSet { get; }

        bool TryDevicePassword(string passwd);

        string PrinterID { get; }

        void EnableWSOptIn();

        bool IsDirectPrintSupported { get; }

        bool IsDirectPrintEnabled { get; set; }

        T GetDeviceData<T>() where T : IDeviceSettings;

        void SetDeviceData(IDeviceSettings settings);

        void ApplySettings();

        /// <summary>
        /// Unlike the IHttpCommunication methods, these request methods take no secure flag.
        /// </summary>
        HttpResponse HttpGetRequest(HttpRequest request);

        HttpResponse HttpPostRequest(HttpRequest request);

        HttpResponse HttpPutRequest(HttpRequest request);

        HttpResponse HttpDeleteRequest(HttpRequest request);

        List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests);

        void SendRawDataToDevice(byte[] data, int tcpPort);
    }
}
