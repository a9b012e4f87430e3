using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using Network;
using Xunit;

namespace Tests
{
    public class NetworkTests
    {
        [Fact]
        public void ProgramPrintsItsFourReadingsAsNumbers()
        {
            var start = new ProcessStartInfo("mono", "\"" + typeof(GetNetworkUtility).Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process program = Process.Start(start))
            {
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();

                Assert.DoesNotContain("Exception", output);
                string[] readings = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(4, readings.Length);
                foreach (string reading in readings)
                    Assert.True(double.TryParse(reading, NumberStyles.Float, CultureInfo.CurrentCulture, out _), reading);
            }
        }

        [Fact]
        public void SpeedInitPicksAnActiveAdapterWithTraffic()
        {
            GetNetworkUtility.speedInit();

            NetworkInterface picked = NetworkInterface.GetAllNetworkInterfaces()[GetNetworkUtility.detectcn];
            Assert.Equal(OperationalStatus.Up, picked.OperationalStatus);
            Assert.Contains(picked.NetworkInterfaceType, new[] { NetworkInterfaceType.Ethernet, NetworkInterfaceType.Wireless80211 });
            Assert.True(picked.GetIPv4Statistics().BytesSent > 0);
            Assert.True(picked.GetIPv4Statistics().BytesReceived > 0);
        }

        [Theory]
        [InlineData(0L, 0, "Bps")]
        [InlineData(500L, 500, "Bps")]
        [InlineData(1843L, 2, "KBps")]
        [InlineData(1536000L, 1, "MBps")]
        [InlineData(1023900L, 1, "MBps")]
        [InlineData(-1843L, -2, "KBps")]
        public void FormatSpeedRoundsIntoItsUnit(long value, int size, string unit)
        {
            MethodInfo formatSpeed = typeof(GetNetworkUtility).GetMethod("FormatSpeed", BindingFlags.NonPublic | BindingFlags.Static);
            object[] arguments = { value, 0, "", 0 };
            formatSpeed.Invoke(null, arguments);

            Assert.Equal(size, arguments[1]);
            Assert.Equal(unit, arguments[2]);
        }
    }
}
