/*
 * Checks the folder and port helpers of Utils on fresh temporary folders. Moving replaces the
 * whole destination, and a missing source leaves the destination alone. Deleting is recursive and
 * can be repeated, and the port from getFreeTcpPort can be bound right afterwards.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ViSTATIONServerEdition.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void MoveDirMovesTheFolderAndReplacesTheDestination()
        {
            string folder = TestFiles.NewFolder();
            string source = Path.Combine(folder, "htdocs", "user");
            string destination = Path.Combine(folder, "user");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "project.json"), "new");
            Directory.CreateDirectory(destination);
            File.WriteAllText(Path.Combine(destination, "old.json"), "old");

            Utils.MoveDir(source, destination);

            // The source is gone, so it was moved rather than copied.
            Assert.False(Directory.Exists(source));
            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "project.json")));
            // old.json is gone, so the destination was replaced and not merged.
            Assert.False(File.Exists(Path.Combine(destination, "old.json")));
        }

        [Fact]
        public void MoveDirWithoutSourceLeavesTheDestination()
        {
            string folder = TestFiles.NewFolder();
            string destination = Path.Combine(folder, "user");
            Directory.CreateDirectory(destination);

            // A missing source returns before DeleteDirectory, so the destination survives.
            Utils.MoveDir(Path.Combine(folder, "missing"), destination);

            Assert.True(Directory.Exists(destination));
        }

        [Fact]
        public void DeleteDirectoryDeletesAllItHoldsAndIgnoresAMissingFolder()
        {
            string folder = TestFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "a", "b"));
            File.WriteAllText(Path.Combine(folder, "a", "b", "c.txt"), "c");

            Utils.DeleteDirectory(folder);
            // The second call finds no folder and has to return without an exception.
            Utils.DeleteDirectory(folder);

            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void GetFreeTcpPortGivesAPortThatCanBeBound()
        {
            int port = Utils.getFreeTcpPort();

            // Start throws if the port is taken, so getting through it shows the port was
            // released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listener.Stop();
        }
    }
}
