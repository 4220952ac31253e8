/*
 * Contract for template storage. The database-backed TemplateRepository implements it, and so does
 * TemplateRepositoryFromFile, whose methods return -1 or do nothing.
 */
using System;
using SimulatorManager.DAL;
using SimulatorManager.ViewModel;

namespace SimulatorManager.Model
{
    public interface ITemplateRepository
    {
        int GetTemplates(int shipid);
        void GetShipDefSet();
        void GetMessageDefiniteionInfo(int shipid, DateTime startdate);
        int DeleteTemplate(Guid t_id);
        int SaveTemplate(Guid template_id, DateTime timestamp, string template_xml);
    }
}
