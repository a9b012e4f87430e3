/*
 * Prints send and receive rates twice: first from counter differences on the adapter chosen by
 * speedInit, then as sampled averages summed over all qualifying adapters.
 */
using System;

namespace Network
{
    class Program
    {
        static void Main(string[] args)
        {
            //Gia tri sent, receive, usage
            double dtSent = 0.0;
            double dtReceive = 0.0;
            double usageSent = 0;
            double usageReceive = 0;

            // Must run before GetNetwork, which reads the adapter index this selects.
            GetNetworkUtility.speedInit();
            GetNetworkUtility CountNetwork = new GetNetworkUtility();

            //Lay gia tri dtsend, dtrecv
            CountNetwork.GetNetwork(out dtSent, out dtReceive);
            // The first call only stores baseline byte counts and returns zeros; the wait matches
            // the two-second divisor in the second call.
            System.Threading.Thread.Sleep(GetNetworkUtility.TimerInterval);
            CountNetwork.GetNetwork(out dtSent, out dtReceive);
            // Blocks about two seconds per qualifying adapter; utilization is discarded.
            CountNetwork.GetNetworkUsage(out _, out usageSent, out usageReceive);
            Console.WriteLine("{0}", dtSent);
            Console.WriteLine("{0}", dtReceive);

            //In gia tri usagesent, usagerecv
            Console.WriteLine("{0}", usageSent);
            Console.WriteLine("{0}", usageReceive);
        }
    }
}
