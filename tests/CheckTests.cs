/*
 * Exercises the single check on the plugin section, which warns during checkout when the Precise
 * averaging level is set on a PsAcIn channel. Each test starts from a new block created in the
 * field initializer. The Check property looks the check up again on every access. Assertions
 * compare the checkout report text as well as the check's own result and last message.
 */
using System.Linq;
using torneTec.HostCoreServer.ConsistencyCheck;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch;
using torneTec.HostStandIn;
using Xunit;

namespace PowerSwitch.Tests
{
    public class CheckTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test starts from an
        /// unedited block.
        /// </summary>
        private readonly FunctionBlock block = new Host(typeof(TypePlugin).Assembly).CreateBlock("PowerSwitch#1");

        /// <summary>
        /// Single fails if the plugin section carries no check or more than one.
        /// </summary>
        private CheckBase Check => this.block.Root.FindNode(@"ConfigParameters\PluginSection").Checks.Single();

        [Fact]
        public void CheckoutWarnsThatPreciseAveragingLowersTheCurrent()
        {
            Host.Set(this.block, @"ConfigParameters\ChannelType", "PsAcIn");
            Host.Set(this.block, @"ConfigParameters\PluginSection\AveragingLevel", "Precise");

            string report = Host.Checkout(this.block);

            // The warning shows the current limit of 2 for one channel, the parameter name,
            // Dynamic as the alternative level, and the channel count.
            Assert.Contains("SuccessfulSometimes Warning TypeAPowerSwitch 212.10.1: 2, AveragingLevel, , Dynamic, 1 required hardware channel", report);
        }

        [Fact]
        public void CheckoutNamesTheDynamicLevelWhenItsTranslationIsMissing()
        {
            Host.Set(this.block, @"ConfigParameters\ChannelType", "PsAcIn");
            Host.Set(this.block, @"ConfigParameters\PluginSection\AveragingLevel", "Precise");
            // Restricting the range to Precise removes the entry for Dynamic, yet the message
            // still names Dynamic.
            this.block.Root.Value(@"ConfigParameters\PluginSection\AveragingLevel").Range = new ItemRange<string>(new[] { "Precise" });

            Assert.Contains("Warning TypeAPowerSwitch 212.10.1: 2, AveragingLevel, , Dynamic, 1 required hardware channel", Host.Checkout(this.block));
        }

        [Theory]
        [InlineData("Precise", "Ps")]
        [InlineData("Dynamic", "PsAcIn")]
        public void CheckoutPassesSilentlyForReadOnlyOrDynamicLevel(string level, string finalChannelType)
        {
            Host.Set(this.block, @"ConfigParameters\ChannelType", "PsAcIn");
            Host.Set(this.block, @"ConfigParameters\PluginSection\AveragingLevel", level);
            // Going back to Ps keeps the level at Precise but locked, and the check stays silent;
            // Dynamic on PsAcIn is silent too.
            Host.Set(this.block, @"ConfigParameters\ChannelType", finalChannelType);

            Assert.EndsWith(": Successful", Host.Checkout(this.block).Trim());
            Assert.Null(this.Check.LastCheckMessage);
        }

        [Fact]
        public void PreciseWithSeveralChannelsScalesTheLimitAndOutsideCheckoutNothingIsReported()
        {
            Host.Set(this.block, @"ConfigParameters\ChannelType", "PsAcIn");
            Host.Set(this.block, @"ConfigParameters\PluginSection\Imax", "25");
            Host.Set(this.block, @"ConfigParameters\PluginSection\AveragingLevel", "Precise");

            // Running the check directly returns Successful with no message; the warning appears
            // only during checkout.
            Assert.Equal(CheckResultCode.Successful, this.Check.Run());
            Assert.Null(this.Check.LastCheckMessage);

            string report = Host.Checkout(this.block);

            // With an Imax of 25 three channels are needed, and the limit grows from 2 for one
            // channel to 5.4 for three.
            Assert.Contains("Warning TypeAPowerSwitch 212.10.1: 5.4, AveragingLevel, , Dynamic, 3 required hardware channels", report);
        }
    }
}
