namespace iikoServiceControl.Models
{
    /// <summary>
    /// Общие сведения о сервере iiko для отправки на сервер разработчика
    /// </summary>
    public interface IiikoService
    {
        /// <summary>
        /// Сокращенное название сервера
        /// </summary>
        string ServiceName { get; set; }
        /// <summary>
        /// Номер порта в диапазоне от 0 до 65535
        /// </summary>
        uint PortNumber { get; set; }
        /// <summary>
        /// Имя в telegram
        /// </summary>
        string TelegramServiceName { get; set; }
        /// <summary>
        /// Id группы телеграм для бота
        /// </summary>
        long ChatId { get; set; }
    }
}
