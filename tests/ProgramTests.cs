using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace NorroVex.Tests
{
    // Each test starts the built program as its own process, as its users do: an id argument,
    // lines on standard input, status lines read from standard output and the device's values
    // from the vJoy stand-in's lines on standard error.
    public class ProgramTests
    {
        const string Standard = "1,2,3,4,5,6,7,8,100,200,300,400,5,2,4,2147483649";
        const string Compact = "10,20,30,40,50,60,900,2";

        static (string[] output, string[] device) Run(string arg, string input)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "NorroVex.dll"));
            start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEndAsync();
            var device = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(30000));
            return (Lines(output.Result), Lines(device.Result));
        }

        static string[] Lines(string text)
        {
            return text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        // The device's lines after the given one, without the "vJoy N: " prefix.
        static string[] After(string[] device, string line)
        {
            return device.SkipWhile(l => l != line).Skip(1).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToArray();
        }

        [Fact]
        public void ConnectsReportsAndReleasesTheGivenDevice()
        {
            var (output, device) = Run("3", "EXIT\n");

            Assert.Equal(new[]
            {
                "STATUS: VJOY_CONNECTED",
                "STATUS: VJOY_CAPABILITIES:Buttons=128,POVs=4,X=1,Y=1,Z=1,RX=1,RY=1,RZ=1,SL0=1,SL1=1",
                "STATUS: VJOY_DISCONNECTED"
            }, output);
            Assert.Equal(new[] { "vJoy 3: acquired", "vJoy 3: reset", "vJoy 3: relinquished" }, device);
        }

        [Fact]
        public void StandardLineSetsEveryAxisPovAndButtonBlock()
        {
            var (_, device) = Run("2", Standard + "\nEXIT\n");

            // Masks 5, 2, 4 and 2^31+1 press buttons 1 and 3, 34, 67, and 97 and 128.
            Assert.Equal(new[]
            {
                "X=1", "Y=2", "Z=3", "RX=4", "RY=5", "RZ=6", "SL0=7", "SL1=8",
                "POV1=100", "POV2=200", "POV3=300", "POV4=400",
                "button 1 down", "button 97 down", "button 34 down",
                "button 3 down", "button 67 down", "button 128 down", "relinquished"
            }, After(device, "vJoy 2: reset"));
        }

        [Fact]
        public void CompactLineKeepsWhatItDoesNotCover()
        {
            var (_, device) = Run("1", Standard + "\n" + Compact + "\nEXIT\n");

            // Only these change; SL0, SL1, POVs 2 to 4 and buttons 33 to 128 keep their values.
            Assert.Equal(new[]
            {
                "X=10", "Y=20", "Z=30", "RX=40", "RY=50", "RZ=60", "POV1=900",
                "button 1 up", "button 2 down", "button 3 up", "relinquished"
            }, After(device, "vJoy 1: button 128 down"));
        }

        [Fact]
        public void BadDeviceIdsAndArguments()
        {
            var (output, device) = Run("17", "EXIT\n");
            Assert.Equal(new[] { "ERROR: vJoy device ID 17 is in use or unavailable." }, output);
            Assert.Empty(device);

            (_, device) = Run("abc", "EXIT\n");
            Assert.Equal("vJoy 1: acquired", device[0]);
        }

        [Fact]
        public void SkipsBlankShortAndMalformedLines()
        {
            var (_, device) = Run("1", "\n1,2,3\n1,2,x,4,5,6,7,8\n" + Compact + "\nEXIT\n");

            // On a fresh device buttons 1 and 3 are already up.
            Assert.Equal(new[]
            {
                "X=10", "Y=20", "Z=30", "RX=40", "RY=50", "RZ=60", "POV1=900", "button 2 down", "relinquished"
            }, After(device, "vJoy 1: reset"));
        }

        [Theory]
        [InlineData("SHUTDOWN\n")]
        [InlineData(" EXIT\r\n")]
        [InlineData("")]
        public void EachEndReleasesTheDevice(string end)
        {
            var (output, device) = Run("1", end + Compact + "\n");

            Assert.Equal("STATUS: VJOY_DISCONNECTED", output.Last());
            Assert.Equal("vJoy 1: relinquished", device.Last());
            // A line after EXIT or SHUTDOWN is never read.
            Assert.Equal(end == "", device.Contains("vJoy 1: X=10"));
        }
    }
}
