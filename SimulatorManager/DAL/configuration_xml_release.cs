/*
 * Entity for one stored configuration release of a ship: who released it, when, and the full
 * configuration XML, linked to its ship through ship_id.
 */
using System;
namespace SimulatorManager.DAL
{
    public partial class configuration_xml_release
    {
        public System.Guid xml_release_id { get; set; }
        public int ship_id { get; set; }
        public System.DateTime release_timestamp { get; set; }
        public string released_by_user { get; set; }
        public string release_description { get; set; }
        /// <summary>
        /// GetMessageDefiniteionInfo parses this as XML and reads its message_definition elements.
        /// </summary>
        public string configuration_xml { get; set; }
        public string acq_machine_name { get; set; }
        public string release_delta_xml { get; set; }
    
        public virtual ship ship { get; set; }
    }
}
