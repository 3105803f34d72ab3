/*
 * Covers how edits on a block cascade. Changing the channel type adds or removes the CurrentIn
 * signal, renames the ports and changes the requirement group. Imax drives the CurrentIn maximum
 * and the requirement property. The termination mode locks or frees the termination value. A
 * refused write must throw with the path in its message and leave the value unchanged.
 */
using System;
using System.Linq;
using torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch;
using torneTec.HostStandIn;
using Xunit;

namespace PowerSwitch.Tests
{
    public class EditTests
    {
        private const string ChannelType = @"ConfigParameters\ChannelType";
        private const string Imax = @"ConfigParameters\PluginSection\Imax";
        /// <summary>
        /// The trailing backslash lets tests append the sub-path directly.
        /// </summary>
        private const string CurrentIn = @"Functions\PowerSwitch\InnerPorts\CurrentIn\";

        private readonly FunctionBlock block = new Host(typeof(TypePlugin).Assembly).CreateBlock("PowerSwitch#1");

        [Fact]
        public void ChannelTypePsAcInAddsCurrentInAndReplacesPortsAndPsReversesIt()
        {
            Host.Set(this.block, ChannelType, "PsAcIn");

            FunctionSignal currentIn = this.block.Functions[0].Signals.Single(s => s.Name == "CurrentIn");
            // CurrentIn is a dsfloat in amperes; its termination value and user minimum are
            // disabled, and the library manages its port configuration.
            Assert.Equal(("dsfloat", "A"), (currentIn.DataType, currentIn.Unit));
            Assert.False(this.block.Root.Value(CurrentIn + @"ConfigParameters\TerminationValue").Enabled);
            Assert.False(this.block.Root.Value(CurrentIn + @"ConfigParameters\UserRange\UserMinimumValue").Enabled);
            Assert.Equal("Enabled", this.block.Root.Value(CurrentIn + @"PortReadOnlyParameters\PortConfigurationManagedByFuncLib").Value);
            // At the default Imax of 10 with one channel, the maximum equals Imax.
            Assert.Equal(10.0, currentIn.AbsoluteMax);
            Assert.False(this.block.Root.Value(@"ConfigParameters\PluginSection\AveragingLevel").ReadOnly);
            Assert.Equal(new[] { "PowerSwitch_VBatPsAcIn", "PowerSwitch_VRefPsAcIn" }, this.block.Ports.Select(p => p.Name));
            Assert.All(this.block.Ports, p => Assert.NotNull(p.Potential));
            Assert.True(this.block.Root.Value(@"OuterPorts\PowerSwitch_VBatPsAcIn\ConfigParameters\FIU\ShortenToGND").ReadOnly);
            Assert.Equal("PsAcIn", this.block.HwRequirements.AbstractRequirementTree.Subgroups[0].Name);

            // Going back to Ps removes the CurrentIn node entirely, so FindNode returns null.
            Host.Set(this.block, ChannelType, "Ps");

            Assert.Single(this.block.Functions[0].Signals);
            Assert.Null(this.block.Root.FindNode(@"Functions\PowerSwitch\InnerPorts\CurrentIn"));
            Assert.True(this.block.Root.Value(@"ConfigParameters\PluginSection\AveragingLevel").ReadOnly);
            Assert.Equal(new[] { "PowerSwitch_VBatPs", "PowerSwitch_VRefPs" }, this.block.Ports.Select(p => p.Name));
            Assert.Equal("Ps", this.block.HwRequirements.AbstractRequirementTree.Subgroups[0].Name);
        }

        [Theory]
        [InlineData("25", 27.0)]
        public void ImaxSetsCurrentInMaximumByChannelCountAndTheRequirement(string imax, double absoluteMax)
        {
            Host.Set(this.block, ChannelType, "PsAcIn");

            Host.Set(this.block, Imax, imax);

            // The maximum is compared to six decimal places because it is computed.
            Assert.Equal(absoluteMax, (double)this.block.Root.Value(CurrentIn + @"ConfigParameters\AbsoluteMax").Value, 6);
            Assert.Contains(this.block.HwRequirements.AbstractRequirementTree.DeepAtoms.Single().RequiredProperties,
                p => p.Key == "PowerSwitch_CurrentInMax" && Convert.ToDouble(p.Value) == double.Parse(imax));
        }

        [Theory]
        [InlineData("Off")]
        public void TerminationModeOnLocksTheTerminationValueAndOtherModesFreeIt(string otherMode)
        {
            DataValue terminationValue = this.block.Root.Value(@"Functions\PowerSwitch\InnerPorts\PowerSwitch\ConfigParameters\TerminationValue");

            // Setting another mode afterwards must free the value again, so the lock does not stay
            // after On is left.
            Host.Set(this.block, @"ConfigParameters\TerminationOutputMode", "On");
            Assert.True(terminationValue.ReadOnly);

            Host.Set(this.block, @"ConfigParameters\TerminationOutputMode", otherMode);
            Assert.False(terminationValue.ReadOnly);
        }

        [Theory]
        [InlineData(ChannelType, "Foo")]
        [InlineData(Imax, "50")]
        [InlineData(@"ConfigParameters\PluginSection\AveragingLevel", "Precise")]
        public void RefusedWriteNamesTheValueAndChangesNothing(string path, string value)
        {
            object before = this.block.Root.Value(path).Value;

            // ThrowsAny accepts any exception type, including derived ones.
            Exception refusal = Assert.ThrowsAny<Exception>(() => Host.Set(this.block, path, value));

            Assert.Contains(path, refusal.Message);
            // The value must be the same before and after, so a refused write leaves no partial
            // change.
            Assert.Equal(before, this.block.Root.Value(path).Value);
        }
    }
}
