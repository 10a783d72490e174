/*
 * Writes timestamped lines to daily files under the Logs folder beside the service executable:
 * every message goes to Full-Log_dd-MM-yyyy.log, and warnings and errors are also copied to their
 * own daily files. Error additionally reports the message to the central server through
 * InstanceService.SendError. Paths come from Service1.ServicePath, which OnStart sets before its
 * first log call. DeletOldLogs prunes files by creation time using AppConfig.KeepLogsDays.
 */
using iikoServiceControl;
using iikoServiceControl.Models;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace iikoServiceControl.Models
{
    /// <summary>
    /// Класс позволяющий вести записать лог службы в  файлы
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Информационное сообщение
        /// </summary>
        /// <param name="LogText"></param>
        public static void Info(string LogText)
        {
            // The stamp holds only the time of day; the date is carried by the file name.
            string Level = "[INFO]" + DateTime.Now.ToString(" HH:mm:ss - ");
            Write(Level + LogText, "Info");            
        }
        /// <summary>
        /// Предупреждающее сообщение
        /// </summary>
        /// <param name="LogText"></param>
        public static void Warning(string LogText)
        {
            string level = "[Warning]" + DateTime.Now.ToString(" HH:mm:ss - ");
            Write(level + LogText, "Warning");
        }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        /// <param name="serviceInfo"></param>
        /// <param name="LogText"></param>
        public static void Error(ServiceInfo serviceInfo, string LogText)
        {
            // SendError hands its post to a background task and returns, so the file write below
            // does not wait for the server.
            InstanceService.SendError(serviceInfo, LogText);

            string Level = "[Error]" + DateTime.Now.ToString(" HH:mm:ss - ");
            Write(Level + LogText,"Error");
        }
        /// <summary>
        /// Информационное сообщение о подключении к RABBITMQ
        /// </summary>
        /// <param name="LogText"></param>
        public static void InfoRabbitt(string LogText)
        {
            string Level = "[INFO-Rabbitt]" + DateTime.Now.ToString(" HH:mm:ss - ");
            // Rabbitt messages land only in the full log, since Write copies only "Error" and
            // "Warning" to extra files.
            Write(Level + LogText, "Rabbitt");
        }
        /// <summary>
        /// Разделитель подзапросов в логах
        /// </summary>
        public static void NewRequestSub()
        {         
            Write("------------------------------------------------------------------------------------------------------------------------------------", "NewLine");
        }
        /// <summary>
        /// Разделитель запросов в логах
        /// </summary>
        public static void NewRequestMain()
        {
            Write("************************************************************************************************************************************","NewLine");
        }
        /// <summary>
        /// Запись логов в файл службы
        /// </summary>
        /// <param name="LogText"></param>
        /// <param name="param"></param>
        private static void Write(string LogText, string param)
        {
            // The name uses today's date, so a new file starts each day.
            string path = Service1.ServicePath + "\\Logs\\Full-Log_" + DateTime.Today.ToString("dd-MM-yyyy") + ".log";

            // The folder check sits outside the try, so a failure creating it reaches the caller.
            if (!Directory.Exists(Service1.ServicePath + "\\Logs"))
            {
                Directory.CreateDirectory(Service1.ServicePath + "\\Logs");
            }
            try
            {
                // Any param other than "Error" or "Warning" writes to the full log alone.
                if (param == "Error")
                {
                    string error = Service1.ServicePath + "\\Logs\\Error-Log_" + DateTime.Today.ToString("dd-MM-yyyy") + ".log";
                    //Запись лога ошибок
                    using (StreamWriter writerError = new StreamWriter(error, true, Encoding.Default))
                        writerError.WriteLineAsync(LogText).Wait();
                }
                else if (param == "Warning")
                {
                    string warning = Service1.ServicePath + "\\Logs\\Warning-Log_" + DateTime.Today.ToString("dd-MM-yyyy") + ".log";
                    //Запись лога предупреждений
                    using (StreamWriter writerWarning = new StreamWriter(warning, true, Encoding.Default))
                        writerWarning.WriteLineAsync(LogText).Wait();
                }
                //Запись в общий лог
                using (StreamWriter writer = new StreamWriter(path, true, Encoding.Default)) writer.WriteLineAsync(LogText).Wait();
            }
            catch (Exception)
            {
                //Если возникает ошибка во время записи в лог она пропускается
            }
        }

        /// <summary>
        /// Удаление старых логов
        /// </summary>
        public static void DeletOldLogs()
        {
            try
            {
                Logger.Info("Открываю папку " + Service1.ServicePath + "\\Logs");
                // With KeepLogsDays 10, files created more than ten days before now are deleted.
                DateTime date = DateTime.Now.AddDays(-AppConfig.KeepLogsDays);
                Logger.Info("Удалять логи старше " + date.ToString("dd-MM-yy"));
                Logger.Info("Поиск старых логов");
                // The Info calls above go through Write, which creates the folder if absent, so
                // this listing finds it.
                string[] files = Directory.GetFiles(Service1.ServicePath + "\\Logs");

                bool logDelet = false;

                foreach (var item in files)
                {
                    FileInfo fileInfo = new FileInfo(item);
                    // Matches any name containing ".log" and judges age by creation time, not last
                    // write time.
                    if (fileInfo.CreationTime < date && fileInfo.Name.Contains(".log"))
                    {
                        fileInfo.Delete();
                        logDelet = true;
                        Logger.Info("Удален файл логов: " + fileInfo.Name + " созданный " + fileInfo.CreationTime.ToString());
                    }
                }
                if (!logDelet)
                {
                    Logger.Info("Нет файл логов для удаления!");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
