/*
 * Reads the machine's total CPU usage percentage through a WMI query for the "_Total" processor
 * instance and writes it into the caller's variable. If the first reading is zero, it waits one
 * second and reads again. It returns false instead of throwing on any failure.
 */
using System;
using System.Management;

namespace CPUUsage
{
    public static class CPUUsage
    {
        public static bool GetCPUUsage(ref uint usage)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2",
                    "SELECT * FROM Win32_PerfFormattedData_PerfOS_Processor where Name='_Total'");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // If no row comes back, usage keeps the caller's original value.
                    usage = Convert.ToUInt32(queryObj["PercentProcessorTime"]);
                }

                // A true idle reading of 0 also causes the one-second wait.
                if (usage == 0)
                {
                    // Giving time to cache and compute results.
                    System.Threading.Thread.Sleep(1000);

                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        usage = Convert.ToUInt32(queryObj["PercentProcessorTime"]);
                    }
                }

                return true;
            }
            catch
            {
                // Any exception gives false, and usage may be left at the caller's value.
                return false;
            }
        }
    }
}
