using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Net;

namespace iikoServiceControl.Models
{
    /// <summary>
    /// Запись информации о сервере
    /// </summary>
    public class ServiceInfo : IiikoService
    {
        /// <summary>
        /// Сокращенное название сервера
        /// </summary>
        public string ServiceName { get; set; }        
        /// <summary>
        /// Номер порта в диапазоне от 0 до 65535
        /// </summary>
        public uint PortNumber { get; set; }
        /// <summary>
        /// Логин в iiko
        /// </summary>
        public string IikoLogin { get; set; }
        /// <summary>
        /// Пароль в iiko
        /// </summary>
        public string IikoPass { get; set; }
        /// <summary>
        /// Имя в telegram
        /// </summary>
        public string TelegramServiceName { get; set; }                
        /// <summary>
        /// windows сервис tomcat - сервера
        /// </summary>
        public ServiceController TomcatService { get; set; }
        /// <summary>
        /// Сatus Сервера
        /// </summary>
        public string ServiceStatus { get; set; }
        /// <summary>
        /// Процесс томката Сервера
        /// </summary>
        public Process TomcatProcess { get; set; }
        /// <summary>
        /// ID процесса
        /// </summary>
        public int ServiceProcessId { get; set; }
        /// <summary>
        /// Путь к серверу
        /// </summary>
        public string ServicepPath { get; set; }
        /// <summary>
        /// Время запуска
        /// </summary>
        public DateTime? ServiceStartTime { get; set; }
        /// <summary>
        /// Время остановки
        /// </summary>
        public DateTime? ServiceStopTime { get; set; }
        /// <summary>
        /// Сервис останавливается
        /// </summary>
        public bool IsStopping { get; set; }
        /// <summary>
        /// Сервис запускается
        /// </summary>
        public bool IsStarting { get; set; }
        /// <summary>
        /// Id группы телеграм для бота
        /// </summary>
        public long ChatId { get; set; }
        /// <summary>
        /// Период запросов сервера о готовности в минутах
        /// </summary>
        public double RetryTime { get; set; }
        /// <summary>
        /// COOKIE сервера для авторизации http запросов
        /// </summary>
        public CookieContainer ServiceCookies { get; set; }
        /// <summary>
        /// Счетчик восстановления консьюмеров
        /// </summary>
        public uint TrysOfRestartConsumers { get; set; }
        /// <summary>
        /// Указывает, можно ли по умолчанию автоматически перезапускать консьюмеров, если они упали
        /// </summary>
        public bool CanBeCheckedConsumers { get; set; } 
        /// <summary>
        /// Указывает, было ли произведено успешное подключение к iiko
        /// </summary>
        public bool IsAuthorizedInWebInterface { get; set; }
        /// <summary>
        /// Можно ли отправлять уведомления из этого сервиса
        /// </summary>
        public bool CanSentMessage { get; set; }
    }    
}
