/*
 * Entity for a stored template: its XML, owning ship and template type, review flag, ownership
 * fields and descriptive text.
 */
using System;
namespace SimulatorManager.DAL
{
    public partial class template
    {
        public System.Guid template_id { get; set; }
        /// <summary>
        /// TemplateRepository.GetTemplates loads only rows where this value is 6.
        /// TemplateRepository.TemplateTypeID instead looks up the id whose type name is
        /// "Simulator".
        /// </summary>
        public int template_type_id { get; set; }
        public int ship_id { get; set; }
        public string template_name { get; set; }
        public string template_xml { get; set; }
        public bool needs_review { get; set; }
        public Nullable<System.Guid> owner_role_id { get; set; }
        public Nullable<System.DateTime> last_used_date { get; set; }
        public Nullable<System.DateTime> rec_end_date { get; set; }
        public string comment { get; set; }
        public string description { get; set; }
        public string keywords { get; set; }
        public Nullable<System.Guid> owner_id { get; set; }
        public Nullable<int> other_permission_id { get; set; }
    
        public virtual ship ship { get; set; }
        public virtual template_type template_type { get; set; }
    }
}
