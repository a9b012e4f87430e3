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

            // Without a prior speedInit, interfaces has not been filled.
            GetNetworkUtility CountNetwork = new GetNetworkUtility();

            //Lay gia tri dtsend, dtrecv
            CountNetwork.GetNetwork(out dtSent, out dtReceive);
            // On a first call these are always 0, because GetNetwork only records the baseline.
            Console.WriteLine("{0}", dtSent);
            Console.WriteLine("{0}", dtReceive);

            //In gia tri usagesent, usagerecv
            Console.WriteLine("{0}", usageSent);
            Console.WriteLine("{0}", usageReceive);
        }
    }
}
