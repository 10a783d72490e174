/*
 * Checks, for one configured iiko server at a time, whether its RabbitMQ consumers are running,
 * using the server's web interface on localhost, and asks it to restart them when any have
 * stopped. CheckConsumers keeps the login state and cookies on the ServiceInfo, so one login
 * serves later checks until the server answers 401. That answer clears the flag, and the next call
 * logs in again. Request sends every call with those cookies and returns the status code even for
 * error responses, so callers branch on codes rather than on exceptions. Each outcome is written
 * to ServiceStatus, and restarts are also counted and sent to Telegram.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace iikoServiceControl.Models
{
    /// <summary>
    /// Серверы iiko RMS и проверка их консьюмеров RabbitMQ
    /// </summary>
    public static class IikoService
    {
        /// <summary>
        /// Список серверов из настроек
        /// </summary>
        public static List<ServiceInfo> ServicesList = new List<ServiceInfo>();

        /// <summary>
        /// Проверка консьюмеров RabbitMQ сервера через веб-интерфейс iiko и перезапуск остановленных
        /// </summary>
        /// <param name="service"></param>
        public static void CheckConsumers(ServiceInfo service)
        {
            try
            {
                // The container is created once per server and kept across calls, because the
                // session cookie set at login is what authorizes the later requests.
                if (service.ServiceCookies == null)
                {
                    service.ServiceCookies = new CookieContainer();
                }
                string answer;
                //Авторизация в веб-интерфейсе
                if (!service.IsAuthorizedInWebInterface)
                {
                    string refusal = null;
                    try
                    {
                        // Both values are URL-escaped because they go into a form body; a login or
                        // password containing & or = would otherwise split into extra fields.
                        HttpStatusCode loginStatus = Request(service, "POST", "/resto/j_spring_security_check", "j_username=" + Uri.EscapeDataString(service.IikoLogin) + "&j_password=" + Uri.EscapeDataString(service.IikoPass), out answer);
                        // Request turns HTTP error responses into status codes, so a rejected
                        // login arrives here as a non-OK code; a server that sends no response at
                        // all throws the WebException caught below.
                        if (loginStatus != HttpStatusCode.OK)
                        {
                            refusal = "Ошибка авторизации в веб-интерфейсе iiko (" + (int)loginStatus + "), проверьте логин и пароль";
                        }
                    }
                    catch (WebException e)
                    {
                        refusal = "Сервер не отвечает: " + e.Message;
                    }
                    // On failure the flag stays false, so the next check tries to log in again.
                    if (refusal != null)
                    {
                        service.ServiceStatus = refusal;
                        Logger.Error(service, service.ServiceName + ": " + refusal);
                        return;
                    }
                    service.IsAuthorizedInWebInterface = true;
                }

                // The body is parsed whenever the status is not 401, so another error code whose
                // body is not a JSON array ends in the outer catch.
                if (Request(service, "GET", "/resto/service/maintance/rabbitmq/consumers", null, out answer) == HttpStatusCode.Unauthorized)
                {
                    //Сессия истекла, при следующей проверке авторизация повторится
                    service.IsAuthorizedInWebInterface = false;
                    Logger.InfoRabbitt(service.ServiceName + ": сессия веб-интерфейса истекла");
                    return;
                }
                JArray consumers = JArray.Parse(answer);
                // Every item needs a boolean running and a name, and a missing running fails the
                // cast and goes to the outer catch. Example:
                // [{"name":"a","running":true},{"name":"b","running":false}] gives ["b"].
                List<string> stopped = consumers.Where(x => !(bool)x["running"]).Select(x => (string)x["name"]).ToList();
                if (stopped.Count == 0)
                {
                    // A healthy check resets the counter, so the attempt number in the restart
                    // message counts consecutive checks that found stopped consumers; two such
                    // checks give 1 and 2, and a healthy one returns it to 0.
                    service.TrysOfRestartConsumers = 0;
                    service.ServiceStatus = "Консьюмеры RabbitMQ работают (" + consumers.Count + ")";
                    Logger.InfoRabbitt(service.ServiceName + ": " + service.ServiceStatus);
                    return;
                }
                // The status code of the restart is not read, so the counter and the message below
                // follow every attempt that gets a response.
                Request(service, "POST", "/resto/service/maintance/rabbitmq/restart", "", out answer);
                service.TrysOfRestartConsumers++;
                service.ServiceStatus = "Перезапущены консьюмеры RabbitMQ: " + string.Join(", ", stopped) + ". Попытка восстановления №" + service.TrysOfRestartConsumers;
                Logger.InfoRabbitt(service.ServiceName + ": " + service.ServiceStatus);
                TelegramBot.SendMessage(service, service.ServiceStatus);
            }
            catch (Exception e)
            {
                // Any failure after login, including a JSON parse error, lands here; the status
                // shows the message, the full exception goes to the log, and
                // IsAuthorizedInWebInterface keeps its value.
                service.ServiceStatus = "Ошибка проверки консьюмеров RabbitMQ: " + e.Message;
                Logger.Warning(JsonConvert.SerializeObject(e));
            }
        }

        /// <summary>
        /// Запрос к веб-интерфейсу iiko с cookie сервера
        /// </summary>
        /// <param name="service"></param>
        /// <param name="method"></param>
        /// <param name="address"></param>
        /// <param name="form">тело формы или null</param>
        /// <param name="answer">ответ сервера</param>
        /// <returns>код ответа</returns>
        private static HttpStatusCode Request(ServiceInfo service, string method, string address, string form, out string answer)
        {
            // The host is always localhost, so servers differ only by port.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://localhost:" + service.PortNumber + address);
            httpWebRequest.Method = method;
            httpWebRequest.CookieContainer = service.ServiceCookies;
            // With a null form, as for the GET, no body is written; an empty string, as for the
            // restart, still sets the content type and sends an empty body.
            if (form != null)
            {
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter sw = new StreamWriter(httpWebRequest.GetRequestStream())) sw.Write(form);
            }
            HttpWebResponse httpResponse;
            try
            {
                httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                // HttpWebRequest throws on 4xx and 5xx codes, so the attached response is taken to
                // let callers see codes such as 401. Only when no response exists, for example a
                // refused connection, does the WebException propagate.
                httpResponse = (HttpWebResponse)e.Response;
            }
            // The whole body is read before returning, and disposing the response frees the
            // connection.
            using (httpResponse)
            using (StreamReader streamToString = new StreamReader(httpResponse.GetResponseStream()))
            {
                answer = streamToString.ReadToEnd();
                return httpResponse.StatusCode;
            }
        }
    }
}
