/*
 * Checks that the update check calls back for a newer vendor version and stays silent for an equal
 * one, by answering its HTTP request from a one-shot proxy on loopback. The callback sets an
 * event, and a five-second wait that times out counts as no update.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ViSTATIONServerEdition.Tests
{
    public class SoftwareUpdateTests
    {
        /// <summary>
        /// Answers the vendor's version file with versionInfo, through a proxy on this machine (Mono takes it from http_proxy)
        /// </summary>
        private static void ServeVersionInfo(string versionInfo)
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // no_proxy keeps local requests off the proxy, while http_proxy sends other HTTP
            // requests to this listener.
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
            Environment.SetEnvironmentVariable("http_proxy", "http://localhost:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            ThreadPool.QueueUserWorkItem(state =>
            {
                using (var client = proxy.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    // The request is read once and not parsed, so every request gets the same
                    // answer.
                    stream.Read(new byte[4096], 0, 4096);
                    // Content-Length counts characters, which matches the bytes only for ASCII
                    // text.
                    byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + versionInfo.Length + "\r\nConnection: close\r\n\r\n" + versionInfo);
                    stream.Write(response, 0, response.Length);
                }
                // Only one connection is answered; each call starts its own proxy.
                proxy.Stop();
            });
        }

        private static bool UpdateAvailable(string versionInfo, string appVersion)
        {
            var available = new ManualResetEvent(false);
            ServeVersionInfo(versionInfo);
            // Resets the stored last check to the earliest possible time, in round-trip format,
            // before each run.
            Preferences.SWUpdateLastCheck = DateTime.MinValue.ToString("o");

            new SoftwareUpdate().Initialize(appVersion, () => available.Set());

            return available.WaitOne(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void CheckComparesVersionNumbers()
        {
            Assert.True(UpdateAvailable("2.10.0.0\n", "2.9.0.0"));
            Assert.False(UpdateAvailable("2.9.0.0\n", "2.9.0.0"));
        }
    }
}
