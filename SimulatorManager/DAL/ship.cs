/*
 * Entity for a ship, with its configuration releases and its templates as navigation collections.
 */
using System.Collections.Generic;
using System;
namespace SimulatorManager.DAL
{
    public partial class ship
    {
        /// <summary>
        /// Both collections start as empty HashSets, so a newly created ship can take added
        /// releases or templates without a null check.
        /// </summary>
        public ship()
        {
            this.configuration_xml_release = new HashSet<configuration_xml_release>();
            templates = new HashSet<template>();
        }
        public int ship_id { get; set; }
        public string ship_code { get; set; }
        public string ship_name { get; set; }
        public Nullable<System.Guid> updated_xml_release_id { get; set; }
        public Nullable<System.DateTime> updated_release_timestamp { get; set; }
        public Nullable<int> moc_id { get; set; }
        public Nullable<System.DateTime> decommissioned_date { get; set; }
        public bool is_working_config_published { get; set; }
    
        public virtual ICollection<configuration_xml_release> configuration_xml_release { get; set; }

        public virtual ICollection<template> templates { get; set; }
    }
}
