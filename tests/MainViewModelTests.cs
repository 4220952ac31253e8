/*
 * Builds MainViewModel over rows made by Db and checks that it picks the ship stored in
 * Settings.Default.CurrentShip and loads that ship's templates. That setting is shared by the
 * whole process, and both tests write it, one directly and one through SelectedShip.
 */
using System;
using System.Linq;
using SimulatorManager.DAL;
using SimulatorManager.Properties;
using SimulatorManager.ViewModel;
using Xunit;

namespace Tests
{
    public class MainViewModelTests
    {
        private static string TemplateXml()
        {
            return Db.WriteXml(Db.NewTemplate("2020-01-01 10:00", "2020-01-01 11:00", new OutputTCPSocketViewModel(), EnumOutputMode.OUTPUTMODE_TCPSOCKET,
                new MessageDef(Guid.NewGuid(), "Speed")));
        }

        [Fact]
        public void ShipDefSetsSelectsTheSavedShipAndLoadsItsTemplates()
        {
            ship saved = Db.AddShip();
            // A ship without a release would be missing from ShipDefSets.
            Db.AddRelease(saved.ship_id, new DateTime(2020, 1, 1));
            template row = Db.AddTemplate(saved.ship_id, 6, TemplateXml());
            // Set before the view model is built, because the constructor is what selects the
            // saved ship.
            Settings.Default.CurrentShip = saved.ship_code;
            var vm = new MainViewModel();

            Assert.Contains(vm.ShipDefSets, s => s.ShipID == saved.ship_id);

            Assert.Equal(saved.ship_id, vm.SelectedShip.ShipID);
            Assert.Equal(row.template_id, vm.TemplateList.Single().TemplateID);
            Assert.True(vm.EnableTemplateDataGrid);
        }

        [Fact]
        public void GetTemplatesCommandListsTheShipsTemplatesWithTheirRowIds()
        {
            ship chosen = Db.AddShip();
            template first = Db.AddTemplate(chosen.ship_id, 6, TemplateXml());
            var vm = new MainViewModel { SelectedShip = new ShipDef(chosen.ship_id, chosen.ship_code, chosen.ship_name) };
            Assert.Equal(chosen.ship_code, Settings.Default.CurrentShip);
            // Added after construction, so the assertion below checks the reload done by
            // GetTemplatesCommand.
            template second = Db.AddTemplate(chosen.ship_id, 6, TemplateXml());

            vm.GetTemplatesCommand.Execute(null);

            // Both sides are sorted, so the order of the list is not part of the check.
            Assert.Equal(new[] { first.template_id, second.template_id }.OrderBy(id => id), vm.TemplateList.Select(t => t.TemplateID).OrderBy(id => id));
            // The name comes from the template XML that TemplateXml built.
            Assert.Equal("Speed", vm.TemplateList[0].SelectedMessageDefSets.Single().MessageDefinitionName);
        }
    }
}
