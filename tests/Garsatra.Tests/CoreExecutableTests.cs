/*
 * Unit tests for the core executable helpers: MD5 hex output, argument parsing, the
 * single-instance mutex, library lookup and Windows version labels.
 */
using System;
using System.IO;
using Core.Executable;
using Core.Executable.Helpers;
using Xunit;

namespace Garsatra.Tests
{
    public class CoreExecutableTests
    {
        [Fact]
        public void CalculateMD5_GivesLowercaseHexOfFileBytes()
        {
            // A temp file is used so the hash covers exactly the written bytes; finally deletes it
            // even if an assertion fails.
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "abc");
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HardwareInfoHelper.CalculateMD5(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ParseCommandLineArguments_ReadsFlagsAndKeyValues()
        {
            var result = CmdLineArgumentsReader.ParseCommandLineArguments(new[] { "/updateready", "/file", "shot.png" });

            // Two entries: the bare flag maps to an empty string because the next argument starts
            // with a slash.
            Assert.Equal(2, result.Count);
            Assert.Equal(string.Empty, result["updateready"]);
            Assert.Equal("shot.png", result["file"]);
        }

        [Fact]
        public void OneInstanceProtector_RefusesSecondInstanceUntilReleased()
        {
            Assert.True(OneInstanceProtector.IsAllowedToStart());
            // The second call fails because the first still holds the named mutex open in the same
            // process.
            Assert.False(OneInstanceProtector.IsAllowedToStart());

            OneInstanceProtector.Release();

            Assert.True(OneInstanceProtector.IsAllowedToStart());
            OneInstanceProtector.Release();
        }

        [Fact]
        public void GetLibraryAssembly_IsNullWithoutLibraryBesideProgram()
        {
            // Holds only while the test run has no Garsatra.Library.dll in its base directory.
            Assert.Null(ApplicationResolver.GetLibraryAssembly());
        }

        [Theory]
        [InlineData("6.1", "7")]
        [InlineData("6.3", "8.1")]
        [InlineData("10.0", "10")]
        [InlineData("5.1", "Unknown")]
        public void GetOsNumber_MapsWindowsVersions(string version, string expected)
        {
            Assert.Equal(expected, SystemInfoHelper.GetOsNumber(new Version(version)));
        }
    }
}
