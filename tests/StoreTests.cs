/*
 * Saves a block to a temp file and opens it again through the host, passing the saved block so the
 * opened one replaces it. The first test checks that the reopened block keeps its values, derived
 * limits, ports, signal links and requirements, and still reacts to edits through re-attached
 * ranges and handlers. The second checks that the replaced block's extension is removed from the
 * generator's build and make participants.
 */
using System;
using System.IO;
using System.Linq;
using torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch;
using torneTec.HostCoreServer.SignalChainGenerator;
using torneTec.HostStandIn;
using Xunit;

namespace PowerSwitch.Tests
{
    public class StoreTests
    {
        [Fact]
        public void OpenedBlockKeepsValuesPortsAndLinksAndStillReactsToEdits()
        {
            Host host = new Host(typeof(TypePlugin).Assembly);
            FunctionBlock saved = host.CreateBlock("PowerSwitch#1");
            Host.Set(saved, @"ConfigParameters\ChannelType", "PsAcIn");
            Host.Set(saved, @"ConfigParameters\PluginSection\Imax", "25");
            // Adding a port id marks the signal as linked, which the reopened block reports
            // through HasValidIOTriggering.
            saved.Functions[0].Signals[0].LinkedPortIds.Add("Model.Out");
            FunctionBlock block = Open(host, saved);

            // The host's block list holds only the reopened block, so the saved one was replaced
            // rather than kept alongside.
            Assert.Equal(new[] { block }, host.BlockTypes[0].Blocks);
            Assert.Equal("PsAcIn", block.ConfigRoot.Value("ChannelType").Value);
            // Imax comes back as the double 25.0, not as the string that was written.
            Assert.Equal(25.0, block.Root.Value(@"ConfigParameters\PluginSection\Imax").Value);
            DataValue level = block.Root.Value(@"ConfigParameters\PluginSection\AveragingLevel");
            Assert.Equal(AveragingLevelStates.Dynamic, level.Value);
            Assert.False(level.ReadOnly);
            // The CurrentIn maximum keeps the 27 derived from an Imax of 25 before saving.
            Assert.Equal(27.0, block.Root.Value(@"Functions\PowerSwitch\InnerPorts\CurrentIn\ConfigParameters\AbsoluteMax").Value);
            DataValue openCircuit = block.Root.Value(@"OuterPorts\PowerSwitch_VBatPsAcIn\ConfigParameters\FIU\OpenCircuit");
            Assert.True(openCircuit.ReadOnly);
            Assert.False(openCircuit.Enabled);
            Assert.Equal(new[] { "PowerSwitch_VBatPsAcIn", "PowerSwitch_VRefPsAcIn" }, block.Ports.Select(p => p.Name));
            Assert.All(block.Ports, p => Assert.NotNull(p.Potential));
            Assert.True(block.HasValidIOTriggering(false));
            Assert.Equal(3, block.HwRequirements.ConcreteRequirements.InternalTree.DeepAtoms.Count());

            // Read re-attached the ranges and handlers.
            Assert.Throws<ArgumentOutOfRangeException>(() => Host.Set(block, @"ConfigParameters\PluginSection\Imax", "40"));
            // Changing the type after reopening still renames the ports and drops CurrentIn, so
            // the handlers run again.
            Host.Set(block, @"ConfigParameters\ChannelType", "Ps");
            Assert.Equal(new[] { "PowerSwitch_VBatPs", "PowerSwitch_VRefPs" }, block.Ports.Select(p => p.Name));
            Assert.Equal(new[] { "PowerSwitch" }, block.Functions[0].Signals.Select(s => s.Name));
        }

        [Fact]
        public void DisposedExtensionOfTheReplacedBlockTakesNoPartInTheBuild()
        {
            Host host = new Host(typeof(TypePlugin).Assembly);
            FunctionBlock old = host.CreateBlock("PowerSwitch#1");
            FunctionBlock block = Open(host, old);

            // The generator is looked up by the application id of the host's root.
            SignalChainGeneratorService generator = SignalChainGeneratorAccess.GetGenerator(host.Root.ApplicationID);
            Assert.DoesNotContain((IBuildParticipant)old.Extension, generator.BuildParticipants);
            Assert.DoesNotContain((IMakeParticipant)old.Extension, generator.MakeParticipants);
            // Exactly one participant of each kind remains, and it is the new block's extension.
            Assert.Same(block.Extension, Assert.Single(generator.BuildParticipants));
            Assert.Same(block.Extension, Assert.Single(generator.MakeParticipants));
        }

        private static FunctionBlock Open(Host host, FunctionBlock block)
        {
            // GetTempFileName creates the file on disk; the finally block deletes it even if
            // saving or opening throws.
            string file = Path.GetTempFileName();
            try
            {
                Host.Save(block, file);
                return host.Open(file, block);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
