/*
 * Tests the network readings of GetNetworkUtility on Linux by building veth pairs in private
 * network namespaces with the ip tool and pushing UDP through one of them. Each traffic test runs
 * inside WithTrafficThroughTkA0, which creates the links and a sender thread, runs the test body,
 * then tears everything down even if the body fails. Expected rates come from the kernel's own
 * byte counters read through NetworkInterface. One test runs the built assembly under mono, and
 * one calls the private FormatSpeed by reflection.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Network;
using Xunit;

namespace Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Runs the ip command without a shell and fails the test on any nonzero exit code, so a
        /// setup or teardown step that fails stops the test.
        /// </summary>
        static void Ip(string arguments)
        {
            using (Process ip = Process.Start(new ProcessStartInfo("ip", arguments) { UseShellExecute = false }))
            {
                ip.WaitForExit();
                Assert.Equal(0, ip.ExitCode);
            }
        }

        // Two veth pairs whose far ends sit in network namespaces of their own (root). UDP to
        // 10.211.0.2 leaves through tkA0, about 1 MB/s; tkB0, made later, stays idle and comes after
        // tkA0 among the adapters.
        static void WithTrafficThroughTkA0(Action body)
        {
            Ip("netns add tkA");
            Ip("netns add tkB");
            // Shared with the sender thread through Volatile reads and writes, so the loop sees
            // the stop signal written in finally.
            bool sending = true;
            var sender = new Thread(() =>
            {
                var datagram = new byte[1000];
                var far = new IPEndPoint(IPAddress.Parse("10.211.0.2"), 9);
                using (var udp = new UdpClient())
                    while (Volatile.Read(ref sending))
                    {
                        udp.Send(datagram, datagram.Length, far);
                        Thread.Sleep(1);
                    }
            });
            try
            {
                Ip("link add tkA0 type veth peer name tkA1 netns tkA");
                Ip("link add tkB0 type veth peer name tkB1 netns tkB");
                Ip("addr add 10.211.0.1/30 dev tkA0");
                Ip("-n tkA addr add 10.211.0.2/30 dev tkA1");
                Ip("-n tkA link set tkA1 up");
                Ip("-n tkB link set tkB1 up");
                Ip("link set tkA0 up");
                Ip("link set tkB0 up");
                sender.Start();
                // Gives the counters half a second of traffic before the body takes its first
                // reading.
                Thread.Sleep(500);
                body();
            }
            finally
            {
                Volatile.Write(ref sending, false);
                // The sender is only started once every link is up, so a failed setup leaves it
                // unstarted, and Join would throw on an unstarted thread.
                if (sender.IsAlive) sender.Join();
                // Deleting one end of a veth pair removes its peer as well, so the namespaces are
                // empty when they are deleted.
                Ip("link del tkA0");
                Ip("link del tkB0");
                Ip("netns del tkA");
                Ip("netns del tkB");
            }
        }

        static long SentBy(string adapter)
        {
            // Single throws if no adapter, or more than one, has this name.
            return NetworkInterface.GetAllNetworkInterfaces().Single(ni => ni.Name == adapter).GetIPv4Statistics().BytesSent;
        }

        [Fact]
        public void ProgramPrintsItsFourReadingsAsNumbers()
        {
            WithTrafficThroughTkA0(() =>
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
                    // Each reading is parsed with the current culture, matching how the program is
                    // expected to print its numbers.
                    string[] readings = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    Assert.Equal(4, readings.Length);
                    foreach (string reading in readings)
                        Assert.True(double.TryParse(reading, NumberStyles.Float, CultureInfo.CurrentCulture, out _), reading);
                    // The usage sent counts every adapter that is up, tkA0 among them.
                    Assert.True(double.Parse(readings[2]) > 100000, readings[2]);
                }
            });
        }

        [Fact]
        public void GetNetworkKeepsTheUnitOfItsSpeed()
        {
            WithTrafficThroughTkA0(() =>
            {
                GetNetworkUtility.speedInit();
                // This is set after speedInit, which would otherwise leave its own chosen adapter
                // in place.
                GetNetworkUtility.detectcn = Array.FindIndex(NetworkInterface.GetAllNetworkInterfaces(), ni => ni.Name == "tkA0");
                var utility = new GetNetworkUtility();
                long before = SentBy("tkA0");
                // The readings from this first call are discarded; only the second call, made one
                // TimerInterval later, is checked.
                utility.GetNetwork(out _, out _);
                Thread.Sleep(GetNetworkUtility.TimerInterval);
                utility.GetNetwork(out double dataSent, out _);
                // For example, 500000 bytes sent over a 500 ms interval gives 1000000 B/s, so
                // dataSent must fall between 500000 and 1500000.
                double expected = (SentBy("tkA0") - before) / (GetNetworkUtility.TimerInterval / 1000.0);

                Assert.InRange(dataSent, expected / 2, expected * 1.5);
            });
        }

        [Fact]
        public void GetNetworkUtilizationAveragesTheRateOverTheInterval()
        {
            WithTrafficThroughTkA0(() =>
            {
                long before = SentBy("tkA0");
                // Timing the call itself makes the expected rate cover however long
                // GetNetworkUtilization waits between its samples.
                var clock = Stopwatch.StartNew();
                GetNetworkUtility.GetNetworkUtilization("tkA0", out double dataSent, out _);
                double expected = (SentBy("tkA0") - before) / clock.Elapsed.TotalSeconds;

                Assert.InRange(dataSent, expected / 2, expected * 1.5);
            });
        }

        [Fact]
        public void SpeedInitPicksAnActiveAdapterWithTraffic()
        {
            // This runs without the veth setup, so it depends on the host having an Ethernet or
            // Wi-Fi adapter that is up and has carried traffic.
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
            // Invoke copies the by-reference results back into this array, which is why the
            // assertions read elements 1 and 2. For example, 1843 bytes is expected to give 2
            // KBps, and 1536000 is expected to give 1 MBps.
            object[] arguments = { value, 0, "", 0 };
            formatSpeed.Invoke(null, arguments);

            Assert.Equal(size, arguments[1]);
            Assert.Equal(unit, arguments[2]);
        }
    }
}
