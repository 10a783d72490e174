/*
 * Talks to the central server at AppConfig.ServerUrl: SendInfo posts the monitored server list and
 * arms the update timer when the reply names a newer version, SendError posts one server's error,
 * and Update downloads, swaps in and restarts a newer executable. Both senders wrap the payload in
 * SendService and run Post on a thread-pool task. Post turns a WebException into an empty reply;
 * other failures in these methods are logged as warnings and not rethrown.
 */
using iikoServiceControl.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace iikoServiceControl.Models
{
    public static class InstanceService
    {
        /// <summary>
        /// Отправка метода POST по установленной инфомрации
        /// </summary>
        public static async void SendInfo()
        {
            try
            {
                // The conversion keeps only name, port and chat fields, so logins and passwords
                // are not serialized.
                string json = JsonConvert.SerializeObject(new SendService(ConvertToIikoServicesList(IikoService.ServicesList)));
                string Querie = AppConfig.ServerUrl + "/iikoServiceControl/Instance/infoUpdates";
                string response = await Task.Run(() => Post(Querie, "application/json", json));
                Logger.Info(response);
                // The reply is expected to be JSON carrying a Version string.
                var instanceVersion = JsonConvert.DeserializeObject<InstanceVersion>(response);
                // Compares the first three dot-separated parts numerically; whenever the server's
                // part is larger, the update timer is armed. With server "1.2.5" and current
                // "1.2.3" only the third part triggers; parts that are missing or not numbers are
                // skipped by the empty catch.
                if(instanceVersion.Version != "" && instanceVersion.Version.Contains(".") && instanceVersion.Version != Service1.Version)
                {
                    var arrV = instanceVersion.Version.Split('.');
                    var arrVC = Service1.Version.Split('.');
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            if(int.Parse(arrV[i]) > int.Parse(arrVC[i]))
                            {
                                Timer.UpdateTimer();
                            }
                        }
                        catch (Exception) {}
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warning(JsonConvert.SerializeObject(e));
            }
        }
        public static async void SendError(ServiceInfo serviceInfo, string errorText)
        {
            try
            {
                // Pairs the trimmed copy of the failing server with the error text.
                string json = JsonConvert.SerializeObject(new SendService(new IikoServiceToSent(serviceInfo),errorText));
                string Querie = AppConfig.ServerUrl + "/iikoServiceControl/error/updates";
                await Task.Run(() => Post(Querie, "application/json", json));
            }
            catch (Exception e)
            {
                Logger.Warning(JsonConvert.SerializeObject(e));
            }
        }
        /// <summary>
        /// Загрузка новой сборки службы с сервера, её установка и перезапуск службы
        /// </summary>
        public static void Update()
        {
            try
            {
                string exePath = Service1.ServicePath + "\\iikoServiceControl.exe";
                using (WebClient webClient = new WebClient())
                {
                    // Downloads to a .new file beside the executable, so the running file is
                    // replaced only after the download and version check succeed.
                    webClient.DownloadFile(AppConfig.ServerUrl + "/iikoServiceControl/Instance/download", exePath + ".new");
                }
                string newVersion = FileVersionInfo.GetVersionInfo(exePath + ".new").ProductVersion;
                // System.Version compares part by part, so "1.2.10" is newer than "1.2.9"; a
                // ProductVersion that is not a dotted number throws into the catch.
                if (new Version(newVersion) <= new Version(Service1.Version))
                {
                    File.Delete(exePath + ".new");
                    Logger.Info("Установлена последняя версия сборки - " + Service1.Version);
                    return;
                }
                // File.Move throws when the destination exists, so the previous backup is deleted
                // before the current executable is moved aside and the download takes its name.
                File.Delete(exePath + ".old");
                File.Move(exePath, exePath + ".old");
                File.Move(exePath + ".new", exePath);
                Logger.Info("Служба обновлена с версии " + Service1.Version + " до " + newVersion + ", перезапуск службы");
                // The restart runs in a separate cmd process because stopping the service ends
                // this one; net start then launches the newly placed executable.
                Process.Start(new ProcessStartInfo("cmd", "/c net stop iikoServiceControl & net start iikoServiceControl") { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception e)
            {
                Logger.Warning(JsonConvert.SerializeObject(e));
            }
        }

        /// <summary>
        /// Returns an empty list for null or empty input, never null.
        /// </summary>
        private static List<IiikoService> ConvertToIikoServicesList(List<ServiceInfo> serviceInfoList)
        {
            List<IiikoService> iikoServiceList = new List<IiikoService>();
            if(serviceInfoList != null && serviceInfoList.Count > 0)
            {
                foreach (var item in serviceInfoList)
                {
                    iikoServiceList.Add(new IikoServiceToSent(item));
                }
            }
            return iikoServiceList;
        }
        /// <summary>
        /// Отправка POST запроса на указанный сервер
        /// </summary>
        /// <param name="Querie"></param>
        /// <param name="ContentType"></param>
        /// <param name="Json"></param>
        /// <returns></returns>
        private static string Post(string Querie, string ContentType, string Json)
        {
            // Stays empty when a WebException is caught, which callers receive as the reply.
            string response = "";
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Querie);
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = "POST";
                

                // With null Json the request is sent without writing a body.
                if (Json != null)
                {

                    StreamWriter sw = new StreamWriter(httpWebRequest.GetRequestStream());
                    sw.Write(Json); sw.Close();
                }
                // GetResponse raises WebException for HTTP error statuses as well as connection
                // failures; both are logged below.
                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                StreamReader streamToString = new StreamReader(httpResponse.GetResponseStream());
                response = streamToString.ReadToEnd();
                streamToString.Close();
            }
            catch (WebException e)
            {
                Logger.Warning("Ошибка метода Post \n " + e.Message + " \n " + e.StackTrace + " \n " + e.Source +" \n");
            }
            return response;
        }
    }
}
