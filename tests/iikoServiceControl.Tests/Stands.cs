/*
 * Test fixture holding the three stub servers as static fields, so they start once and serve every
 * test, plus the steps the tests share. Prepare points the service at a new temporary folder and
 * rereads the settings. Log reads today's log of a given kind. Wait polls a condition for effects
 * that reach a stub later.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using iikoServiceControl;
using iikoServiceControl.Models;
using Stubs;
using Xunit;

//Службы хранят состояние в статических классах
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iikoServiceControl.Tests
{
    /// <summary>
    /// Заглушки серверов на портах из App.config и общие шаги тестов
    /// </summary>
    internal static class Stands
    {
        public static readonly ChatbotStub Chatbot = new ChatbotStub(18181);

        public static readonly TelegramApiStub Telegram = new TelegramApiStub(18182);

        public static readonly IikoRmsStub Iiko = new IikoRmsStub(18183, "iiko_admin", "iiko_secret_pass");

        /// <summary>
        /// Новая папка службы и чтение настроек
        /// </summary>
        public static string Prepare()
        {
            // A new GUID-named folder keeps each test's logs and files apart.
            Service1.ServicePath = Path.Combine(Path.GetTempPath(), "iikoServiceControl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Service1.ServicePath);
            // The static list is emptied before the settings are read again.
            IikoService.ServicesList.Clear();
            AppConfig.Read();
            return Service1.ServicePath;
        }

        public static string Log(string kind)
        {
            // Log files are named kind-Log_dd-MM-yyyy.log with today's date, for example
            // "Full-Log_" followed by that date.
            return File.ReadAllText(Path.Combine(Service1.ServicePath, "Logs", kind + "-Log_" + DateTime.Today.ToString("dd-MM-yyyy") + ".log"));
        }

        public static void Wait(Func<bool> condition)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Polls every 50 ms for up to 20 seconds. The final assert checks the condition once
            // more, so a timeout fails the test.
            while (!condition() && stopwatch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }
    }
}
