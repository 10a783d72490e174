using System.ServiceProcess;

namespace iikoServiceControl
{
    /// <summary>
    /// Главный класс.
    /// Вход в службу (точка входа).
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        private static void Main()
        {
            // Blocks until the service stops. The process must be started by the service control
            // manager.
            ServiceBase.Run(new Service1());
        }
    }
}
