// Stand-in for the OTA server that Update.OnlineCheck asks (GET /api/agent/list): it answers with the
// newest release in releases.json, beside it, whose os, os_type and agent_type fit the query, or 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace OtaServer
{
    class Release
    {
        public string uuid { get; set; }
        public string version { get; set; }
        public string release_date { get; set; }
        public string os { get; set; }
        public string os_type { get; set; }
        public int agent_type { get; set; }
        public string url { get; set; }
    }

    class Program
    {
        static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + args[0] + "/");
            listener.Start();
            var serializer = new JavaScriptSerializer();
            string listFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "releases.json");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                var query = context.Request.QueryString;
                Release newest = null;
                if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/api/agent/list")
                    newest = serializer.Deserialize<List<Release>>(File.ReadAllText(listFile))
                        .Where(r => r.os == query["os"] && r.os_type == query["os_type"] && r.agent_type.ToString() == query["agent_type"])
                        .OrderByDescending(r => new Version(r.version.Split('_')[1]))
                        .FirstOrDefault();

                if (newest == null)
                    context.Response.StatusCode = 404;
                else
                {
                    byte[] body = Encoding.UTF8.GetBytes(serializer.Serialize(new { newest.uuid, newest.version, newest.release_date, newest.os, newest.os_type, newest.url }));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }
    }
}
