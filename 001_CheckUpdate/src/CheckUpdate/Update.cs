/*
 * Decides whether a newer agent build is available, caching the answer and the next check time in
 * a per-user registry key. Check reads that cache and calls OnlineCheck only when no newer version
 * is recorded, the check time has passed and a network is up. OnlineCheck sends the OS tag,
 * bitness, current version and serial to an update service, deserializes the JSON reply into Item,
 * exposes its url and version, and schedules the next check. versioncompare decides whether the
 * server version is higher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Microsoft.Win32;
using System.Net;
using System.Web.Script.Serialization;
using EldaTia;

namespace CheckUpdate
{
    public class Update
    {
        string os
        {
          get
          {
                // Windows 10 stores an integer major version here; older systems fall back to the
                // product name text, which is then searched for "10", "7" and "8" in that order.
                object v = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null)
                    ?? Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null);//before Windows 10, e.g. "Windows 7 Professional"
                if (v != null)
                    if (v.ToString().Contains("10"))
                        return ("win10");
                    else if (v.ToString().Contains("7"))
                        return ("win7");
                    else if (v.ToString().Contains("8"))
                        return ("win8");
                    else
                        return ("unknow");
                else
                    return ("unknow");
          }


        }
        static string os_type
        {
            get
            {
                // A 64-bit process has 8-byte pointers, and a 32-bit process on 64-bit Windows
                // sees PROCESSOR_ARCHITEW6432 set, so both report x64.
                if (8 == IntPtr.Size
        || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                    return ("x64");
                else
                    return ("x86");
            }
        }


        RegistryKey AppReg;

        string newURL = "";


        public string NewURL
        {
            get
            {
                // An empty string means no query has been made yet; a failed query stores a null
                // url, which is not empty, so it is not retried here.
                if (this.newURL == "")
                    OnlineCheck();

                return this.newURL;
            }
        }

        public string NewVer { get; private set; }


        private class Item
        {
            public string uuid { get; set; }
            public string version { get; set; }
            public string release_date { get; set; }
            public string os { get; set; }
            public string os_type { get; set; }
            public string url { get; set; }


        }
        private Item Latest { get; set; }

        public Update()
        {
            // OpenSubKey returns null when the key is missing, which is why Check tries to open it
            // again.
            AppReg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Constant.prefKey, true);
        }

        public bool Check()
        {
            AppReg = AppReg ?? Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Constant.prefKey, true);

            bool result = false;
            // A stored value equal to this one fixed timestamp is moved seven days ahead instead
            // of being treated as due.
            if(AppReg.GetValue("NextCheckTime") != null && AppReg.GetValue("NextCheckTime").ToString() == "2018/02/08 00:00:00")
            {
                AppReg.SetValue("NextCheckTime", DateTime.Now.AddDays(7).ToString());
            }
            var nextCheck = AppReg.GetValue("NextCheckTime") ?? DateTime.Now.ToString();

            // A missing flag counts as true, so a fresh key reports an update without going
            // online.
            var newVer = AppReg.GetValue("NewerVersionExist") ?? true;//when check if OTA exists, record the status to registry


            // Once true is written below, later calls keep returning true without querying, since
            // OnlineCheck never resets this flag.
            if (Boolean.Parse(newVer.ToString()) == true)
                result = true;
            else if (DateTime.Parse(nextCheck.ToString()) < DateTime.Now && NetworkInterface.GetIsNetworkAvailable() == true)//avoid load UI too slow
                result = OnlineCheck();

            AppReg.SetValue("NewerVersionExist", result);


            return result;
        }


        public bool  OnlineCheck()
        {
            var myver = AppReg.GetValue("OTAVer");
            if (myver == null)
                myver = "new";

            var Sn = AppReg.GetValue("SerialNumber");
            if (Sn == null)
                Sn = "";

            var url = string.Format(Constant.otaDomain + "/api/agent/list?os={0}&os_type={1}&rand={2}&myver={3}&sn={4}&agent_type={5}", this.os, os_type, DateTime.Now.ToString("yyyyMMddHHmmss"), myver, Sn, Constant.isCommercialVersion ? 1 : 0);

            WebClient client = new WebClient();

            try
            {
                 var Datas = client.DownloadData(url);
                 Latest = (new JavaScriptSerializer()).Deserialize<Item>((System.Text.Encoding.UTF8.GetString(Datas)));
            }
            catch
            {
                // Any download or parse failure yields an empty Item, so url and version become
                // null and the method returns false, while the next check time is still advanced.
                Latest = new Item(); 
            }
            client.Dispose();
           

            newURL = Latest.url;


            NewVer = Latest.version;

            var checkInterval = AppReg.GetValue("CheckInterval") ?? "7";

            AppReg.SetValue("NextCheckTime", DateTime.Now.AddDays(int.Parse(checkInterval.ToString())));


            return Latest.version != null && versioncompare(myver.ToString(), Latest.version);
        }




        public static bool versioncompare(string p1, string p2)
        {
             try
             {
                 string s1 = string.Empty;
                 string s2 = string.Empty;

                 foreach (string str in p1.Split('_')[1].Split('.'))
                 {
                     s1 += str.PadLeft(3, '0');
                 }
                 foreach (string str in p2.Split('_')[1].Split('.'))
                 {
                     s2 += str.PadLeft(3, '0');
                 }
                 //刪掉build。2.6.1.6
                 s1 = s1.Remove(s1.Length - 3, 3);

                 s2 = s2.Remove(s2.Length - 3, 3);


                 if (int.Parse(s1) < int.Parse(s2))
                 {
                     return true;
                 }
                 else
                 {
                     return false;
                 }
             }
             catch
             {
                     return p1 != p2;
             }
            
        
        }


    }


  


}
