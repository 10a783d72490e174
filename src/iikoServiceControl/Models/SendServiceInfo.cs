/*
 * Status payload holding the given server list itself, not a copy, and the bot token read from
 * AppConfig at construction.
 */
using System.Collections.Generic;

namespace iikoServiceControl.Models
{
    /// <summary>
    /// Класс для теправки запроса о состоянии сервиса
    /// </summary>
    class SendServiceInfo
    {
        public string TelegramBotKey { get; set; }

        public List<IiikoService> ControlServices { get; set; }

        public SendServiceInfo(List<IiikoService> iikoServiceInfoList)
        {
            ControlServices = iikoServiceInfoList;
            TelegramBotKey = AppConfig.telegramBotToken;
        }
    }
}
