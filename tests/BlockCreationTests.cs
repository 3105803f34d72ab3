/*
 * Checks the state a newly created block starts in. A Host loads the plugin type from the test
 * assembly, creates the block, and the assertions read values, ports, functions and hardware
 * requirements back through backslash-separated paths. The first test checks the type identity and
 * the layout. The second checks the defaults of a block that starts with the Ps channel type.
 */
using System.Linq;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostStandIn;
using Xunit;

namespace PowerSwitch.Tests
{
    public class BlockCreationTests
    {
        [Fact]
        public void HostFindsThePluginByItsAttributeAndReadsItsLayout()
        {
            Host host = new Host(typeof(TypePlugin).Assembly);

            // Assert.Single fails unless the assembly exposes exactly one block type.
            IFunctionBlockTypePlugin plugin = Assert.Single(host.BlockTypes).Plugin;
            Assert.Equal("SmartHil", plugin.TypeId.system);
            Assert.Equal("SmartHil_PowerSwitch", plugin.TypeId.typeName);
            Assert.Equal("1.1.0.3", plugin.TypeId.pluginVersion);
            // The supported layers are a flag combination, so equality requires exactly these
            // three flags and no others.
            Assert.Equal(PhysicalLayer.XP | PhysicalLayer.XP_SLOT | PhysicalLayer.XP_POD, plugin.SupportedPhysicalLayers);
            // Only the presence of the Imax path in the layout text is checked, not where it sits
            // or what it holds.
            Assert.Contains(@"ConfigParameters\PluginSection\Imax", host.ReadLayout(plugin.LayoutFileName));
        }

        [Fact]
        public void NewBlockHasPsStructurePortsAndRequirements()
        {
            FunctionBlock block = new Host(typeof(TypePlugin).Assembly).CreateBlock("PowerSwitch#1");

            // ConfigRoot paths start below ConfigParameters, so "ChannelType" is the same value
            // the edit tests reach as ConfigParameters\ChannelType.
            Assert.Equal("Ps", block.ConfigRoot.Value("ChannelType").Value);
            DataValue level = block.Root.Value(@"ConfigParameters\PluginSection\AveragingLevel");
            // With the Ps channel type the averaging level is locked; switching to PsAcIn makes it
            // writable.
            Assert.True(level.ReadOnly);
            Assert.Equal("Dynamic", level.Value.ToString());
            DataValue imax = block.Root.Value(@"ConfigParameters\PluginSection\Imax");
            Assert.Equal(10.0, imax.Value);
            // The range prints as "min..max", so the default Imax of 10 lies inside 0..36.
            Assert.Equal("0..36", imax.Range.ToString());
            Assert.Equal("V", block.Root.Value(@"ConfigParameters\PluginSection\Umax").Unit);
            Assert.False(block.ConfigRoot.Value("UserRangeChecking").Enabled);

            // Port names end in the channel type, and the order matters because Equal compares the
            // sequences element by element.
            Assert.Equal(new[] { "PowerSwitch_VBatPs", "PowerSwitch_VRefPs" }, block.Ports.Select(p => p.Name));
            Assert.All(block.Ports, p => Assert.NotNull(p.Potential));
            DataValue openCircuit = block.Root.Value(@"OuterPorts\PowerSwitch_VBatPs\ConfigParameters\FIU\OpenCircuit");
            Assert.Equal(false, openCircuit.Value);
            Assert.True(openCircuit.ReadOnly);
            Assert.False(openCircuit.Enabled);

            // The nested Assert.Single calls require exactly one function holding exactly one
            // signal.
            FunctionSignal powerSwitch = Assert.Single(Assert.Single(block.Functions).Signals);
            Assert.Equal("UInt32", powerSwitch.DataType);
            Assert.False(block.Root.Value(@"Functions\PowerSwitch\InnerPorts\PowerSwitch\ConfigParameters\UserRange\UserMaximumValue").Enabled);
            Assert.Equal(3, block.EquivalentCircuits.Count);

            // The abstract tree holds one atom tagged with the channel type, and at the default
            // Imax of 10 the concrete tree also resolves to a single channel.
            AtomicResourceRequirement atom = Assert.Single(block.HwRequirements.AbstractRequirementTree.DeepAtoms);
            Assert.Contains(atom.RequiredProperties, p => p.Key == "ChannelType" && (string)p.Value == "Ps");
            Assert.Single(block.HwRequirements.ConcreteRequirements.InternalTree.DeepAtoms);
        }
    }
}
