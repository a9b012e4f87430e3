/*
 * Tests Update against the registry values the example writes: version ordering through
 * versioncompare, a due check answered by a local OTA server process, a check that is not yet due,
 * and a due check with no listener. Prepare points the default web proxy at a loopback port, so
 * the port it is given decides what requests that use the default proxy reach.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CheckUpdate;
using EldaTia;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class CheckUpdateTests
    {
        /// <summary>
        /// Binding to port 0 lets the system pick a free loopback port, which is read back and then
        /// released for the test to use.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // The host program's settings, as the example writes them, on a Windows 10 machine.
        static RegistryKey Prepare(string nextCheckTime, int proxyPort)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(Constant.prefKey);
            key.SetValue("OTAVer", "OtaAgent_1.2.0.0_20190301");
            key.SetValue("NewerVersionExist", false);
            key.SetValue("CheckInterval", "3");
            key.SetValue("NextCheckTime", nextCheckTime);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 10);
            // The default proxy is process-wide, so this replaces whatever an earlier test set.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxyPort);
            return key;
        }

        [Fact]
        public void VersionCompareRules()
        {
            Assert.True(Update.versioncompare("OtaAgent_1.2.0.0_20190301", "OtaAgent_1.10.0.0_20190915"));
            Assert.False(Update.versioncompare("OtaAgent_1.2.0.0_20190301", "OtaAgent_1.2.0.0_20190301"));
            Assert.False(Update.versioncompare("OtaAgent_1.10.0.0_20190915", "OtaAgent_1.2.0.0_20190301"));
            Assert.False(Update.versioncompare("OtaAgent_1.2.0.0_20190301", "OtaAgent_1.2.0.7_20190302"));
            // An installed version of "new" makes a real version newer but not another "new".
            Assert.True(Update.versioncompare("new", "OtaAgent_1.2.0.0_20190301"));
            Assert.False(Update.versioncompare("new", "new"));
        }

        [Fact]
        public void CheckAsksTheOtaServerWhenTheNextCheckIsDue()
        {
            int port = FreePort();
            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OtaServer.exe");
            using (Process ota = Process.Start(new ProcessStartInfo("mono", "\"" + server + "\" " + port) { UseShellExecute = false }))
            {
                try
                {
                    // Polls up to 50 times, 100 ms apart (about five seconds), until the server
                    // accepts a connection, stopping early if its process has exited.
                    for (int tries = 0; tries < 50 && !ota.HasExited; tries++)
                    {
                        try { new TcpClient("127.0.0.1", port).Close(); break; }
                        catch (SocketException) { Thread.Sleep(100); }
                    }
                    // A next check time one day in the past makes the check due.
                    RegistryKey key = Prepare(DateTime.Now.AddDays(-1).ToString(), port);
                    var update = new Update();

                    Assert.True(update.Check());
                    Assert.Equal("OtaAgent_1.10.0.0_20190915", update.NewVer);
                    Assert.Equal("http://ota.example/download/OtaAgent_1.10.0.0_20190915_win10_x64.exe", update.NewURL);
                    // NextCheckTime becomes now plus the three-day interval; the one-minute window
                    // covers the time between Check writing it and this read.
                    Assert.InRange(DateTime.Parse(key.GetValue("NextCheckTime").ToString()), DateTime.Now.AddDays(3).AddMinutes(-1), DateTime.Now.AddDays(3));
                    Assert.Equal("True", key.GetValue("NewerVersionExist"));

                    // Windows 7 has no CurrentMajorVersionNumber; its ProductName tells the os.
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", true).DeleteValue("CurrentMajorVersionNumber");
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "Windows 7 Professional");
                    Assert.False(update.OnlineCheck());
                    Assert.Equal("OtaAgent_1.1.0.0_20181201", update.NewVer);
                }
                finally
                {
                    if (!ota.HasExited) ota.Kill();
                }
            }
        }

        [Fact]
        public void CheckWaitsForTheNextCheckTime()
        {
            string nextCheck = DateTime.Now.AddDays(1).ToString();
            RegistryKey key = Prepare(nextCheck, FreePort());

            // A next check time one day ahead makes Check return false and leave the stored time
            // as it was.
            Assert.False(new Update().Check());
            Assert.Equal(nextCheck, key.GetValue("NextCheckTime"));
        }

        [Fact]
        public void CheckWithTheServerOutOfReachFindsNoNewerVersion()
        {
            // Nothing listens on the fresh port used as the proxy, so the due check gets no
            // answer.
            RegistryKey key = Prepare(DateTime.Now.AddDays(-1).ToString(), FreePort());
            var update = new Update();

            // With no answer, Check returns false, stores the string False and leaves NewVer and
            // NewURL null.
            Assert.False(update.Check());
            Assert.Equal("False", key.GetValue("NewerVersionExist"));
            Assert.Null(update.NewVer);
            Assert.Null(update.NewURL);
        }
    }
}
