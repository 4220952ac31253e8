/*
 * Round-trips SimulatorTemplate through Db.WriteXml and Db.ReadXml for each output mode and for no
 * output. It also checks how the end time follows the release bound. Output settings are compared
 * as name=value text built by reflection, so every string property of the output must survive the
 * XML.
 */
using System;
using System.Linq;
using SimulatorManager.ViewModel;
using Xunit;

namespace Tests
{
    public class SimulatorTemplateTests
    {
        /// <summary>
        /// Each mode gets an output with filled-in values, so a setting lost in the XML shows up as
        /// a difference.
        /// </summary>
        private static IOutput NewOutput(EnumOutputMode mode)
        {
            switch (mode)
            {
            case EnumOutputMode.OUTPUTMODE_COMPORT:
                return new OutputComPortViewModel { ComPort = "COM3", BaudRate = "4800", DataBits = "7", Parity = "Even", StopBits = "Two", HandShake = "XOnXOff", UpdateRate = "250" };
            case EnumOutputMode.OUTPUTMODE_TCPSOCKET:
                return new OutputTCPSocketViewModel { Port = "5000", UpdateRate = "250" };
            // Any other mode, here OUTPUTMODE_DATAHUB, gets the data hub output.
            default:
                return new OutputDataHubViewModel { URL = "http://127.0.0.1", Port = "49583", UpdateRate = "250" };
            }
        }

        /// <summary>Every text setting of an output, by name.</summary>
        private static string[] Settings(IOutput output)
        {
            // Both outputs are the same type, as checked just before, so the two arrays line up
            // property by property.
            return output.GetType().GetProperties().Where(p => p.PropertyType == typeof(string)).Select(p => p.Name + "=" + p.GetValue(output)).ToArray();
        }

        [Theory]
        [InlineData(EnumOutputMode.OUTPUTMODE_COMPORT)]
        [InlineData(EnumOutputMode.OUTPUTMODE_TCPSOCKET)]
        [InlineData(EnumOutputMode.OUTPUTMODE_DATAHUB)]
        public void TemplateReadsBackFromItsXml(EnumOutputMode mode)
        {
            var definitions = new[] { new MessageDef(Guid.NewGuid(), "Speed"), new MessageDef(Guid.NewGuid(), "Heading") };
            SimulatorTemplate template = Db.NewTemplate("2020-01-01 10:00", "2020-01-01 12:30", NewOutput(mode), mode, definitions);

            SimulatorTemplate read = Db.ReadXml(Db.WriteXml(template));

            Assert.Equal("2020-01-01 10:00", read.Timestamp_Start);
            Assert.Equal("2020-01-01 12:30", read.Timestamp_End);
            Assert.Equal(mode, read.OutputMode);
            // The read output must be the same concrete class as the saved one, not just some
            // IOutput.
            Assert.IsType(template.OutputVM.GetType(), read.OutputVM);
            Assert.Equal(Settings(template.OutputVM), Settings(read.OutputVM));
            // Ids and names are compared together and in order, so swapped or reordered
            // definitions fail.
            Assert.Equal(definitions.Select(d => d.MessageDefinitionID + " " + d.MessageDefinitionName),
                read.SelectedMessageDefSets.Select(d => d.MessageDefinitionID + " " + d.MessageDefinitionName));
        }

        [Fact]
        public void TemplateWithNoOutputReadsBackItsDefinitions()
        {
            // A null OutputVM with OUTPUTMODE_NULL must still serialize and bring back its
            // definitions.
            SimulatorTemplate template = Db.NewTemplate("2020-01-01 10:00", "2020-01-01 12:30", null, EnumOutputMode.OUTPUTMODE_NULL, new MessageDef(Guid.NewGuid(), "Speed"));

            SimulatorTemplate read = Db.ReadXml(Db.WriteXml(template));

            Assert.Equal("Speed", read.SelectedMessageDefSets.Single().MessageDefinitionName);
        }

        [Fact]
        public void EndTakesTheReleaseBoundAfterTheStart()
        {
            var template = new SimulatorTemplate { Timestamp_Start = "2020-01-01 10:00" };

            template.RetrievedfromDBTimestamp_End = "2020-01-01 12:00";
            // Setting the database bound, which lies after the start, also sets Timestamp_End.
            Assert.Equal("2020-01-01 12:00", template.Timestamp_End);

            template.Timestamp_End = "2020-01-01 10:00";
            // An end equal to the start is not taken, so the end stays at the release bound.
            Assert.Equal("2020-01-01 12:00", template.Timestamp_End);
        }
    }
}
