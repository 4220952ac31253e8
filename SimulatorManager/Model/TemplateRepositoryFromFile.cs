/*
 * Implements ITemplateRepository without touching any storage: the count and write methods return
 * -1, and the load methods return immediately.
 */
using System;
using SimulatorManager.DAL;
using SimulatorManager.ViewModel;

namespace SimulatorManager.Model
{
    public class TemplateRepositoryFromFile : ITemplateRepository
    {

        public int GetTemplates(int shipid)
        {
            return -1;
        }

        public void GetShipDefSet()
        {

        }

        public void GetMessageDefiniteionInfo(int shipid, DateTime startdate)
        {

        }

        public int DeleteTemplate(Guid t_id)
        {
            // -1 matches what TemplateRepository.DeleteTemplate returns for an unknown id.
            return -1;
        }

        public int SaveTemplate(Guid template_id, DateTime timestamp, string template_xml)
        {
            return -1;
        }
    }
}
