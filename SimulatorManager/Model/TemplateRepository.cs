/*
 * Loads ships, templates, message definitions and messages, each call through a fresh
 * callarelEntities context, and caches the results in fields that callers read through properties.
 * Query methods refill their collections with Clear then Add, so a bound ObservableCollection
 * keeps the same instance unless a setter replaces it. ShipDefSets and TemplateTypeID load on
 * first read. EndDateTime and AllMessageDefSets only hold results after GetMessageDefiniteionInfo
 * has run, and GetMessages pages messages in blocks of QueueManager.MESSAGE_BATCH. The delete and
 * save methods return the SaveChanges count, or -1 when the template id is not found.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using NLog;
using SimulatorManager.DAL;
using SimulatorManager.ViewModel;

namespace SimulatorManager.Model
{
    /// <summary>
    /// Reads and writes ships, releases, templates and messages. Each call opens its own
    /// short-lived callarelEntities context.
    /// </summary>
    public class TemplateRepository : ITemplateRepository
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null means "not loaded yet"; the ShipDefSets getter uses that to trigger GetShipDefSet.
        /// </summary>
        private ObservableCollection<ShipDef> _shipDefSet = null;
        private ObservableCollection<template> _alltemplates = null;
        private template _thisTemplate = null;
        private ObservableCollection<MessageDef> _allMessageDefSets = null;
        /// <summary>
        /// Stays DateTime.MinValue until GetMessageDefiniteionInfo reaches its end-time step.
        /// </summary>
        private DateTime _endDateTime = DateTime.MinValue;
        /// <summary>
        /// int.MinValue is the "not loaded" marker checked by the TemplateTypeID getter.
        /// </summary>
        private int _templateTypeID = int.MinValue;

        /// <summary>
        /// Creating these two collections up front lets GetTemplates and GetMessageDefiniteionInfo
        /// call Clear without a null check. _shipDefSet is left null for lazy loading.
        /// </summary>
        public TemplateRepository()
        {
            _allMessageDefSets = new ObservableCollection<MessageDef>();
            _alltemplates = new ObservableCollection<template>();
        }

        public ObservableCollection<ShipDef> ShipDefSets
        {
            get
            {
                // GetShipDefSet assigns a new collection before its query, so even when it logs an
                // error the field is no longer null and the getter does not retry.
                if (_shipDefSet == null)
                {
                    GetShipDefSet();
                }

                return _shipDefSet;
            }
        }

        public ObservableCollection<template> AllTemplates
        {
            get
            {
                return _alltemplates;
            }
            set
            {
                _alltemplates = value;
            }
        }

        public template ThisTemplate
        {
            get
            {
                return _thisTemplate;
            }
        }

        public ObservableCollection<MessageDef> AllMessageDefSets
        {
            get
            {
                return _allMessageDefSets;
            }
            set
            {
                _allMessageDefSets = value;
            }
        }

        public DateTime EndDateTime
        {
            get
            {
                return _endDateTime;
            }
        }

        public int TemplateTypeID
        {
            get
            {
                // If the lookup throws, the field stays int.MinValue, so the next read tries
                // again.
                if (_templateTypeID.Equals(int.MinValue))
                {
                    GetTemplateRelatedData();
                }

                return _templateTypeID;
            }
        }

        //
        // Summary:
        //     Gets a Template object by its Id
        public void GetTemplate(Guid t_id)
        {
            // _thisTemplate becomes null when no template has this id; callers read the result
            // through ThisTemplate.
            using (var context = new callarelEntities())
            {
                var query = from tm in context.templates
                            where tm.template_id == t_id
                            select tm;

                _thisTemplate = query.FirstOrDefault();
            }
        }

        //
        // Summary:
        //     Gets all Templates from db
        public virtual int GetTemplates(int shipid)
        {
            IQueryable<template> tmpQuery = null;

            using (var context = new callarelEntities())
            {
                // ToList runs the query while the context is still open. AsQueryable only wraps
                // that list, so the loop below enumerates memory after the context is disposed.
                tmpQuery = (from tm in context.templates where tm.ship.ship_id == shipid && tm.template_type_id == 6 select tm).ToList().AsQueryable();
            }

            // Returns the number of loaded templates, which is 0 when the ship has none of type 6.
            _alltemplates.Clear();
            if (tmpQuery != null)
            {
                foreach (var tmp in tmpQuery)
                {
                    _alltemplates.Add(tmp);
                }
            }
            return _alltemplates.Count;
        }

        //
        // Summary:
        //     Gets a list of shipcodes and shipnames from db
        public virtual void GetShipDefSet()
        {
            _shipDefSet = new ObservableCollection<ShipDef>();
            try
            {
                using (callarelEntities context = new callarelEntities())
                {
                   // Groups releases by ship and keeps one release per group only to reach its
                   // ship row. The result is one ShipDef per ship that has at least one release;
                   // ships with no release are left out.
                   var xmlreleaseList = from tm in context.configuration_xml_release
                                        group tm by tm.ship_id into grp
                                        select grp.FirstOrDefault();
                    
                    if (xmlreleaseList != null)
                    {
                        // ToList executes the grouping inside the using block, and xmlrelease.ship
                        // is read through the navigation property while the context is still open.
                        foreach (var xmlrelease in xmlreleaseList.ToList())
                        {
                            ShipDef tmpShipDef = new ShipDef(xmlrelease.ship_id, xmlrelease.ship.ship_code, xmlrelease.ship.ship_name);
                            _shipDefSet.Add(tmpShipDef);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The exception is logged and not rethrown, so _shipDefSet keeps whatever ShipDefs
                // were added before the failure.
                _logger.Error(err, "TemplateRepository::GetShipDefSet()");
            }
        }

        //
        // Summary:
        //     Gets message definiteion set from the latest configuration release with startdate
        public virtual void GetMessageDefiniteionInfo(int shipid, DateTime startdatetime)
        {
            try
            {
                using (callarelEntities context = new callarelEntities())
                {
                    // Finds the ship's earliest release. If the requested start is earlier, the
                    // start moves up to that release, so the next query always finds one. Example
                    // with releases at T1 < T2 < T3: a start before T1 uses T1 with end T2; a
                    // start between T2 and T3 uses T2 with end T3; a start after T3 uses T3 with
                    // end DateTime.Now.
                    var xmlreleaseStart = context.configuration_xml_release.OrderBy(tm => tm.release_timestamp).Where(tm => tm.ship.ship_id == shipid).FirstOrDefault();
                    // When the ship has no release, xmlreleaseStart is null and this throws a
                    // NullReferenceException, which the catch below logs. In that case
                    // AllMessageDefSets and EndDateTime keep their previous contents, because the
                    // Clear below is never reached.
                    if (xmlreleaseStart.release_timestamp > startdatetime)
                    {
                        startdatetime = xmlreleaseStart.release_timestamp;
                    }


                    // Takes the latest release at or before the start, which is the configuration
                    // in force at that moment.
                    var xmlrelease = context.configuration_xml_release.OrderByDescending(tm => tm.release_timestamp).Where(tm => (tm.ship.ship_id == shipid) && (tm.release_timestamp <= startdatetime)).FirstOrDefault();
                    _allMessageDefSets.Clear();
                    if (xmlrelease != null)
                    {
                        Guid msgDefId = Guid.Empty;
                        string msgDefName = string.Empty;

                        // Each message_definition element needs a message_definition_id attribute
                        // holding a Guid and a display_name child. A missing one throws a
                        // NullReferenceException, which is caught and leaves the list partly
                        // filled. A malformed Guid (FormatException) or malformed XML
                        // (XmlException) is not caught and propagates.
                        XDocument xml_doc = XDocument.Parse(xmlrelease.configuration_xml);

                        foreach (XElement message_definition_el in xml_doc.Descendants("message_definition"))
                        {
                            msgDefId = new Guid(message_definition_el.Attribute("message_definition_id").Value);

                            msgDefName = message_definition_el.Element("display_name").Value;

                            MessageDef messageDef = new MessageDef(msgDefId,msgDefName);

                            _allMessageDefSets.Add(messageDef);
                        }
                    }

                    // The end is the first release after the start, or now if there is none.
                    var xmlreleaseEnd = context.configuration_xml_release.OrderBy(tm => tm.release_timestamp).Where(tm => (tm.ship.ship_id == shipid) && (tm.release_timestamp > startdatetime)).FirstOrDefault();

                    if (xmlreleaseEnd != null)
                    {
                        _endDateTime = xmlreleaseEnd.release_timestamp;
                    }
                    else
                    {
                        _endDateTime = DateTime.Now;
                    }
                }
            }
            catch (NullReferenceException err)
            {
                // Only NullReferenceException is handled here; fields keep whatever was set before
                // the throw.
                _logger.Error(err, "TemplateRepository::GetMessageDefiniteionInfo()");
            }
        }

        //
        // Summary:
        //     Creates new template in db
        public virtual int CreateTemplate(template tmp)
        {
            // Returns the number of rows SaveChanges wrote.
            using (var context = new callarelEntities())
            {
                context.templates.Add(tmp);
                return context.SaveChanges();
            }
        }

        //
        // Summary:
        //     Deletes a template from db having id
        public virtual int DeleteTemplate(Guid id)
        {
            using (var context = new callarelEntities())
            {
                var itemToRemove = context.templates.Where(t => t.template_id == id).FirstOrDefault();
                // -1 tells the caller the id was not found, as opposed to a SaveChanges count.
                if (itemToRemove == null) return -1;
                context.templates.Remove(itemToRemove);
                return context.SaveChanges();
            }
        }

        //
        // Summary:
        //     Saves template in db
        public virtual int SaveTemplate(Guid template_id, DateTime timestamp, string template_xml)
        {
            using (var context = new callarelEntities())
            {
                // Only template_xml is changed on the loaded entity; all other columns keep their
                // stored values.
                var itemToSave = context.templates.Where(tm => tm.template_id == template_id).FirstOrDefault();
                if (itemToSave == null) return -1;

                itemToSave.template_xml = template_xml;

                return context.SaveChanges();
            }
        }

        //
        // Summary:
        //     Gets Message objects filtered by definition id and filtered based on simulation speed and reduction ratio
        public ObservableCollection<message> GetMessages(Guid msgdefId, DateTime startdate, DateTime enddate, int times)
        {
            // times is a zero-based page index. With a batch size of 100, times = 2 gives mult =
            // 200, which skips 200 rows and returns rows 200 to 299.
            int mult = times * QueueManager.MESSAGE_BATCH;
            ObservableCollection<message> msgSet = new ObservableCollection<message>();
            IQueryable<message> msgQuery;
            string strMessage;
            try
            {
                using (callarelEntities context = new callarelEntities())
                {
                    // Both ends of the date range are inclusive. Ordering by timestamp is required
                    // before Skip in LINQ to Entities, and it keeps pages in a consistent order
                    // across calls.
                    msgQuery = (from tm in context.messages 
                                where tm.message_definition_id == msgdefId  && tm.timestamp <= enddate && tm.timestamp >= startdate
                                orderby tm.timestamp
                                select tm).Skip(mult).Take(QueueManager.MESSAGE_BATCH);

                    // The query is deferred, so the SQL runs when the foreach enumerates it inside
                    // the using block.
                    if (msgQuery != null)
                    {
                        strMessage = string.Empty;
                        foreach (var message in msgQuery)
                        {
                            // A null message_value throws a NullReferenceException here. The catch
                            // then returns only the messages added before it.
                            strMessage = message.message_value.ToString();
                            message.message_value = strMessage;
                            msgSet.Add(message);
                        }
                    }
                }
            }
            catch (NullReferenceException err)
            {
                _logger.Error(err, "TemplateRepository::GetMessages()");
            }
            // Returns an empty collection when no message matches or when the first row fails.
            return msgSet;
        }

        private void GetTemplateRelatedData()
        {
            using (var context = new callarelEntities())
            {
                // If no template_type is named "Simulator", FirstOrDefault returns null and this
                // throws a NullReferenceException. Nothing here catches it, so it reaches whoever
                // read TemplateTypeID.
                _templateTypeID = (from tm in context.template_type where tm.template_type_name == "Simulator" select tm).FirstOrDefault().template_type_id;
            }
        }

    }
}
