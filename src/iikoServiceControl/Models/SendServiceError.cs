/*
 * Error payload pairing the given server object with the error text and the bot token read from
 * AppConfig at construction.
 */
namespace iikoServiceControl.Models
{
    /// <summary>
    /// Класс для теправки запроса о состоянии сервиса
    /// </summary>
    class SendServiceError
    {
        public string TelegramBotKey { get; set; }

        public IiikoService ControlService { get; set; }

        public string ErrorMessage { get; set; }

        public SendServiceError(IiikoService controlService, string errorMessage)
        {
            ControlService = controlService;
            TelegramBotKey = AppConfig.telegramBotToken;
            ErrorMessage = errorMessage;
        }
    }
}
