/*
 * Entity Framework database-first context for the callarelEntities database. It exposes the
 * release, ship, message, template and template_type tables as DbSet properties, and
 * TemplateRepository creates one inside a using block for each call.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace SimulatorManager.DAL
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class callarelEntities : DbContext
    {
        /// <summary>
        /// Needs the callarelEntities connection string in the application config.
        /// </summary>
        public callarelEntities()
            : base("name=callarelEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building the model from code conventions,
            // so the mapping must come from the metadata named in the connection string.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<configuration_xml_release> configuration_xml_release { get; set; }
        public virtual DbSet<ship> ships { get; set; }
        public virtual DbSet<message> messages { get; set; }
        public virtual DbSet<template> templates { get; set; }
        public virtual DbSet<template_type> template_type { get; set; }
    }

}
