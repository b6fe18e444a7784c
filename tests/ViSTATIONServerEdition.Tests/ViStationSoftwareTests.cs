/*
 * Checks unpacking, the kept user folder, and the swap-in of a downloaded package, using a
 * hand-built vistation.zip in a temporary working folder. Package lists the files of such a zip
 * for a given version.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ViSTATIONServerEdition.Tests
{
    public class ViStationSoftwareTests
    {
        private static Dictionary<string, string> Package(string version)
        {
            return new Dictionary<string, string>
            {
                { "index.html", "ViSTATION" },
                { "vistation.jar", "jar" },
                { "version.txt", version + "\r\n" },
                { Path.Combine("user", "project.json"), "package" }
            };
        }

        [Fact]
        public void InititializeUnpacksThePackageAndKeepsTheUserFolder()
        {
            string workingDir = TestFiles.NewFolder();
            string htmlPath = Path.Combine(workingDir, "xampp", "htdocs");
            TestFiles.Zip(Path.Combine(workingDir, "vistation.zip"), Package("2.1.0"));
            // A project file already in htdocs/user stands for user data that the package must
            // leave alone.
            Directory.CreateDirectory(Path.Combine(htmlPath, "user"));
            File.WriteAllText(Path.Combine(htmlPath, "user", "project.json"), "mine");

            ViStationSoftware software = new ViStationSoftware(workingDir);

            Assert.Null(software.Inititialize(htmlPath));
            Assert.True(File.Exists(Path.Combine(htmlPath, "index.html")));
            Assert.Equal(Path.Combine(htmlPath, "vistation.jar"), software.jarFilepath);
            Assert.Equal("2.1.0", software.version);
            // The package's copy was skipped because the file already existed.
            Assert.Equal("mine", File.ReadAllText(Path.Combine(htmlPath, "user", "project.json")));
        }

        [Fact]
        public void InititializeWithoutPackageNamesIt()
        {
            string workingDir = TestFiles.NewFolder();

            string error = new ViStationSoftware(workingDir).Inititialize(Path.Combine(workingDir, "htdocs"));

            // This holds only when there is no embedded package either, since an embedded one
            // would be written and unpacked.
            Assert.Contains("vistation.zip", error);
        }

        [Fact]
        public void RunSoftwareUpdateInstallsTheDownloadedPackage()
        {
            string workingDir = TestFiles.NewFolder();
            string htmlPath = Path.Combine(workingDir, "htdocs");
            TestFiles.Zip(Path.Combine(workingDir, "vistation.zip"), Package("2.1.0"));
            ViStationSoftware software = new ViStationSoftware(workingDir);

            // Without vistation_update.zip this call changes nothing.
            software.RunSoftwareUpdate();
            Assert.Null(software.Inititialize(htmlPath));
            Assert.Equal("2.1.0", software.version);

            // The download lies next to vistation.zip. RunSoftwareUpdate puts it in that zip's
            // place, and the next Inititialize unpacks 2.2.0 over the old files.
            TestFiles.Zip(Path.Combine(workingDir, "vistation_update.zip"), Package("2.2.0"));
            software.RunSoftwareUpdate();
            Assert.Null(software.Inititialize(htmlPath));
            Assert.Equal("2.2.0", software.version);
        }
    }
}
