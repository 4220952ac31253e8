/*
 * Entity for a kind of template, naming the model and view model types and assemblies that belong
 * to it, together with the templates of that kind.
 */
using System.Collections.Generic;
namespace SimulatorManager.DAL
{
    public partial class template_type
    {
        /// <summary>
        /// The templates collection starts empty, never null.
        /// </summary>
        public template_type()
        {
            templates = new HashSet<template>();
        }
        public int template_type_id { get; set; }
        public string template_type_name { get; set; }
        public string template_type_desc { get; set; }
        public string template_model_type { get; set; }
        public string template_model_assembly { get; set; }
        public string template_viewmodel_type { get; set; }
        public string template_viewmodel_assembly { get; set; }
    
        public virtual ICollection<template> templates { get; set; }
    }
}
