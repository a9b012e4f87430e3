/*
 * Checks that GetCPUUsage succeeds and reports a value from 1 to 100 while a second thread spins
 * on a volatile flag to keep one core busy.
 */
using System.Threading;
using Xunit;

namespace Tests
{
    public class CPUUsageTests
    {
        [Fact]
        public void GetCPUUsageReadsTheLoadOfABusyCore()
        {
            bool busy = true;
            var spinner = new Thread(() => { while (Volatile.Read(ref busy)) { } });
            spinner.Start();
            try
            {
                uint usage = 0;
                Assert.True(CPUUsage.CPUUsage.GetCPUUsage(ref usage));
                Assert.InRange(usage, 1u, 100u);
            }
            finally
            {
                // Clearing the flag ends the spin loop so that Join returns and the test does not
                // hang.
                Volatile.Write(ref busy, false);
                spinner.Join();
            }
        }
    }
}
