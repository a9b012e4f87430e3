using System;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace Network
{
    public class GetNetworkUtility
    {
        public const int TimerInterval = 2000;
        private const int TimerIntervalInSeconds = 2;
        public static int detectcn = 0;                          // Chỉ số card mạng đang được sử dụng
        private static long bytesRX = -1;              // Byte nhận data
        private static long bytesTX = -1;              // Byte gửi data
        private static NetworkInterface[] interfaces;        // card mạng
        static readonly string[] SizeSuffixes =
                   { "Bps", "KBps", "MBps", "GBps", "TBps", "PBps", "EBps", "ZBps", "YBps" };

        // Khởi tạo card mạng
        public static void speedInit()
        {
            try
            {
                // Reset so that calling speedInit again rescans from the first adapter.
                detectcn = 0;

                // NetworkIsAvalibe
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    // Get all card mạng
                    interfaces = NetworkInterface.GetAllNetworkInterfaces();

                    //Xác định card mạng đang được sử dụng
                    foreach (NetworkInterface net in interfaces)
                    {
                        // check status card đang được sử dụng
                        if (net.OperationalStatus == OperationalStatus.Up)
                        {
                            //check type 
                            if (net.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || net.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                            {
                                //check Statistics
                                IPv4InterfaceStatistics statistics = net.GetIPv4Statistics();

                                //Card đã nhận và gửi data
                                if ((statistics.BytesReceived > 0) && (statistics.BytesSent > 0))
                                {
                                    break;
                                }
                            }
                        }
                        // Runs only when the adapter is not picked, so after the loop detectcn is
                        // the index of the chosen adapter. If none qualifies it ends up equal to
                        // interfaces.Length.
                        detectcn++;
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("speedInit Exception, " + ex.Message);

            }
        }

        // Define size
        private static void FormatSpeed(long value, ref int size, ref string unit, int decimalPlaces = 0)
        {
            // See how many decimal(thập phân) places are allowed
            if (decimalPlaces < 0) { throw new ArgumentOutOfRangeException("decimalPlaces"); }

            // check neg value
            if (value < 0) { FormatSpeed(-value, ref size, ref unit, decimalPlaces); size = -size; return; }


            // check value = 0
            if (value == 0) { size = 0; unit = SizeSuffixes[0]; return; }


            // Xác định đơn vị đo lường
            int mag = (int)Math.Log(value, 1024);
            // 1L << (mag * 10) is 1024^mag. For 1,536,000 B/s, mag is 2 and the adjusted size is
            // about 1.46, shown in MBps.
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));

            // Rolls up to the next unit when the rounded value would reach 1000. For example,
            // 1,023,900 B/s is 999.9 KBps, which rounds to 1000, so it becomes about 0.98 MBps.
            if (Math.Round(adjustedSize, decimalPlaces) >= 1000)
            {
                mag += 1;
                adjustedSize /= 1024;
            }

            size = (int)Math.Round(adjustedSize, decimalPlaces);

            unit = SizeSuffixes[mag];
        }

        // Get data card mạng
        public void GetNetwork(out double dataSent, out double dataReceived)
        {
            dataSent = 0;
            dataReceived = 0;

            int sentSize = 0;
            string sentUnit = SizeSuffixes[0];
            int receivedSize = 0;
            string receivedUnit = SizeSuffixes[0];

            try
            {
                // Uses the adapter index that speedInit picked.
                IPv4InterfaceStatistics statistics = interfaces[detectcn].GetIPv4Statistics();

                // false if first time get data
                if (bytesTX != -1)
                {
                    //Calculate data sent/2s
                    FormatSpeed((statistics.BytesSent - bytesTX) / TimerIntervalInSeconds, ref sentSize, ref sentUnit, 0);
                    // The number in its unit, turned back into bytes/s.
                    dataSent = sentSize * Math.Pow(1024, Array.IndexOf(SizeSuffixes, sentUnit));

                    //Calculate data recive/2s
                    FormatSpeed((statistics.BytesReceived - bytesRX) / TimerIntervalInSeconds, ref receivedSize, ref receivedUnit, 0);
                    dataReceived = receivedSize * Math.Pow(1024, Array.IndexOf(SizeSuffixes, receivedUnit));
                }

                // save data
                bytesTX = statistics.BytesSent;
                bytesRX = statistics.BytesReceived;

            }
            catch (Exception ex)
            {
                Console.WriteLine("IPv4InterfaceStatistics Exception, " + ex.Message);
            }
        }

        // Sử dụng hàm này để xác định tổng data sent, recieve
        public void GetNetworkUsage(out double utilization, out double dataSent, out double dataReceived)
        {
            utilization = 0.0;
            dataSent = 0;
            dataReceived = 0;

            //Get card mạng
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            //Xác định card mạng đang được sử dụng
            foreach (NetworkInterface ni in interfaces)
            {
                double sent, received;
                //Lấy status của card mạng
                if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel && !ni.Description.Contains("Hyper-V"))
                {
                    //Get phần trăm data chạy qua card mạng, dataSent, dataReceived
                    utilization += GetNetworkUtilization(ni.Description, out sent, out received);
                    dataSent += sent;
                    dataReceived += received;
                }
            }
        }
        // Tính % băng thông card mạng đang sử dụng
        public static double GetNetworkUtilization(String networkCard, out double dataSent, out double dataReceived)
        {
            // These replacements turn the adapter description into the form used for performance
            // counter instance names.
            networkCard = networkCard.Replace("\\", "_");
            networkCard = networkCard.Replace("/", "_");
            networkCard = networkCard.Replace("(", "[");
            networkCard = networkCard.Replace(")", "]");
            networkCard = networkCard.Replace("#", "_");
            PerformanceCounter nc = new PerformanceCounter("Network Interface", "Current Bandwidth", networkCard);                    //NIC bandwidth
            float bandwidth = nc.NextValue();
            PerformanceCounter pcSent = new PerformanceCounter("Network Interface", "Bytes Sent/sec", networkCard);                   //Sent bytes per second
            PerformanceCounter pcRecv = new PerformanceCounter("Network Interface", "Bytes Received/sec", networkCard);               //Received bytes per second
            // The first read of a rate counter only starts it and answers 0.
            pcSent.NextValue();
            pcRecv.NextValue();

            float sentRate = 0;
            float recvRate = 0;
            // Ten samples, one each tenth of TimerInterval, are summed and then divided by 10 to give an average.
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(TimerInterval / 10);
                sentRate = sentRate + pcSent.NextValue();
                recvRate = recvRate + pcRecv.NextValue();
            }

            // Both outputs are the ten-sample averages in bytes/s.
            dataSent = (double)sentRate / 10;
            dataReceived = (double)recvRate / 10;
            nc.Dispose();
            pcSent.Dispose();
            pcRecv.Dispose();

            // Multiplying by 8 turns bytes into bits to match Current Bandwidth in bits/s. For
            // example, an average of 125,000 B/s is 1,000,000 bit/s, which on a
            // 100,000,000 bit/s link is 1%.
            return (8 * (dataSent + dataReceived) / bandwidth * 100);
        }
    }
}
