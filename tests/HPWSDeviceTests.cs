using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.HPTools.LogTools;
using Xunit;
using Xunit.Abstractions;

namespace Com.HP.App.Device.Tests
{
    public class HPWSDeviceTests : IClassFixture<PrinterStandInFixture>
    {
        // the stand-in's settings, stubs/PrinterStandIn/appsettings.json
        private const string MacAddress = "02:00:00:00:91:00";

        private readonly ITestOutputHelper m_output;

        public HPWSDeviceTests(ITestOutputHelper output)
        {
            m_output = output;
        }

        /// <summary>
        /// Sends the device's log lines to xUnit's per-test output and prefixes errors; the message
        /// type is dropped.
        /// </summary>
        private class OutputLogger : ILogger
        {
            private readonly ITestOutputHelper m_output;

            public OutputLogger(ITestOutputHelper output)
            {
                m_output = output;
            }

            public void LogInfo(string message, LogMessageType type)
            {
                m_output.WriteLine(message);
            }

            public void LogError(string message, LogMessageType type)
            {
                m_output.WriteLine("error: " + message);
            }
        }

        /// <summary>
        /// Every device made here carries the fixture's password. The server checks it as Basic
        /// credentials for "admin" on any path outside its fixed pages (configuration page,
        /// /jd_diag.htm, tab_info.hpx).
        /// </summary>
        private HPWSDevice Device(HttpWebCommunication communication)
        {
            HPWSDevice device = new HPWSDevice(new OutputLogger(m_output));
            device.HttpCommunication = communication;
            device.DevicePassword = PrinterStandInFixture.Password;
            return device;
        }

        /// <summary>
        /// Makes a communication over the given addresses, with the first one current and no port
        /// or queue names set; PortName stays empty.
        /// </summary>
        private HPWSDevice Device(params string[] addresses)
        {
            return Device(new HttpWebCommunication(new List<string>(addresses)));
        }

        [Fact]
        public void Identity_IsReadFromTheConfigurationPage()
        {
            HPWSDevice device = Device("127.0.0.1");

            Assert.Equal("Stand-in Printer 100", device.MakeAndModel);
            Assert.Equal("Stand-in Printer 100", device.MakeAndModelBase);
            Assert.Equal("Stand-in Printer 100", device.MakeAndModelFirmwareDownload);
            Assert.Equal("SN00000001", device.SerialNumber);
            Assert.Equal("SI100A", device.ProductNumber);
            Assert.Equal("20001", device.ServiceID);
            Assert.Equal(new DateTime(2026, 8, 1), device.FwRevision);
        }

        [Fact]
        public void Identity_OnADot4Port_IsTheDriverNameAndNow_WithoutANetworkRead()
        {
            // nothing listens on 127.0.0.2
            HttpWebCommunication communication = new HttpWebCommunication(new List<string> { "127.0.0.2" });
            // With this port name the test expects identity to come from PrintQueueDriverName,
            // even though nothing answers on 127.0.0.2.
            communication.PortName = "DOT4_001";
            communication.PrintQueueDriverName = "Queue driver";
            HPWSDevice device = Device(communication);

            Assert.Equal("Queue driver", device.MakeAndModel);
            // The value must fall within the last minute, which means it is produced at read time.
            Assert.InRange(device.FwRevision.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void StoreMacAddress_StoresTheDevicesMac_AndReadsNothingOnceOneIsStored()
        {
            HPWSDevice device = Device("127.0.0.1");

            // The first call is expected to store the server's HardwareAddress setting and return
            // true. The second returns false, because an address is already stored.
            Assert.True(device.StoreMacAddress());
            Assert.Equal(MacAddress, device.MacAddress);
            Assert.False(device.StoreMacAddress());
        }

        [Fact]
        public void ePrintOptInUrl_IsTheHPWebServicesTabLink()
        {
            // Matches the TabLink text of the HPWebServices tab in the server's tab_info.hpx XML.
            Assert.Equal("https://127.0.0.1/ews/eprint/optin", Device("127.0.0.1").ePrintOptInUrl);
        }

        [Fact]
        public void Requests_AreSentWithTheDevicePassword()
        {
            HPWSDevice device = Device("127.0.0.1");

            // The server stores each body under its path and answers 200 with an empty body.
            Assert.Equal("200", device.HttpPutRequest(new HttpRequest("/tests/put", "put body")).ResponseCode);
            Assert.Equal("200", device.HttpPostRequest(new HttpRequest("/tests/post", "post body")).ResponseCode);
            HttpResponse got = device.HttpGetRequest(new HttpRequest("/tests/put"));
            Assert.Equal("200", got.ResponseCode);
            Assert.Equal("put body", got.Body);
            List<HttpResponse> responses = device.MultipleHttpGetRequests(
                new List<HttpRequest> { new HttpRequest("/tests/put"), new HttpRequest("/tests/post") });
            // The batch must return the bodies in request order: the PUT body, then the POST body.
            Assert.Equal(new[] { "put body", "post body" }, responses.ConvertAll(response => response.Body));
            Assert.Equal("200", device.HttpDeleteRequest(new HttpRequest("/tests/put")).ResponseCode);
            // After the DELETE the server no longer holds the path, so the GET answers 404.
            Assert.Equal("404", device.HttpGetRequest(new HttpRequest("/tests/put")).ResponseCode);
        }

        [Fact]
        public void Request_KeepsItsOwnPasswordOverTheDevices()
        {
            HPWSDevice device = Device("127.0.0.1");

            // The request's own "wrong" password is used instead of the device's, so the server
            // answers 401.
            Assert.Equal("401", device.HttpPutRequest(new HttpRequest("/tests/own", "body", "wrong")).ResponseCode);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Request_WhenTheDeviceIsNotReachable_FindsItAgainAndIsSentOnceMore(bool macStored)
        {
            // nothing listens on 127.0.0.2
            HttpWebCommunication communication = new HttpWebCommunication(new List<string> { "127.0.0.2", "127.0.0.1" });
            if (macStored)
            {
                communication.MacAddress = MacAddress;
            }
            HPWSDevice device = Device(communication);

            Assert.Equal("200", device.HttpPutRequest(new HttpRequest("/tests/reconnect", "body")).ResponseCode);
            Assert.Equal("127.0.0.1", device.Address);
        }

        [Fact]
        public void SendRawDataToDevice_WritesTheBytesToThePort()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Device("127.0.0.1").SendRawDataToDevice(Encoding.ASCII.GetBytes("raw bytes"), ((IPEndPoint)listener.LocalEndpoint).Port);

                // The pending connection waits in the listener's backlog until it is accepted.
                // ReadToEnd completes only when the sender closes its side.
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    Assert.Equal("raw bytes", new StreamReader(client.GetStream()).ReadToEnd());
                }
            }
            finally
            {
                // Stopping the listener in finally releases the port even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectionFacts_ComeFromTheCommunication()
        {
            HttpWebCommunication communication = new HttpWebCommunication(new List<string> { "127.0.0.1", "::1" });
            communication.PortName = "IP_127.0.0.1";
            communication.PrintQueueFriendlyName = "Queue";
            communication.PrintQueueDriverName = "Queue driver";
            HPWSDevice device = Device(communication);

            // HttpWebCommunication always reports DeviceConnectionType.Network.
            Assert.True(device.IsNetworkConnected);
            Assert.Equal("127.0.0.1", device.Address);
            Assert.Equal("IP_127.0.0.1", device.PortName);
            Assert.Equal("Queue", device.PrinterFriendlyName);
            Assert.Equal("Queue driver", device.PrinterDriverName);
            Assert.Equal(DeviceDataModelType.WsType, device.DataModelType);
        }

        [Fact]
        public void FixedAnswers_AreAsWritten()
        {
            // TryDevicePassword is expected to return false even with the password the server
            // accepts. IsDevicePasswordSet is expected false, although Device set a password.
            HPWSDevice device = Device("127.0.0.1");

            Assert.Equal(DeviceState.Good, device.DeviceState);
            Assert.True(device.IsDeviceFWUpdateReady);
            Assert.True(device.IsEPrintCapable);
            Assert.False(device.IsDevicePasswordSet);
            Assert.False(device.TryDevicePassword(PrinterStandInFixture.Password));
            Assert.Null(device.PrinterID);
            Assert.False(device.IsDirectPrintSupported);
            Assert.True(device.SetExclusiveUSBLock(1));
            Assert.True(device.ReleaseExclusiveUSBLock());
            Assert.Throws<NotImplementedException>(() => device.EnableWSOptIn());
        }
    }
}
