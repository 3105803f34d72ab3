/*
 * Checks the hardware side of the block. The plugin's resource type manager offers Ps and PsAcIn,
 * and the concrete requirements on a block follow Imax and the channel type. The Transformer, fed
 * requirements built by TypePlugin without any block, maps the current to channel roles or returns
 * null when the channel type cannot supply it.
 */
using System.Linq;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;
using torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch;
using torneTec.HostStandIn;
using Xunit;

namespace PowerSwitch.Tests
{
    public class HardwareTests
    {
        [Fact]
        public void RequirementsFollowImaxAndChannelTypeThroughThePluginsResourceTypeManager()
        {
            FunctionBlock block = new Host(typeof(TypePlugin).Assembly).CreateBlock("PowerSwitch#1");
            Assert.Equal(new[] { "Ps", "PsAcIn" }, block.Parent.Plugin.ResourceTypeManager.AvailableResourceTypes.Select(t => t.Name));
            // With a single channel, no channel role carries a driver binding.
            Assert.Empty(block.HwRequirements.ConcreteRequirements.InternalTree.DeepAtoms.SelectMany(a => block.HwRequirements.ConcreteRequirements.GetChannelRole(a).DriverBindings));

            Host.Set(block, @"ConfigParameters\PluginSection\Imax", "25");
            // Raising Imax to 25 turns the single channel into three.
            Assert.Equal(3, block.HwRequirements.ConcreteRequirements.InternalTree.DeepAtoms.Count());

            Host.Set(block, @"ConfigParameters\ChannelType", "PsAcIn");
            ConcreteRequirements concrete = block.HwRequirements.ConcreteRequirements;
            // Switching the type keeps three channels and moves them into one PsAcIn subgroup.
            Assert.Equal("PsAcIn", concrete.InternalTree.Subgroups.Single().Name);
            Assert.Equal(3, concrete.InternalTree.DeepAtoms.Count());
        }

        [Theory]
        [InlineData(10.0, 1)]
        [InlineData(28.0, 4)]
        public void TransformerGivesOneChannelOrCurrentEnhancedChannels(double imax, int channels)
        {
            ConcreteRequirements concrete = new Transformer().TransformRequirements(
                TypePlugin.CreateAbstractRequirements("B", imax, "Ps"), HwLibAccess.GetChannelType("Ps"));

            var roles = concrete.InternalTree.DeepAtoms.Select(concrete.GetChannelRole).ToList();
            Assert.Equal(channels, roles.Count);
            // Every channel gets a role with its own name.
            Assert.Equal(channels, roles.Select(r => r.Name).Distinct().Count());
            // Bindings starting with "I" appear exactly when more than one channel is used, as at
            // 28 A with four channels.
            Assert.All(roles, r => Assert.Equal(channels > 1, r.DriverBindings.Any(b => b.StartsWith("I"))));
        }

        [Fact]
        public void TransformerReturnsNullWhenTheChannelTypeCannotMeetTheCurrent()
        {
            // At 50 A the Ps channel type cannot meet the current, and the transformer returns
            // null rather than throwing.
            Assert.Null(new Transformer().TransformRequirements(
                TypePlugin.CreateAbstractRequirements("B", 50.0, "Ps"), HwLibAccess.GetChannelType("Ps")));
        }
    }
}
