/*
 * Windows service host whose OnStart sets the shared static path, version and instance reference,
 * then starts the other parts in order: logging, configuration, the status report, the Telegram
 * bot and the timers. The order matters because Logger builds its paths from ServicePath, and
 * AppConfig.Read must fill the settings and server list before SendInfo reads them and before they
 * decide which timers start. Any exception during start is logged as a warning and the remaining
 * steps are skipped.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using iikoServiceControl.Models;

namespace iikoServiceControl
{
    public class Service1:ServiceBase
    {
        /// <summary>
        /// Folder of the running executable; logs and the self-update files live under it.
        /// </summary>
        public static string ServicePath;
        public static Service1 ThisService;
        /// <summary>
        /// ProductVersion of the executable, compared with the server's version in InstanceService.
        /// </summary>
        public static string Version;
        private IContainer components = null;
        public Service1()
        {
            InitializeComponent();
            CanStop = true;
            CanPauseAndContinue = false;
            AutoLog = true;
            ThisService = this;
        }
        public void StopService()
        {
        }
        /// <summary>
        /// При запуске
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            try
            {
                //Получение пути нахождения exe файла службы.
                FileInfo exeFile = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                ServicePath = exeFile.DirectoryName;
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(exeFile.FullName);
                Version = myFileVersionInfo.ProductVersion;

                Logger.NewRequestMain();
                Logger.Info("Запуск службы ");
                Logger.Info("Текущая версия сборки - " + Version + " ");
                Logger.NewRequestMain();
                AppConfig.Read();
                InstanceService.SendInfo();
                // The default token "0" means no bot is configured.
                if(AppConfig.telegramBotToken != "0")
                {
                    Logger.Info("Telegram Bot Token= ***");                   
                    TelegramBot.Start();
                }
                else
                {
                    Logger.Warning("Задайте корректно TelegramBotToken");
                }
                Models.Timer.EveryDayTimer();//Запуск таймера ежедневного запуска
                // A frequency of 0 leaves the Rabbitt check timer off.
                if(AppConfig.RabbittCheckFrequency != 0)
                {
                    Models.Timer.RabbittCheckTimer();
                }
                if(AppConfig.AutoUpdate)
                {
                    Models.Timer.UpdateTimer();
                }
            }
            catch(Exception ex)
            {
                Logger.Warning(ex.Message + "\n" + ex.StackTrace + "\n" + ex.Source);
            }
        }
        protected override void OnStop()
        {
            Logger.NewRequestMain();
            Logger.Info("Остановка службы");
            Logger.NewRequestMain();
            // Uses the same token test as OnStart to decide whether to stop the bot.
            if(AppConfig.telegramBotToken != "0")
            {
                TelegramBot.Stop();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "iikoServiceControl";
        }
    }
}
