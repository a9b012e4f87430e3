// Stand-in for WMI's System.Management, which is a Windows service (Mono's own throws from Get()).
// It answers CPUUsage's query for Win32_PerfFormattedData_PerfOS_Processor (Name='_Total'),
// PercentProcessorTime, from the aggregate "cpu" line of /proc/stat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private ulong[] lastSample;

        public ManagementObjectSearcher(string scope, string query)
        {
        }

        // The first call has no earlier sample and answers 0, as the formatted counter does; each
        // later call answers the busy share of the time since the previous call.
        public List<ManagementObject> Get()
        {
            // user nice system idle iowait irq softirq steal
            ulong[] sample = File.ReadLines("/proc/stat").First().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Skip(1).Take(8).Select(ulong.Parse).ToArray();
            ulong percent = 0;
            if (lastSample != null)
            {
                double total = sample.Sum(v => (double)v) - lastSample.Sum(v => (double)v);
                double idle = (double)(sample[3] + sample[4]) - (lastSample[3] + lastSample[4]);
                if (total > 0)
                    percent = (ulong)Math.Max(0, Math.Min(100, Math.Round(100 * (total - idle) / total)));
            }
            lastSample = sample;

            var result = new ManagementObject();
            result.properties["PercentProcessorTime"] = percent;
            return new List<ManagementObject> { result };
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
