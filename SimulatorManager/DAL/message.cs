/*
 * Entity for one recorded message value, keyed by a message definition Guid and a timestamp.
 */
using System;
namespace SimulatorManager.DAL
{
    public partial class message
    {
        public long message_id { get; set; }
        public System.DateTime timestamp { get; set; }
        public System.Guid message_definition_id { get; set; }
        public string message_value { get; set; }
    }
}
