/*
 * Runs the vistation.jar from the test output folder with the java found on the search path and
 * waits for the listener calls. The test class is its own listener and passes the results from
 * other threads through the events.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ViSTATIONServerEdition.Tests
{
    public class ViStationJavaAppTests : ViStationJavaApp.Listener
    {
        private string buildingControlSystem;
        private ManualResetEvent started = new ManualResetEvent(false);
        private ManualResetEvent terminated = new ManualResetEvent(false);

        void ViStationJavaApp.Listener.onJavaApplicationStarted(string buildingControlSystem)
        {
            this.buildingControlSystem = buildingControlSystem;
            started.Set();
        }

        void ViStationJavaApp.Listener.onJavaApplicationTerminated(ViStationJavaApp.ExitCode exitCode)
        {
            terminated.Set();
        }

        [Fact]
        public void StartReportsTheBuildingControlSystemAndStopTheEnd()
        {
            string jarFilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vistation.jar");
            ViStationJavaApp javaApp = new ViStationJavaApp();

            javaApp.Start(this, TestFiles.NewFolder(), jarFilepath, "java");

            Assert.True(started.WaitOne(TimeSpan.FromSeconds(20)));
            // The jar is expected to print BuildingControlSystem=KNX DEMO.
            Assert.Equal("KNX DEMO", buildingControlSystem);

            javaApp.Stop();

            // The kill from Stop still has to raise the terminated callback.
            Assert.True(terminated.WaitOne(TimeSpan.FromSeconds(20)));
        }
    }
}
