/*
 * Shape of the server's reply to SendInfo, read only for Version.
 */
using System;

namespace iikoServiceControl.Models
{
    public class InstanceVersion
    {
        public string Version { get; set; }
    }
}
