/*
 * Runs one shared Telegram bot that answers /status in chats and lets other code post notices to a
 * server's chat. Start builds the client and begins polling with a cancellation token that Stop
 * cancels. SendMessage and the update handler read the same static fields, and SendMessage sends
 * nothing until Start has succeeded. Statuses come from IikoService.ServicesList, matched by chat
 * id.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot;
using Telegram.Bot.Polling;
using Telegram.Bot.Types;

namespace iikoServiceControl.Models
{
    /// <summary>
    /// Telegram бот для чатов серверов
    /// </summary>
    public static class TelegramBot
    {
        private static TelegramBotClient bot;

        private static CancellationTokenSource cancellation;

        /// <summary>
        /// Запуск бота и получения сообщений
        /// </summary>
        public static void Start()
        {
            try
            {
                bot = new TelegramBotClient(new TelegramBotClientOptions(AppConfig.telegramBotToken, AppConfig.TelegramApiUrl));
                cancellation = new CancellationTokenSource();
                bot.StartReceiving(HandleUpdate, HandleError, new ReceiverOptions(), cancellation.Token);
                Logger.Info("Telegram бот запущен");
            }
            catch (Exception e)
            {
                // If building the client or starting polling throws, bot goes back to null, so
                // SendMessage skips sending and Stop returns at once.
                bot = null;
                Logger.Warning(JsonConvert.SerializeObject(e));
            }
        }

        /// <summary>
        /// Остановка бота
        /// </summary>
        public static void Stop()
        {
            if (bot == null)
            {
                return;
            }
            // Cancelling the token ends the polling begun in Start, and clearing bot makes
            // SendMessage stop sending; a second Stop returns at the null check.
            cancellation.Cancel();
            bot = null;
            Logger.Info("Telegram бот остановлен");
        }

        /// <summary>
        /// Отправка уведомления в чат сервера
        /// </summary>
        /// <param name="service"></param>
        /// <param name="text"></param>
        public static void SendMessage(ServiceInfo service, string text)
        {
            try
            {
                // A notice is sent only when the bot has started, notices are allowed for this
                // server, and a chat is set, with a ChatId of 0 treated as no chat.
                if (bot != null && service.CanSentMessage && service.ChatId != 0)
                {
                    // Wait blocks the caller until Telegram answers, and a failure surfaces here
                    // as an exception that is only logged.
                    bot.SendMessage(service.ChatId, service.TelegramServiceName + ": " + text).Wait();
                }
            }
            catch (Exception e)
            {
                Logger.Warning(JsonConvert.SerializeObject(e));
            }
        }

        /// <summary>
        /// Ответ на команду /status: статусы серверов, привязанных к чату
        /// </summary>
        private static async Task HandleUpdate(ITelegramBotClient client, Update update, CancellationToken token)
        {
            Message message = update.Message;
            // Splitting on '@' also accepts the /status@BotName form used in groups; other text
            // and updates without a message are ignored.
            if (message?.Text == null || message.Text.Split('@')[0] != "/status")
            {
                return;
            }
            // Several servers may share one chat and each gets its own line, so two servers bound
            // to one chat produce a two-line reply.
            var services = IikoService.ServicesList.Where(x => x.ChatId == message.Chat.Id).ToList();
            string text = services.Count == 0
                ? "К этому чату не привязан ни один сервер. ID чата: " + message.Chat.Id
                : string.Join("\n", services.Select(x => x.TelegramServiceName + ": " + (x.ServiceStatus ?? "статуса еще нет, консьюмеры не проверялись")));
            await client.SendMessage(message.Chat.Id, text, cancellationToken: token);
        }

        /// <summary>
        /// Ошибки получения сообщений: пауза перед следующим запросом, чтобы не заполнять лог
        /// </summary>
        private static Task HandleError(ITelegramBotClient client, Exception exception, CancellationToken token)
        {
            Logger.Warning("Ошибка Telegram бота: " + exception.Message);
            // The delay takes the token, so Stop also cuts the pause short.
            return Task.Delay(TimeSpan.FromSeconds(10), token);
        }
    }
}
