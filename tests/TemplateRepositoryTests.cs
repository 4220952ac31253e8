/*
 * Tests TemplateRepository against rows that Db adds to the database: which ships are listed,
 * which templates belong to a ship, creating, saving and deleting a template row, which release
 * supplies the message definitions, and how messages are windowed and paged. Rows carry random or
 * fresh ids, so each test filters on its own ids rather than counting whole tables.
 */
using System;
using System.Linq;
using SimulatorManager.DAL;
using SimulatorManager.Model;
using SimulatorManager.ViewModel;
using Xunit;

namespace Tests
{
    public class TemplateRepositoryTests
    {
        [Fact]
        public void ShipDefSetsListsOnlyShipsWithARelease()
        {
            ship released = Db.AddShip();
            ship unreleased = Db.AddShip();
            Db.AddRelease(released.ship_id, new DateTime(2020, 1, 1));

            var ships = new TemplateRepository().ShipDefSets;

            ShipDef listed = ships.Single(s => s.ShipID == released.ship_id);
            Assert.Equal(released.ship_code, listed.ShipCode);
            Assert.Equal(released.ship_name, listed.ShipName);
            // A ship without any configuration release is left out of the list.
            Assert.DoesNotContain(ships, s => s.ShipID == unreleased.ship_id);
        }

        [Fact]
        public void GetTemplatesListsTheShipsSimulatorTemplatesOnly()
        {
            ship mine = Db.AddShip(), other = Db.AddShip();
            // Borrows the ship's random id as a template type id, so this run adds its own
            // template_type row.
            int otherType = mine.ship_id;
            using (var db = new callarelEntities())
            {
                db.template_type.Add(new template_type { template_type_id = otherType, template_type_name = "Other" });
                db.SaveChanges();
            }
            template first = Db.AddTemplate(mine.ship_id, 6, "<a/>"), second = Db.AddTemplate(mine.ship_id, 6, "<b/>");
            Db.AddTemplate(mine.ship_id, otherType, "<c/>");
            Db.AddTemplate(other.ship_id, 6, "<d/>");
            var repo = new TemplateRepository();

            // Only this ship's two type-6 templates count; the other type and the other ship's
            // template are left out.
            Assert.Equal(2, repo.GetTemplates(mine.ship_id));
            Assert.Equal(new[] { first.template_id, second.template_id }.OrderBy(id => id), repo.AllTemplates.Select(t => t.template_id).OrderBy(id => id));
            // The repository reports 6 as the type it filters on.
            Assert.Equal(6, repo.TemplateTypeID);
        }

        [Fact]
        public void CreateSaveAndDeleteTemplateChangeTheRow()
        {
            ship owner = Db.AddShip();
            var repo = new TemplateRepository();
            var row = new template { template_id = Guid.NewGuid(), ship_id = owner.ship_id, template_type_id = 6, template_name = "new", template_xml = "<old/>" };

            // Create and save each report one changed row. The new XML is then read back through
            // GetTemplate into ThisTemplate.
            Assert.Equal(1, repo.CreateTemplate(row));
            Assert.Equal(1, repo.SaveTemplate(row.template_id, DateTime.Today, "<new/>"));
            repo.GetTemplate(row.template_id);
            Assert.Equal("<new/>", repo.ThisTemplate.template_xml);
            Assert.Equal(owner.ship_id, repo.ThisTemplate.ship.ship_id);

            Assert.Equal(1, repo.DeleteTemplate(row.template_id));
            repo.GetTemplate(row.template_id);
            Assert.Null(repo.ThisTemplate);
            // For an id with no row, delete and save return -1 instead of throwing.
            Assert.Equal(-1, repo.DeleteTemplate(row.template_id));
            Assert.Equal(-1, repo.SaveTemplate(row.template_id, DateTime.Today, "<gone/>"));
        }

        [Fact]
        public void MessageDefinitionsComeFromTheReleaseInForceAndEndAtTheNextRelease()
        {
            ship owner = Db.AddShip();
            DateTime first = new DateTime(2020, 1, 1), second = new DateTime(2020, 2, 1);
            var a = new MessageDef(Guid.NewGuid(), "A");
            var b = new MessageDef(Guid.NewGuid(), "B");
            Db.AddRelease(owner.ship_id, first, a);
            Db.AddRelease(owner.ship_id, second, b);

            // One repository, as in one template window: each Go lists only its own release.
            var repo = new TemplateRepository();
            // The start lies after the second release, so B applies. With no later release, the
            // end is the current time.
            repo.GetMessageDefiniteionInfo(owner.ship_id, second.AddDays(1));
            Assert.Equal(new[] { "B" }, repo.AllMessageDefSets.Select(d => d.MessageDefinitionName));
            // Checks that EndDateTime falls within the last minute up to now.
            Assert.InRange(repo.EndDateTime, DateTime.Now.AddMinutes(-1), DateTime.Now);

            // Ten days after, the day of, and ten days before the first release all give A, whose
            // end is the second release.
            foreach (DateTime start in new[] { first.AddDays(10), first, first.AddDays(-10) })
            {
                repo.GetMessageDefiniteionInfo(owner.ship_id, start);
                // Compared as a whole list, so entries left over from the previous call would make
                // it fail.
                Assert.Equal(new[] { "A" }, repo.AllMessageDefSets.Select(d => d.MessageDefinitionName));
                Assert.Equal(a.MessageDefinitionID, repo.AllMessageDefSets[0].MessageDefinitionID);
                Assert.Equal(second, repo.EndDateTime);
            }
        }

        [Fact]
        public void GetMessagesReturnsOneDefinitionsWindowInTimeOrder()
        {
            Guid definition = Guid.NewGuid();
            DateTime start = new DateTime(2020, 5, 1, 10, 0, 0);
            Db.AddMessage(definition, start.AddMinutes(20), "second");
            Db.AddMessage(definition, start.AddMinutes(10), "first");
            Db.AddMessage(definition, start.AddMinutes(90), "after the window");
            Db.AddMessage(Guid.NewGuid(), start.AddMinutes(15), "other definition");

            // The window is 10:00 to 11:00, so the 11:30 message and the other definition's
            // message drop out. The two that remain come back sorted by time, though they were
            // added in reverse.
            var messages = new TemplateRepository().GetMessages(definition, start, start.AddHours(1), 0);

            Assert.Equal(new[] { "first", "second" }, messages.Select(m => m.message_value));
        }

        [Fact]
        public void GetMessagesPagesBySixThousand()
        {
            Guid definition = Guid.NewGuid();
            DateTime start = new DateTime(2020, 6, 1);
            // Values "1" to "6001", one second apart, so all of them fall inside the one-day
            // window.
            Db.AddMessages(definition, start, 6001);
            var repo = new TemplateRepository();

            var page0 = repo.GetMessages(definition, start, start.AddDays(1), 0);
            var page1 = repo.GetMessages(definition, start, start.AddDays(1), 1);

            Assert.Equal(6000, page0.Count);
            // Page 0 holds the first 6000 in time order, ending with value "6000", and page 1
            // holds only the last one.
            Assert.Equal("6000", page0.Last().message_value);
            Assert.Equal(new[] { "6001" }, page1.Select(m => m.message_value));
        }
    }
}
