/*
 * Runs the PrinterStandIn project as a child dotnet process with its Password setting overridden,
 * and waits until its port 80 accepts a TCP connection. Dispose kills the whole process tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Com.HP.App.Device.Tests
{
    /// <summary>
    /// Starts stubs/PrinterStandIn once for all tests, with a device password, and stops it at the end
    /// </summary>
    public class PrinterStandInFixture : IDisposable
    {
        public const string Password = "secret";

        private readonly Process m_standIn;

        public PrinterStandInFixture()
        {
            // The path is resolved four folders above the build output folder, so it depends on
            // that folder layout.
            string project = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "PrinterStandIn");
            m_standIn = Process.Start("dotnet", new[] { "run", "--project", project, "--", "--Password", Password });
            // Polls every 250 ms for up to two minutes. The catch filter lets the SocketException
            // escape once the process has exited or the time is up.
            for (DateTime end = DateTime.Now.AddMinutes(2); ; Thread.Sleep(250))
            {
                try
                {
                    new TcpClient("127.0.0.1", 80).Dispose(); // bound after 443
                    return;
                }
                catch (SocketException) when (!m_standIn.HasExited && DateTime.Now < end)
                {
                }
            }
        }

        public void Dispose()
        {
            m_standIn.Kill(true);
        }
    }
}
