/*
 * Creates the database rows the tests need and converts templates to and from XML. Ships get
 * random ids and messages take ids from a shared counter, so rows from tests running side by side,
 * or from earlier runs, do not clash. Each helper opens its own context and saves at once, so
 * later code sees the rows. AddMessages inserts a whole run in one SQL statement, drawing its ids
 * from the same counter as AddMessage. WriteXml and ReadXml pair up for round-trip tests.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Npgsql;
using SimulatorManager.DAL;
using SimulatorManager.ViewModel;

namespace Tests
{
    /// <summary>Rows each test makes for itself in the callarel database, and the template XML.</summary>
    internal static class Db
    {
        /// <summary>
        /// Shared by all callers, and Random is not thread-safe, so AddShip locks on it.
        /// </summary>
        private static readonly Random random = new Random();
        /// <summary>
        /// Starts at the current tick count, so new ids keep growing past those of earlier runs. It
        /// is only changed through Interlocked.
        /// </summary>
        private static long nextMessageId = DateTime.UtcNow.Ticks;

        public static ship AddShip()
        {
            int id;
            // Next(1, int.MaxValue) yields 1 to int.MaxValue - 1. The id also forms the ship code,
            // so 42 gives "T42".
            lock (random) id = random.Next(1, int.MaxValue);
            var newShip = new ship { ship_id = id, ship_code = "T" + id, ship_name = "Test ship " + id };
            using (var db = new callarelEntities())
            {
                db.ships.Add(newShip);
                db.SaveChanges();
            }
            return newShip;
        }

        public static void AddRelease(int shipId, DateTime time, params MessageDef[] definitions)
        {
            // Builds a configuration element with one message_definition per definition, carrying
            // its id as an attribute and its name in display_name. With no definitions the element
            // is empty.
            var xml = new XElement("configuration", definitions.Select(d =>
                new XElement("message_definition", new XAttribute("message_definition_id", d.MessageDefinitionID), new XElement("display_name", d.MessageDefinitionName))));
            using (var db = new callarelEntities())
            {
                db.configuration_xml_release.Add(new configuration_xml_release { xml_release_id = Guid.NewGuid(), ship_id = shipId, release_timestamp = time, configuration_xml = xml.ToString() });
                db.SaveChanges();
            }
        }

        public static template AddTemplate(int shipId, int typeId, string xml)
        {
            var newTemplate = new template { template_id = Guid.NewGuid(), ship_id = shipId, template_type_id = typeId, template_name = "test", template_xml = xml };
            using (var db = new callarelEntities())
            {
                db.templates.Add(newTemplate);
                db.SaveChanges();
            }
            return newTemplate;
        }

        public static void AddMessage(Guid definition, DateTime time, string value)
        {
            using (var db = new callarelEntities())
            {
                // Interlocked.Increment returns the new value, so concurrent callers never get the
                // same id.
                db.messages.Add(new message { message_id = Interlocked.Increment(ref nextMessageId), message_definition_id = definition, timestamp = time, message_value = value });
                db.SaveChanges();
            }
        }

        /// <summary>count messages of one definition, one second apart from start, valued 1, 2, ...</summary>
        public static void AddMessages(Guid definition, DateTime start, int count)
        {
            // Reserves count ids at once. If the counter is 100 and count is 3, Add returns 103
            // and firstId is 101, so the rows get 101 to 103 and the next id handed out is 104.
            long firstId = Interlocked.Add(ref nextMessageId, count) - count + 1;
            using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["callarelEntities"].ConnectionString))
            using (var command = new NpgsqlCommand(
                "INSERT INTO message (message_id, \"timestamp\", message_definition_id, message_value) " +
                "SELECT @firstId + n, @start + n * interval '1 second', @definition, (n + 1)::text FROM generate_series(0, @count - 1) AS n", connection))
            {
                command.Parameters.AddWithValue("firstId", firstId);
                command.Parameters.AddWithValue("start", start);
                command.Parameters.AddWithValue("definition", definition);
                command.Parameters.AddWithValue("count", count);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static SimulatorTemplate NewTemplate(string start, string end, IOutput output, EnumOutputMode mode, params MessageDef[] definitions)
        {
            var template = new SimulatorTemplate { Timestamp_Start = start, Timestamp_End = end, OutputVM = output, OutputMode = mode };
            foreach (MessageDef definition in definitions)
                template.SelectedMessageDefSets.Add(definition);
            return template;
        }

        /// <summary>The XML that TemplateViewModel saves for a new template.</summary>
        public static string WriteXml(SimulatorTemplate template)
        {
            var ns = new XmlSerializerNamespaces();
            // The empty prefix mapping stops the serializer from adding xsi and xsd namespace
            // declarations to the root.
            ns.Add("", "");
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new XmlSerializer(typeof(SimulatorTemplate)).Serialize(writer, template, ns);
            // Read only after the using block has disposed the XmlWriter, which flushes its text
            // into the StringWriter.
            return text.ToString();
        }

        /// <summary>Reads a template back as MainViewModel does.</summary>
        public static SimulatorTemplate ReadXml(string xml)
        {
            using (var reader = new StringReader(xml))
                return (SimulatorTemplate)new XmlSerializer(typeof(SimulatorTemplate)).Deserialize(reader);
        }
    }
}
