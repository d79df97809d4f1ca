/*
 * Tests the Windows service and WMI endpoints against this machine's processes and drives.
 * ServiceController here reports a service as Running while a process of its name runs. The WMI
 * queries run against Win32_LogicalDisk rows built from DriveInfo. The tests cover success, each
 * failure message and the split between Error and Unreachable.
 */
namespace Endpoint.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    public class WindowsEndpointTests
    {
        /// <summary>
        /// DeviceID is the drive's name, so '/' selects the root drive. {0} takes the selected
        /// property list.
        /// </summary>
        private const string RootDiskQuery = "SELECT {0} FROM Win32_LogicalDisk WHERE DeviceID = '/'";

        [Fact]
        public void WindowsServiceEndpointIsUpWhileItsProcessRuns()
        {
            // Running sleep makes a process named "sleep" exist, so a service of that name reads
            // as Running.
            using (Process process = Process.Start("sleep", "30"))
            {
                try
                {
                    var endpoint = new WindowsServiceEndpoint { ServiceName = "sleep" };
                    Assert.Equal(Status.Up, endpoint.GetStatus());
                    Assert.Equal("Running", endpoint.StatusDescription);
                }
                finally
                {
                    // Kill runs in finally so that the 30-second process ends even when an
                    // assertion fails.
                    process.Kill();
                }
            }
        }

        [Fact]
        public void WindowsServiceEndpointFailsWhenStoppedOnAnotherMachineOrUnnamed()
        {
            // A GUID in the name keeps any real process from matching, so the status is Stopped,
            // which maps to Error.
            var endpoint = new WindowsServiceEndpoint { ServiceName = "no-such-service-" + Guid.NewGuid() };
            Assert.Equal(Status.Error, endpoint.GetStatus());
            Assert.Equal("Stopped", endpoint.StatusDescription);

            endpoint = new WindowsServiceEndpoint { ServiceName = "sleep", MachineName = "otherhost" };
            Assert.Equal(Status.Error, endpoint.GetStatus());
            // The exception thrown when the machine can't be reached becomes an Error whose
            // description is that exception's message.
            Assert.Equal("Cannot open Service Control Manager on computer 'otherhost'.", endpoint.StatusDescription);

            // An empty name makes the ServiceController constructor throw ArgumentException, and
            // that case is reported as Unreachable.
            Assert.Equal(Status.Unreachable, new WindowsServiceEndpoint { ServiceName = "" }.GetStatus());
        }

        [Fact]
        public void WmiEndpointJudgesFreeSpaceByThresholds()
        {
            long size = new DriveInfo("/").TotalSize;
            var endpoint = new WmiEndpoint { ObjectQueryString = string.Format(RootDiskQuery, "FreeSpace, Size"), ResultPropertyName = "FreeSpace", MinimumThreshold = 0 };
            Assert.Equal(Status.Up, endpoint.GetStatus());
            Assert.InRange(double.Parse(endpoint.StatusDescription), 0, size);

            // Free space can't exceed the drive's total size, so size + 1 is always above it and
            // the minimum check fails.
            endpoint.MinimumThreshold = size + 1.0;
            Assert.Equal(Status.Error, endpoint.GetStatus());
            Assert.Contains("was less then threshold", endpoint.StatusDescription);

            // double.MinValue lets the minimum check pass. Any free space of 0 or more is then
            // above the maximum of -1.
            endpoint.MinimumThreshold = double.MinValue;
            endpoint.MaximumThreshold = -1;
            Assert.Equal(Status.Error, endpoint.GetStatus());
            Assert.Contains("was more then threshold", endpoint.StatusDescription);
        }

        [Fact]
        public void WmiEndpointJudgesTextByUpAndErrorResults()
        {
            string fileSystem = new DriveInfo("/").DriveFormat;
            // "*" selects all four disk properties, FileSystem among them.
            var endpoint = new WmiEndpoint { ObjectQueryString = string.Format(RootDiskQuery, "*"), ResultPropertyName = "FileSystem", UpResult = fileSystem };
            Assert.Equal(Status.Up, endpoint.GetStatus());
            Assert.Equal(fileSystem, endpoint.StatusDescription);

            endpoint.UpResult = fileSystem + "x";
            Assert.Equal(Status.Error, endpoint.GetStatus());

            endpoint.UpResult = null;
            endpoint.ErrorResult = fileSystem;
            Assert.Equal(Status.Error, endpoint.GetStatus());

            endpoint.ErrorResult = null;
            // FileSystem holds text, so asking for a numeric threshold fails with "was not a
            // number".
            endpoint.MinimumThreshold = 0;
            Assert.Equal(Status.Error, endpoint.GetStatus());
            Assert.Contains("was not a number", endpoint.StatusDescription);
        }

        [Fact]
        public void WmiEndpointFailsOnNoResultAMissingPropertyOrAnotherMachine()
        {
            // No drive has that DeviceID, so the query returns an empty collection.
            var endpoint = new WmiEndpoint { ObjectQueryString = "SELECT Size FROM Win32_LogicalDisk WHERE DeviceID = '/no/such/drive'", ResultPropertyName = "Size" };
            Assert.Equal(Status.Error, endpoint.GetStatus());
            Assert.StartsWith("Query returned 0 results", endpoint.StatusDescription);

            // Only FreeSpace is selected, so reading Size from the result object throws "Not
            // found".
            endpoint.ObjectQueryString = string.Format(RootDiskQuery, "FreeSpace");
            Assert.Equal(Status.Error, endpoint.GetStatus());
            Assert.StartsWith("Error retrieving result property \"Size\"", endpoint.StatusDescription);

            // A path naming another server makes the query throw before it runs, and the endpoint
            // reports that as Unreachable.
            endpoint.MachineName = @"\\otherhost\root\cimv2";
            Assert.Equal(Status.Unreachable, endpoint.GetStatus());
        }
    }
}
