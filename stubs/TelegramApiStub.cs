// Stand-in for Telegram's Bot API, not Telegram's code: getUpdates and sendMessage for the bot, and
// for a person trying it, /user/sendMessage to write in a chat and /user/messages to read the bot's answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class TelegramApiStub
    {
        private readonly List<JObject> updates = new List<JObject>();

        private readonly Dictionary<long, List<JObject>> sent = new Dictionary<long, List<JObject>>();

        private int lastId;

        public TelegramApiStub(int port)
        {
            Program.Serve(port, Handle);
        }

        /// <summary>Queues a message as if a person wrote it in the chat.</summary>
        public void Write(long chatId, string text)
        {
            lock (updates)
            {
                updates.Add(new JObject { ["update_id"] = Interlocked.Increment(ref lastId), ["message"] = Message(chatId, text, false) });
                Monitor.PulseAll(updates);
            }
        }

        /// <summary>What the bot sent to the chat.</summary>
        public List<string> Messages(long chatId)
        {
            lock (sent) return sent.ContainsKey(chatId) ? sent[chatId].Select(x => (string)x["text"]).ToList() : new List<string>();
        }

        private JObject Message(long chatId, string text, bool fromBot)
        {
            return new JObject
            {
                ["message_id"] = Interlocked.Increment(ref lastId),
                ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["chat"] = new JObject { ["id"] = chatId, ["type"] = chatId < 0 ? "group" : "private" },
                ["from"] = new JObject { ["id"] = fromBot ? 1 : 2, ["is_bot"] = fromBot, ["first_name"] = fromBot ? "bot" : "user" },
                ["text"] = text
            };
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string method = path.Substring(path.LastIndexOf('/') + 1);
            if (path == "/user/messages")
            {
                Program.Answer(context, 200, JsonConvert.SerializeObject(Messages(long.Parse(context.Request.QueryString["chat_id"]))));
                return;
            }
            JObject body = JObject.Parse(Program.Body(context) is string text && text != "" ? text : "{}");
            if (path == "/user/sendMessage")
            {
                Write((long)body["chat_id"], (string)body["text"]);
                Program.Answer(context, 200, "{\"ok\":true}");
            }
            else if (path.StartsWith("/bot") && method == "getUpdates")
            {
                // Any token after /bot is accepted and limit is ignored, so every pending update
                // returns at once; Telegram rejects an unknown token with 401 and returns at most
                // 100 updates per call.
                long offset = (long?)body["offset"] ?? 0;
                DateTime until = DateTime.Now.AddSeconds((int?)body["timeout"] ?? 0);
                JObject[] result;
                lock (updates)
                {
                    updates.RemoveAll(x => (long)x["update_id"] < offset);
                    while (updates.Count == 0 && DateTime.Now < until)
                    {
                        Monitor.Wait(updates, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds));
                    }
                    result = updates.ToArray();
                }
                Program.Answer(context, 200, new JObject { ["ok"] = true, ["result"] = new JArray(result) }.ToString());
            }
            else if (path.StartsWith("/bot") && method == "sendMessage")
            {
                // chat_id is read only as a number from a JSON body, and any chat is accepted;
                // Telegram also takes a channel username string and query or form parameters, and
                // refuses chats the bot cannot reach.
                long chatId = (long)body["chat_id"];
                JObject message = Message(chatId, (string)body["text"], true);
                lock (sent)
                {
                    if (!sent.ContainsKey(chatId)) sent[chatId] = new List<JObject>();
                    sent[chatId].Add(message);
                }
                Console.WriteLine("bot to " + chatId + ": " + body["text"]);
                Program.Answer(context, 200, new JObject { ["ok"] = true, ["result"] = message }.ToString());
            }
            else
            {
                Program.Answer(context, 404, "{\"ok\":false,\"error_code\":404,\"description\":\"Not Found\"}");
            }
        }
    }
}
