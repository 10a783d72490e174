/*
 * Loads the service settings from the executable's appSettings into static fields and builds the
 * list of monitored servers. Read first writes each missing key with a default through
 * CreateParams, then parses the global values, then turns every tomcat-chatName_N entry into a
 * ServiceInfo appended to the shared IikoService.ServicesList. Service1.OnStart calls Read before
 * SendInfo and before choosing which timers to start, so those steps see the parsed values. A
 * parse failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace iikoServiceControl.Models
{
    public static class AppConfig
    {

        /// <summary>
        /// The default written for a missing key is "0", which Service1 treats as no bot
        /// configured.
        /// </summary>
        public static string telegramBotToken;

        public static int KeepLogsDays;

        /// <summary>
        /// Service1 starts the Rabbitt check timer only when this is non-zero.
        /// </summary>
        public static double RabbittCheckFrequency;

        public static bool AutoUpdate;

        /// <summary>
        /// Identifies this installation in every report built by SendService.
        /// </summary>
        public static Guid InstanceGuid;

        public static string ServerUrl;

        public static string TelegramApiUrl;
       
        public static void Read()
        {
            try
            {
                //Проверки на наличие ключей
                if(!ConfigurationManager.AppSettings.AllKeys.Contains("InstanceGuid"))
                {
                    // Missing keys get defaults so the reads below find a value; a key that exists
                    // but holds bad text is kept and makes its Parse throw.
                    CreateParams("InstanceGuid", Guid.NewGuid().ToString());
                }
                if (!ConfigurationManager.AppSettings.AllKeys.Contains("TelegramBotToken"))
                {
                    CreateParams("TelegramBotToken", "0");
                }
                if (!ConfigurationManager.AppSettings.AllKeys.Contains("tomcat-chatName_1"))
                {
                    // Template for server 1 in the semicolon format parsed below: name, port,
                    // login, password, chat id, Telegram name, can-send flag, retry time.
                    CreateParams("tomcat-chatName_1", "RMSServer;8080;iiko_login;iiko_password;ID_чата;Название_службы_для_телеграм;true;1");
                }
                if (!ConfigurationManager.AppSettings.AllKeys.Contains("KeepLogsDays"))
                {
                    CreateParams("KeepLogsDays", "10");
                }
                if (!ConfigurationManager.AppSettings.AllKeys.Contains("RabbittCheckFrequency"))
                {
                    CreateParams("RabbittCheckFrequency", "1");
                }
                if (!ConfigurationManager.AppSettings.AllKeys.Contains("AutoUpdate"))
                {
                    CreateParams("AutoUpdate", "true");
                }                
                if (!ConfigurationManager.AppSettings.AllKeys.Contains("ServerUrl"))
                {
                    CreateParams("ServerUrl", "https://chatbot.example");
                }
                if (!ConfigurationManager.AppSettings.AllKeys.Contains("TelegramApiUrl"))
                {
                    CreateParams("TelegramApiUrl", "https://api.telegram.org");
                }
               
                telegramBotToken = ConfigurationManager.AppSettings["TelegramBotToken"];
                RabbittCheckFrequency = double.Parse(ConfigurationManager.AppSettings["RabbittCheckFrequency"]);
                KeepLogsDays = int.Parse(ConfigurationManager.AppSettings["KeepLogsDays"]);
                AutoUpdate = bool.Parse(ConfigurationManager.AppSettings["AutoUpdate"]);
                InstanceGuid = Guid.Parse(ConfigurationManager.AppSettings["InstanceGuid"]);
                ServerUrl = ConfigurationManager.AppSettings["ServerUrl"];
                TelegramApiUrl = ConfigurationManager.AppSettings["TelegramApiUrl"];

                // Guid.Empty counts as unset: a new GUID is generated and saved, so later starts
                // reuse it.
                if(InstanceGuid == Guid.Empty)
                {
                    InstanceGuid = Guid.NewGuid();
                    CreateParams("InstanceGuid", InstanceGuid.ToString());
                }

                //номера томкатов
                List<int> tomcatNumbers = new List<int>();
                //Передачи в лог записей для отладки
                string paramsForLog = null;

                // Collects N from every key containing "tomcat-chatName_" by taking the text after
                // the underscore, e.g. "tomcat-chatName_3" gives 3; a non-numeric suffix throws.
                foreach (var item in ConfigurationManager.AppSettings.AllKeys)
                {
                    if (item.Contains("tomcat-chatName_"))
                    {
                        var itemMas = item.Split('_');
                        tomcatNumbers.Add(int.Parse(itemMas[1]));
                    }
                }
                foreach (var item in tomcatNumbers)
                {
                    // Each entry needs at least eight fields, indexed 0 to 7; fewer makes the
                    // indexing below throw.
                    string[] mas = ConfigurationManager.AppSettings["tomcat-chatName_" + item].Split(';');
                    // Field 3 is the password, so the log line shows *** in its place.
                    paramsForLog += "\ntomcat-chatName_" + item + " " + mas[0] + " " + mas[1] + " " + mas[2] + " " + "***" + " " + mas[4] + " " + mas[5] + " " + mas[6] + " " + mas[7] + ";";
                    ServiceInfo service = new ServiceInfo();
                    service.ServiceName = mas[0];
                    service.PortNumber = uint.Parse(mas[1]);
                    service.IikoLogin = mas[2];
                    service.IikoPass = mas[3];
                    // A chat id still holding the placeholder text (containing "id" or "ид" in any
                    // case) becomes 0; anything else must parse as a long, e.g. "-100123" gives
                    // -100123.
                    service.ChatId = (mas[4].ToLower().Contains("id")|| mas[4].ToLower().Contains("ид")) ? 0 : long.Parse(mas[4]);
                    service.TelegramServiceName = mas[5];
                    service.CanSentMessage = bool.Parse(mas[6]);
                    // Negative retry times are clamped: "-5" gives 0, "2" gives 2.
                    service.RetryTime = double.Parse(mas[7]) <= 0 ? 0 : double.Parse(mas[7]);
                    service.CanBeCheckedConsumers = true;
                    service.IsAuthorizedInWebInterface = false;
                    // Appends to the shared list without clearing it first.
                    IikoService.ServicesList.Add(service);
                }
                Logger.Info("\n|RabbittCheckFrequency=" + RabbittCheckFrequency.ToString() + "\n|TelegramBotToken=***" + "\n|KeepLogsDays=" + KeepLogsDays.ToString() + "\n|Tomcats:" + paramsForLog + "\n |Изменить переменые можно в iikoServiceControl.exe.config в теге appSettings");

            }
            catch (Exception ex)
            {
                Logger.Warning(Newtonsoft.Json.JsonConvert.SerializeObject(ex));
                throw;
            }
        }

        /// <summary>
        /// Writes one key into the executable's config file, replacing any existing value, and is
        /// used both for missing keys and for the regenerated InstanceGuid.
        /// </summary>
        private static void CreateParams(string paramsName, string paramsValue)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            //Add дописывает значение через запятую к уже имеющемуся ключу
            configuration.AppSettings.Settings.Remove(paramsName);
            configuration.AppSettings.Settings.Add(paramsName, paramsValue);
            configuration.Save(ConfigurationSaveMode.Full);
            // Reloads the cached section; without it the reads in Read would not see the key just
            // saved.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
