// Stand-in program, not the maker's code: serves on this machine the servers that iikoServiceControl
// talks to and that cannot be had here (the maker's chatbot server, an iiko RMS server, Telegram's Bot API).
// mono Stubs.exe chatbot=PORT [build=PATH] [iiko=PORT login=LOGIN password=PASSWORD] [telegram=PORT]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    public static class Program
    {
        private static void Main(string[] args)
        {
            Dictionary<string, string> options = args.Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => x[1]);
            if (options.ContainsKey("chatbot"))
            {
                new ChatbotStub(int.Parse(options["chatbot"])) { BuildPath = options.ContainsKey("build") ? options["build"] : null };
            }
            if (options.ContainsKey("iiko"))
            {
                new IikoRmsStub(int.Parse(options["iiko"]), options["login"], options["password"]);
            }
            if (options.ContainsKey("telegram"))
            {
                new TelegramApiStub(int.Parse(options["telegram"]));
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Answers each request on http://localhost:port/ with handle, in its own task.</summary>
        public static void Serve(int port, Action<HttpListenerContext> handle)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on http://localhost:" + port + "/");
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    Task.Run(() =>
                    {
                        try
                        {
                            handle(context);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                            Answer(context, 500, e.Message);
                        }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        public static string Body(HttpListenerContext context)
        {
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        public static void Answer(HttpListenerContext context, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
