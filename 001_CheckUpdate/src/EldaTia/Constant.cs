/*
 * Holds fixed settings for the client: a trial flag and a product code read from the current
 * user's registry, plus server addresses, app identifiers and paths. The trial flag is read from
 * the registry again on every access, with nothing cached. The member, update, chat-service and
 * app-id getters, and the official-server flag, call it each time to choose between a test value
 * and a production value. Any failure to read the registry falls back to a default instead of
 * throwing.
 */
using CheckUpdate;
using Microsoft.Win32;
namespace EldaTia
{
    class Constant
    {
        /// <summary>
        /// Reads the value under HKEY_CURRENT_USER\prefKey on each get, so a registry change shows
        /// up on the next read without restarting.
        /// </summary>
        public static bool isTrialVersion
        {
            get
            {
                // A missing key makes OpenSubKey return null and the dereference throws, which
                // lands in the catch. So does a stored value bool.Parse rejects: "True" or "true"
                // give true, but "1" gives false.
                try
                {
                    return bool.Parse(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(prefKey, true).GetValue("isTrialVersion").ToString());
                }
                catch
                {
                    return false;
                }
            }
        }

        public static string ProductCode
        {
            get
            {
                try
                {
                    // Like the trial flag, a missing key or missing value yields an empty string
                    // instead of an exception.
                    return Microsoft.Win32.Registry.CurrentUser.OpenSubKey(prefKey, true).GetValue("ProductCode").ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        public static string AppKeyName
        {
            get
            {
                return "GamingWizard";
            }
        }

        public static string OOBEOTAVer = "OtaAgent_9.9.9.9_20281231";


        /// <summary>
        /// This is a public mutable field, and both registry getters read it at each access, so
        /// assigning it changes which subkey they open.
        /// </summary>
        public static string prefKey = "GamingWizardClient";
        
        public static string MyControlCenterCode
        {
            get
            {
                return "{B62409AB-421C-4004-BDFA-2CE25BDC9EFF}_is1";
            }
        }

     

        public static string gamingCenterLocation
        {
            get
            {
                return "C:\\Program Files\\OEM\\LightMaster\\CallAppPath.exe";
            }
        }


        private static bool? _isCommercialVersion = null;
        /// <summary>
        /// //for commercial product , its true. for consumer, its false
        /// </summary>
        public static bool isCommercialVersion
        {
            get 
            {
                // The getter returns false unconditionally, so per the summary above the product
                // always reports as consumer.
                return false;
            }
        }

        public static string memberDomain
        {
            get
            {
                // Trial installs get the test address and everything else, including a failed
                // registry read, gets the production one.
                if (isTrialVersion)
                {
                    return "http://203.0.113.10:9999";
                }
                else
                {
                    return "http://member.example";
                }
            }
        }

        public static string otaDomain
        {
            get
            {
                if (isTrialVersion)
                {
                    return "http://203.0.113.11:9999";
                }
                else
                {
                    return "http://ota.example";
                }
            }
        }


        /// <summary>
        /// document location
        /// </summary>
        public static string pdfLocation
        {
            get
            {
                return "pdf";
            }
        }

        /// <summary>
        /// Both chat URLs differ only in skillId and end with "info=", so a caller appends its own
        /// value.
        /// </summary>
        public static string chatUrl1 = "http://v2.live800.com/live800/chatClient/chatbox.jsp?companyID=YOUR_COMPANY_ID&skillId=7050&configID=YOUR_CONFIG_ID&jid=YOUR_JID&codeType=custom&info=";

        public static string chatUrl2 = "http://v2.live800.com/live800/chatClient/chatbox.jsp?companyID=YOUR_COMPANY_ID&skillId=7049&configID=YOUR_CONFIG_ID&jid=YOUR_JID&codeType=custom&info=";


        public static string wechatDomain
        {
            get
            {
                if (isTrialVersion)
                {
                    return "http://chatmember-test.example";
                }
                else
                {
                    return "http://service.example";
                }
            }
        }

        public static string wechatAPPID
        {
            get
            {
                if (isTrialVersion)
                {
                    return "YOUR_WECHAT_TEST_APPID";
                }
                else
                {
                    return "YOUR_WECHAT_APPID";
                }
            }
        }


        public static string noticeDomain
        {
            get
            {
                return "http://push.example";
            }
        }

        public static string noticeDomain2
        {
            get
            {
                // Same host as noticeDomain but without the scheme, and neither depends on the
                // trial flag.
                return "push.example";
            }
        }

        public static bool isOfficalServer
        {
            get
            {
                // Always the negation of isTrialVersion, so it is true whenever the registry read
                // fails.
                if (isTrialVersion)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

    }
}
