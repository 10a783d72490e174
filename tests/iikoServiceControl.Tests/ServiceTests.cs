/*
 * xUnit tests that run the service's static classes against the servers started in Stands: service
 * start, settings, error reports, log cleanup, the RabbitMQ consumer check, the Telegram bot,
 * editing config lines and self-update. Most tests begin with Stands.Prepare, which makes a new
 * folder and rereads the settings, because the services list and the service path are static and
 * shared by every test. Stub records build up across tests. The tests therefore take a count
 * before acting or look for text used only in that test, and they use Stands.Wait where the effect
 * may reach a stub later.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using iikoServiceControl.Models;
using Xunit;

namespace iikoServiceControl.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void StartReadsSettingsSendsInfoWithoutLoginsAndLogs()
        {
            // The chatbot stub is shared by all tests, so the count is taken first and the test
            // waits for it to grow, rather than for the list to be non-empty.
            int sent = Stands.Chatbot.InfoUpdates.Count;
            IikoService.ServicesList.Clear();
            Service1 service = new Service1();
            // OnStart and OnStop are non-public, so they are called through reflection, OnStart
            // with an empty argument array.
            typeof(Service1).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
            try
            {
                // Exactly two services must be read, in this order.
                Assert.Equal(new[] { "RMSServer", "Бар" }, IikoService.ServicesList.Select(x => x.ServiceName));
                Stands.Wait(() => Stands.Chatbot.InfoUpdates.Count > sent);
                string info = Stands.Chatbot.InfoUpdates.Last();
                Assert.Contains("RMSServer", info);
                // These are the login and password that Stands gives the iiko stub; neither may
                // appear in the info posted to the chatbot.
                Assert.DoesNotContain("iiko_admin", info);
                Assert.DoesNotContain("iiko_secret_pass", info);
                Assert.Contains("Запуск службы", Stands.Log("Full"));
            }
            finally
            {
                // Stopping runs in finally, so a failed assert does not leave the started service
                // running into the next test.
                typeof(Service1).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
            }
        }

        [Fact]
        public void TomcatEntryPlaceholderChatIdAndNegativeRetryTimeGiveZero()
        {
            Stands.Prepare();
            ServiceInfo bar = IikoService.ServicesList.Single(x => x.ServiceName == "Бар");
            // The Бар entry must read as chat 0 and retry time 0, while RMSServer keeps -1001, the
            // chat the Telegram tests write to.
            Assert.Equal(0, bar.ChatId);
            Assert.Equal(0, bar.RetryTime);
            Assert.Equal(-1001, IikoService.ServicesList.Single(x => x.ServiceName == "RMSServer").ChatId);
        }

        [Fact]
        public void ErrorIsLoggedAndReportedWithServiceAndToken()
        {
            Stands.Prepare();
            Logger.Error(IikoService.ServicesList[0], "Тестовая ошибка сервера");
            Assert.Contains("Тестовая ошибка сервера", Stands.Log("Error"));
            Stands.Wait(() => Stands.Chatbot.ErrorUpdates.Any(x => x.Contains("Тестовая ошибка сервера")));
            string report = Stands.Chatbot.ErrorUpdates.Last(x => x.Contains("Тестовая ошибка сервера"));
            Assert.Contains("RMSServer", report);
            // The report must carry both the service name and the token string from the settings.
            Assert.Contains("123456:test-token", report);
        }

        [Fact]
        public void EveryDayTimerDeletesOnlyOldLogs()
        {
            string dir = Stands.Prepare();
            string old = Path.Combine(dir, "Logs", "Full-Log_01-01-2020.log");
            File.WriteAllText(old, "old");
            // Both creation and write times are set 11 days back, so the file counts as old
            // whichever time the cleanup checks.
            File.SetCreationTime(old, DateTime.Now.AddDays(-11));
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-11));
            // EveryDayTimer deletes old logs once before starting its daily timer, so the asserts
            // can follow at once without waiting.
            Models.Timer.EveryDayTimer();
            Assert.False(File.Exists(old));
            Assert.Contains("Удален файл логов: Full-Log_01-01-2020.log", Stands.Log("Full"));
        }

        [Fact]
        public void CheckConsumersRestartsStoppedAndLogsInAgainAfterRefusal()
        {
            Stands.Prepare();
            ServiceInfo service = IikoService.ServicesList[0];
            // The first check only has to log in; all three stub consumers are running.
            IikoService.CheckConsumers(service);
            Assert.True(service.IsAuthorizedInWebInterface);
            string stopped = Stands.Iiko.StopConsumer();
            // The stub's restart sets every consumer running, so this check counts one restart and
            // names the stopped consumer in the status.
            IikoService.CheckConsumers(service);
            Assert.Equal(1u, service.TrysOfRestartConsumers);
            Assert.Contains(stopped, service.ServiceStatus);
            Assert.True(Stands.Iiko.Consumers[stopped]);
            // With all consumers running again, the next check resets the restart counter to 0.
            IikoService.CheckConsumers(service);
            Assert.Equal(0u, service.TrysOfRestartConsumers);
            //Сессия потеряна: 401 сбрасывает авторизацию
            service.ServiceCookies = new CookieContainer();
            // The empty container sends no JSESSIONID, so the stub answers 401.
            IikoService.CheckConsumers(service);
            Assert.False(service.IsAuthorizedInWebInterface);
        }

        [Fact]
        public void CheckConsumersWithWrongPasswordReportsError()
        {
            Stands.Prepare();
            ServiceInfo service = IikoService.ServicesList[0];
            // The stub's login compares the password exactly, so it answers 401, and the check
            // must put that code in the status and send an error report.
            service.IikoPass = "wrong";
            int sent = Stands.Chatbot.ErrorUpdates.Count;
            IikoService.CheckConsumers(service);
            Assert.False(service.IsAuthorizedInWebInterface);
            Assert.Contains("401", service.ServiceStatus);
            Stands.Wait(() => Stands.Chatbot.ErrorUpdates.Count > sent);
            Assert.Contains("RMSServer", Stands.Chatbot.ErrorUpdates.Last());
        }

        [Fact]
        public void StatusAnswersBoundAndUnboundChats()
        {
            Stands.Prepare();
            IikoService.ServicesList[0].ServiceStatus = "Консьюмеры RabbitMQ работают (3)";
            TelegramBot.Start();
            try
            {
                Stands.Telegram.Write(-1001, "/status");
                // The "@iiko_bot" suffix must still be read as /status. Chat 777 is in no settings
                // entry, so its reply must say so and include the id 777.
                Stands.Telegram.Write(777, "/status@iiko_bot");
                Stands.Wait(() => Stands.Telegram.Messages(-1001).Count > 0 && Stands.Telegram.Messages(777).Count > 0);
                Assert.Equal("Ресторан: Консьюмеры RabbitMQ работают (3)", Stands.Telegram.Messages(-1001).Last());
                Assert.Contains("не привязан", Stands.Telegram.Messages(777).Last());
                Assert.Contains("777", Stands.Telegram.Messages(777).Last());
            }
            finally
            {
                TelegramBot.Stop();
            }
        }

        [Fact]
        public void SendMessageReachesChatOnlyWhenAllowed()
        {
            Stands.Prepare();
            ServiceInfo service = IikoService.ServicesList[0];
            TelegramBot.Start();
            try
            {
                TelegramBot.SendMessage(service, "разрешено");
                service.CanSentMessage = false;
                TelegramBot.SendMessage(service, "запрещено");
                // These asserts run without Wait, so the test relies on the allowed message having
                // reached the stub by the time SendMessage returns.
                Assert.Contains("Ресторан: разрешено", Stands.Telegram.Messages(-1001));
                Assert.DoesNotContain("Ресторан: запрещено", Stands.Telegram.Messages(-1001));
            }
            finally
            {
                TelegramBot.Stop();
            }
        }

        [Fact]
        public void EditParamsChangesOnlyTheValueOfLineWithSeveralSeparators()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Connector port=\"8080\" protocol=\"HTTP/1.1\" />\ndb.url=jdbc:h2:x;MODE=PostgreSQL\n");
            Type parsing = typeof(Service1).Assembly.GetType("iikoServiceControl.Models.ScanFoldersAndParsing");
            object list = parsing.GetField("ListServerXml").GetValue(null);
            BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            // ParsingParams reads the file's lines into the static ListServerXml, which EditParams
            // then uses to find each key.
            parsing.GetMethod("ParsingParams", flags).Invoke(null, new object[] { path, 0, '=', list });
            parsing.GetMethod("EditParams", flags).Invoke(null, new object[] { path, "<Connector port", "\"8090\"", list });
            parsing.GetMethod("EditParams", flags).Invoke(null, new object[] { path, "db.url", "jdbc:h2:y", list });
            // Only the first "=" counts as the separator. The connector line changes only "8080"
            // to "8090" and keeps its protocol attribute, while the db.url value is replaced
            // whole, ";MODE=PostgreSQL" included.
            Assert.Equal("<Connector port=\"8090\" protocol=\"HTTP/1.1\" />\ndb.url=jdbc:h2:y\n", File.ReadAllText(path));
        }

        [Fact]
        public void UpdateInstallsOnlyNewerBuild()
        {
            string exe = Path.Combine(Stands.Prepare(), "iikoServiceControl.exe");
            // The copy of the service's own assembly has product version 1.0.0, the same as the
            // Version set below.
            File.Copy(typeof(Service1).Assembly.Location, exe);
            Service1.Version = "1.0.0";
            try
            {
                Stands.Chatbot.BuildPath = typeof(Service1).Assembly.Location;
                InstanceService.Update();
                // An offered build that is not newer must leave no .new or .old file beside the
                // exe.
                Assert.False(File.Exists(exe + ".new"));
                Assert.False(File.Exists(exe + ".old"));
                Stands.Chatbot.BuildPath = typeof(ServiceTests).Assembly.Location;
                InstanceService.Update();
                // The test assembly's version 1.0.1 is newer, so it replaces the exe, and the
                // previous build is kept as .old.
                Assert.Equal("1.0.1", FileVersionInfo.GetVersionInfo(exe).ProductVersion);
                Assert.Equal("1.0.0", FileVersionInfo.GetVersionInfo(exe + ".old").ProductVersion);
            }
            finally
            {
                // Resetting to null makes later info answers offer no update.
                Stands.Chatbot.BuildPath = null;
            }
        }
    }
}
