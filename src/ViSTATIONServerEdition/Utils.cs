/*
 * Static helpers: a free loopback TCP port, string lookup in the WPF application's resources, and
 * folder replacement and recursive deletion.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows;

namespace ViSTATIONServerEdition
{
    static class Utils
    {
        public static int getFreeTcpPort()
        {
            // Port 0 lets the system pick any free port; the listener is stopped at once, so the
            // port is only known to be free at that moment.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string ResourceString(string key)
        {
            // Gives null when the key is missing or its resource is not a string.
            return Application.Current.TryFindResource(key) as string;
        }

        /// <summary>
        /// Moves the folder source to destination, replacing destination; nothing happens when source is missing
        /// </summary>
        public static void MoveDir(string source, string destination)
        {
            if (!Directory.Exists(source))
            {
                return;
            }

            // Directory.Move fails when the destination exists, so it is deleted first.
            DeleteDirectory(destination);
            Directory.Move(source, destination);
        }

        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
