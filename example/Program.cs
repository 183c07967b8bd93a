/*
 * Runs an HPWSDevice from the console against the addresses and optional password given as
 * arguments. The password pair is taken out of the argument list first, so only addresses reach
 * HttpWebCommunication, and the communication is attached to the device before any device property
 * is read. The program then prints the connection facts, a PUT, GET, POST, batch GET and DELETE
 * round trip, the identity values, a raw send and the fixed answers. ConsoleLogger shows whatever
 * the device logs along the way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Com.HP.App.Device;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.HPTools.LogTools;

namespace Example
{
    /// <summary>
    /// The caller's part: runs each job of the device once against the printer at the addresses on the command line
    /// (the first is current), e.g. "127.0.0.2 127.0.0.1 --password secret".
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prints each device log line to the console with its LogMessageType, and marks errors
        /// apart from info.
        /// </summary>
        private class ConsoleLogger : ILogger
        {
            public void LogInfo(string message, LogMessageType type)
            {
                Console.WriteLine("  [" + type + "] " + message);
            }

            public void LogError(string message, LogMessageType type)
            {
                Console.WriteLine("  [" + type + " error] " + message);
            }
        }

        public static void Main(string[] args)
        {
            List<string> addresses = new List<string>(args);
            int passwordIndex = addresses.IndexOf("--password");
            HPWSDevice device = new HPWSDevice(new ConsoleLogger());
            if (passwordIndex != -1)
            {
                device.DevicePassword = addresses[passwordIndex + 1];
                addresses.RemoveRange(passwordIndex, 2);
            }
            // The communication keeps this list instance as given; its first entry is the current
            // address, so at least one address is required.
            HttpWebCommunication communication = new HttpWebCommunication(addresses);
            communication.PortName = "IP_" + addresses[0];
            communication.PrintQueueFriendlyName = "Example queue";
            communication.PrintQueueDriverName = "Example driver";
            device.HttpCommunication = communication;

            Console.WriteLine("Connection: network " + device.IsNetworkConnected + ", address " + device.Address + ", port " + device.PortName
                + ", queue " + device.PrinterFriendlyName + ", driver " + device.PrinterDriverName + ", data model " + device.DataModelType);

            // the requests come first: when the first address answers nothing, the first of them finds the device again
            // and stores its MAC address, so StoreMacAddress below answers false then
            Console.WriteLine("PUT /example/note: " + device.HttpPutRequest(new HttpRequest("/example/note", "kept by the device")).ResponseCode);
            Console.WriteLine("Address now: " + device.Address);
            HttpResponse got = device.HttpGetRequest(new HttpRequest("/example/note"));
            Console.WriteLine("GET /example/note: " + got.ResponseCode + " " + got.Body);
            Console.WriteLine("POST /example/other: " + device.HttpPostRequest(new HttpRequest("/example/other", "posted")).ResponseCode);
            foreach (HttpResponse response in device.MultipleHttpGetRequests(
                new List<HttpRequest> { new HttpRequest("/example/note"), new HttpRequest("/example/other") }))
            {
                Console.WriteLine("MultipleHttpGetRequests: " + response.ResponseCode + " " + response.Body);
            }
            // Against the PrinterStandIn server, the GET after the DELETE answers 404, because the
            // path is no longer kept.
            Console.WriteLine("DELETE /example/note: " + device.HttpDeleteRequest(new HttpRequest("/example/note")).ResponseCode);
            Console.WriteLine("GET /example/note: " + device.HttpGetRequest(new HttpRequest("/example/note")).ResponseCode);

            Console.WriteLine("MakeAndModel: " + device.MakeAndModel + ", base: " + device.MakeAndModelBase
                + ", firmware download: " + device.MakeAndModelFirmwareDownload);
            Console.WriteLine("ProductNumber: " + device.ProductNumber + ", SerialNumber: " + device.SerialNumber
                + ", ServiceID: " + device.ServiceID + ", FwRevision: " + device.FwRevision);
            // The concatenation is evaluated left to right, so MacAddress is read after
            // StoreMacAddress has run.
            Console.WriteLine("StoreMacAddress: " + device.StoreMacAddress() + ", MacAddress: " + device.MacAddress);
            Console.WriteLine("ePrintOptInUrl: " + (device.ePrintOptInUrl ?? "null"));

            // The PrinterStandIn server listens on 9100 and prints the bytes it receives there.
            device.SendRawDataToDevice(Encoding.ASCII.GetBytes("raw data from the example"), 9100);
            Console.WriteLine("SendRawDataToDevice: sent to port 9100");

            Console.WriteLine("DeviceState " + device.DeviceState + ", FW update ready " + device.IsDeviceFWUpdateReady
                + ", ePrint capable " + device.IsEPrintCapable + ", password set " + device.IsDevicePasswordSet
                + ", TryDevicePassword " + device.TryDevicePassword("any") + ", PrinterID " + (device.PrinterID ?? "null")
                + ", direct print " + device.IsDirectPrintSupported + ", USB lock " + device.SetExclusiveUSBLock(1));
            // The tests expect EnableWSOptIn to throw NotImplementedException; catching it lets
            // Main end normally.
            try
            {
                device.EnableWSOptIn();
            }
            catch (NotImplementedException e)
            {
                Console.WriteLine("EnableWSOptIn: " + e.Message);
            }
        }
    }
}
