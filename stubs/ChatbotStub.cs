// Stand-in for the maker's chatbot server, not its code: takes the instance info and the errors
// that iikoServiceControl posts, and offers the build given on the command line as the update.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace Stubs
{
    public class ChatbotStub
    {
        /// <summary>The build offered as the update; null: no update.</summary>
        public string BuildPath;

        public readonly List<string> InfoUpdates = new List<string>();

        public readonly List<string> ErrorUpdates = new List<string>();

        public ChatbotStub(int port)
        {
            Program.Serve(port, Handle);
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == "/iikoServiceControl/Instance/infoUpdates")
            {
                Keep(InfoUpdates, path, Program.Body(context));
                string version = BuildPath == null ? "" : FileVersionInfo.GetVersionInfo(BuildPath).ProductVersion;
                Program.Answer(context, 200, JsonConvert.SerializeObject(new { Version = version }));
            }
            else if (path == "/iikoServiceControl/error/updates")
            {
                Keep(ErrorUpdates, path, Program.Body(context));
                Program.Answer(context, 200, "");
            }
            else if (path == "/iikoServiceControl/Instance/download" && BuildPath != null)
            {
                byte[] build = File.ReadAllBytes(BuildPath);
                context.Response.ContentType = "application/octet-stream";
                context.Response.OutputStream.Write(build, 0, build.Length);
                context.Response.Close();
            }
            else
            {
                Program.Answer(context, 404, "");
            }
        }

        private static void Keep(List<string> list, string path, string body)
        {
            Console.WriteLine(path + ": " + body);
            lock (list) list.Add(body);
        }
    }
}
