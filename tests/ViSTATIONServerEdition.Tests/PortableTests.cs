/*
 * Checks the unpacking of the Java runtime and XAMPP zips, using small hand-built zips in
 * temporary folders. The JRE test needs only a zip named for the runtime in the working folder.
 * The XAMPP test builds an httpd.conf that holds the directives Initialize rewrites, then runs
 * Initialize twice on the same folder with different ports.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ViSTATIONServerEdition.Tests
{
    public class PortableTests
    {
        [Fact]
        public void JavaPortableUnpacksTheJreZipOfTheWorkingFolder()
        {
            string workingDir = TestFiles.NewFolder();
            // The zip's only entry is bin/java.exe; it is expected under a folder named like the
            // zip.
            TestFiles.Zip(Path.Combine(workingDir, "openJre_19_0_2_7.zip"), new Dictionary<string, string> { { Path.Combine("bin", "java.exe"), "java" } });

            Assert.True(new JavaPortable(workingDir).Initialize());
            Assert.True(File.Exists(Path.Combine(workingDir, "openJre_19_0_2_7", "bin", "java.exe")));
        }

        [Fact]
        public void JavaPortableWithoutJreZipFails()
        {
            // Without a zip, Initialize has to return false rather than throw.
            Assert.False(new JavaPortable(TestFiles.NewFolder()).Initialize());
        }

        [Fact]
        public void XamppPortableUnpacksWritesThePortAndEmptiesHtdocsOnEveryStart()
        {
            string workingDir = TestFiles.NewFolder();
            string httpdConf = Path.Combine(workingDir, "xampp", "apache", "conf", "httpd.conf");
            TestFiles.Zip(Path.Combine(workingDir, "xampp.zip"), new Dictionary<string, string>
            {
                { Path.Combine("apache", "conf", "httpd.conf"), "Define SRVROOT \"/xampp/apache\"\nListen 80\nServerName localhost:80\nDocumentRoot \"/xampp/htdocs\"\n" },
                { Path.Combine("htdocs", "index.html"), "xampp" }
            });

            XamppPortable xampp = new XamppPortable(workingDir, 8081);
            xampp.Initialize();

            string conf = File.ReadAllText(httpdConf);
            Assert.Contains("\nListen 8081\n", conf);
            Assert.Contains("ServerName localhost:8081", conf);
            // The /xampp prefix is replaced by the absolute xampp folder.
            Assert.Contains("DocumentRoot \"" + Path.Combine(workingDir, "xampp", "htdocs") + "\"", conf);
            Assert.Equal(Path.Combine(workingDir, "xampp", "htdocs"), xampp.getHtmlPath());
            // The zip's index.html is gone, because htdocs is emptied even on the first run.
            Assert.Empty(Directory.GetFileSystemEntries(xampp.getHtmlPath()));

            File.WriteAllText(Path.Combine(xampp.getHtmlPath(), "left.txt"), "left");
            // A second instance finds the folder already unpacked and skips the zip, but it still
            // rewrites the port and empties htdocs, which removes left.txt.
            new XamppPortable(workingDir, 8082).Initialize();

            Assert.Contains("\nListen 8082\n", File.ReadAllText(httpdConf));
            Assert.Empty(Directory.GetFileSystemEntries(xampp.getHtmlPath()));
        }
    }
}
