/*
 * Builds the envelope posted to the central server: both constructors stamp this instance's GUID,
 * the fixed service name, the running version, the machine name and local time, then serialize a
 * payload object into AdditionalInfo. The list constructor carries a SendServiceInfo status report
 * and the two-argument one a SendServiceError.
 */
using System;
using System.Collections.Generic;

namespace iikoServiceControl.Models
{/// <summary>
    /// Класс для теправки запроса о состоянии сервиса
    /// </summary>
    class SendService
    {
        public Guid InstanceGuid { get; set; }

        public string ServiceName { get; set; }   

        public string Version { get; set; }

        public string MachineName { get; set; }   

        public string AdditionalInfo { get; set; }        

        public DateTime CurrentDate { get; set; }

        public SendService(List<IiikoService> iikoServiceInfoList)
        {
            InstanceGuid = AppConfig.InstanceGuid;
            ServiceName = "iikoServiceControl";
            Version = Service1.Version;
            MachineName = Environment.MachineName;
            CurrentDate = DateTime.Now;
            SendServiceInfo sendServiceInfo = new SendServiceInfo(iikoServiceInfoList);
            // The payload is stored as a JSON string, so it is encoded twice in the posted body.
            AdditionalInfo = Newtonsoft.Json.JsonConvert.SerializeObject(sendServiceInfo);
        }

        public SendService(IiikoService controlService, string errorMessage)
        {
            InstanceGuid = AppConfig.InstanceGuid;
            ServiceName = "iikoServiceControl";
            Version = Service1.Version;
            MachineName = Environment.MachineName;
            CurrentDate = DateTime.Now;
            SendServiceError sendServiceError = new SendServiceError(controlService, errorMessage);
            AdditionalInfo = Newtonsoft.Json.JsonConvert.SerializeObject(sendServiceError);
        }
    }
}
