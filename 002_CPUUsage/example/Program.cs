/*
 * Reads CPU usage once and prints the success flag and the value.
 */
using System;

namespace CPUUsageExample
{
    class Program
    {
        static void Main(string[] args)
        {
            uint usage = 0;
            bool result = CPUUsage.CPUUsage.GetCPUUsage(ref usage);
            Console.WriteLine("{0} {1}", result, usage);
        }
    }
}
