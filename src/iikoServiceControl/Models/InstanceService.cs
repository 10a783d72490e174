using iikoServiceControl.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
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
                string json = JsonConvert.SerializeObject(new SendService(ConvertToIikoServicesList(IikoService.ServicesList)));
                string Querie = @"https://chatbot.example/iikoServiceControl/Instance/infoUpdates";
                string response = await Task.Run(() => Post(Querie, "application/json", json));
                Logger.Info(response);
                var serviceInfo = JsonConvert.DeserializeObject<InstanceVersion>(response);
                if(serviceInfo.Version != "" && serviceInfo.Version.Contains(".") && serviceInfo.Version != Service1.Version)
                {
                    var arrV = serviceInfo.Version.Split('.');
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
                string json = JsonConvert.SerializeObject(new SendService(new IikoServiceToSent(serviceInfo),errorText));
                string Querie = @"https://chatbot.example/iikoServiceControl/error/updates";
                await Task.Run(() => Post(Querie, "application/json", json));
            }
            catch (Exception e)
            {
                Logger.Warning(JsonConvert.SerializeObject(e));
            }
        }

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
            string response = "";
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Querie);
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = "POST";
                

                if (Json != null)
                {

                    Stream streamWriter = httpWebRequest.GetRequestStream();
                    StreamWriter sw = new StreamWriter(streamWriter);
                    sw.Write(Json); sw.Close();
                }
                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                Stream stream = httpResponse.GetResponseStream();
                StreamReader streamToString = new StreamReader(stream);
                string TypeConfirmation = streamToString.ReadToEnd();
                streamToString.Close();
                response = TypeConfirmation;
            }
            catch (WebException e)
            {
                Logger.Warning("Ошибка метода Post \n " + e.Message + " \n " + e.StackTrace + " \n " + e.Source +" \n");
            }
            return response;
        }
    }
}
