using System;
using System.Linq;

namespace iikoServiceControl.Models
{
    /// <summary>
    /// Таймеры службы
    /// </summary>
    public static class Timer
    {
        private static System.Timers.Timer everyDayTimer;

        private static System.Timers.Timer rabbittCheckTimer;

        private static System.Timers.Timer updateTimer;

        /// <summary>
        /// Ежедневный таймер: удаление старых логов при запуске и раз в сутки
        /// </summary>
        public static void EveryDayTimer()
        {
            Logger.DeletOldLogs();
            everyDayTimer = new System.Timers.Timer(TimeSpan.FromDays(1).TotalMilliseconds);
            everyDayTimer.Elapsed += (sender, e) => Logger.DeletOldLogs();
            everyDayTimer.Start();
        }

        /// <summary>
        /// Таймер проверки консьюмеров RabbitMQ каждые RabbittCheckFrequency минут
        /// </summary>
        public static void RabbittCheckTimer()
        {
            rabbittCheckTimer = new System.Timers.Timer(TimeSpan.FromMinutes(AppConfig.RabbittCheckFrequency).TotalMilliseconds);
            rabbittCheckTimer.Elapsed += (sender, e) =>
            {
                foreach (var service in IikoService.ServicesList.Where(x => x.CanBeCheckedConsumers))
                {
                    IikoService.CheckConsumers(service);
                }
            };
            rabbittCheckTimer.Start();
        }

        /// <summary>
        /// Таймер обновления: через минуту после запуска, затем раз в сутки
        /// </summary>
        public static void UpdateTimer()
        {
            if (updateTimer != null)
            {
                return;
            }
            updateTimer = new System.Timers.Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
            updateTimer.Elapsed += (sender, e) =>
            {
                updateTimer.Interval = TimeSpan.FromDays(1).TotalMilliseconds;
                InstanceService.Update();
            };
            updateTimer.Start();
        }
    }
}
