/*
 * Copies the name, port, Telegram name and chat id of a ServiceInfo into the object sent in
 * reports, leaving the login and password out.
 */
namespace iikoServiceControl.Models
{
    class IikoServiceToSent : IiikoService
    {
        public string ServiceName { get; set; }
        
        public uint PortNumber { get; set; }                
        
        public string TelegramServiceName { get; set; }
        
        public long ChatId { get; set; }

        public IikoServiceToSent(ServiceInfo serviceInfo)
        {
            ServiceName = serviceInfo.ServiceName;
            PortNumber = serviceInfo.PortNumber;
            ChatId = serviceInfo.ChatId;
            TelegramServiceName = serviceInfo.TelegramServiceName;
        }
    }
}
