// Stand-in for an iiko RMS server's web interface, not iiko's code: a login with a session cookie
// and the RabbitMQ consumers, kept in memory, that iikoServiceControl checks and restarts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace Stubs
{
    public class IikoRmsStub
    {
        /// <summary>Consumer name: running.</summary>
        public readonly Dictionary<string, bool> Consumers = new Dictionary<string, bool>
        {
            { "resto.orders", true }, { "resto.documents", true }, { "resto.stoplist", true }
        };

        private readonly HashSet<string> sessions = new HashSet<string>();

        private readonly string login, password;

        public IikoRmsStub(int port, string login, string password)
        {
            this.login = login;
            this.password = password;
            Program.Serve(port, Handle);
        }

        /// <summary>Stops the first running consumer and gives its name.</summary>
        public string StopConsumer()
        {
            lock (Consumers)
            {
                string name = Consumers.First(x => x.Value).Key;
                Consumers[name] = false;
                return name;
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == "/resto/j_spring_security_check")
            {
                Dictionary<string, string> form = Program.Body(context).Split('&').Select(x => x.Split('='))
                    .ToDictionary(x => x[0], x => Uri.UnescapeDataString(x.Length > 1 ? x[1] : ""));
                if (form.ContainsKey("j_username") && form["j_username"] == login && form.ContainsKey("j_password") && form["j_password"] == password)
                {
                    string session = Guid.NewGuid().ToString("N");
                    lock (sessions) sessions.Add(session);
                    context.Response.AppendHeader("Set-Cookie", "JSESSIONID=" + session + "; Path=/");
                    Program.Answer(context, 200, "");
                }
                else
                {
                    Program.Answer(context, 401, "");
                }
                return;
            }
            // Not an iiko route: this stub's own control hook. It is answered before the session
            // check and stops one running consumer, returning its name.
            if (path == "/stub/stopConsumers")
            {
                Program.Answer(context, 200, StopConsumer());
                return;
            }
            Cookie cookie = context.Request.Cookies["JSESSIONID"];
            bool authorized;
            lock (sessions) authorized = cookie != null && sessions.Contains(cookie.Value);
            if (!authorized)
            {
                Program.Answer(context, 401, "");
            }
            else if (path == "/resto/service/maintance/rabbitmq/consumers")
            {
                lock (Consumers) Program.Answer(context, 200, JsonConvert.SerializeObject(Consumers.Select(x => new { name = x.Key, running = x.Value })));
            }
            else if (path == "/resto/service/maintance/rabbitmq/restart" && context.Request.HttpMethod == "POST")
            {
                lock (Consumers) foreach (string name in Consumers.Keys.ToList()) Consumers[name] = true;
                Console.WriteLine("consumers restarted");
                Program.Answer(context, 200, "");
            }
            else
            {
                Program.Answer(context, 404, "");
            }
        }
    }
}
