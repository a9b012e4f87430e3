/*
 * Writes the settings an update check reads under the current user's key: installed version from
 * the first argument, no newer version, a seven-day interval. It marks the machine as Windows 10,
 * runs Check and prints its result, new version and URL.
 */
using System;
using CheckUpdate;
using EldaTia;
using Microsoft.Win32;

namespace CheckUpdateExample
{
    class Program
    {
        // The host program's part: the installed version and check settings, a Windows 10 machine, then Check().
        static void Main(string[] args)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(Constant.prefKey);
            key.SetValue("OTAVer", args[0]);
            key.SetValue("NewerVersionExist", false);
            key.SetValue("CheckInterval", "7");
            // The false argument keeps a missing value from throwing, and clearing any stored next
            // check time stops an earlier run's future time from holding this check back.
            key.DeleteValue("NextCheckTime", false);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 10);

            var update = new Update();
            Console.WriteLine(update.Check());
            Console.WriteLine(update.NewVer);
            Console.WriteLine(update.NewURL);
        }
    }
}
