/*
 * Builds a block through the host and searches the generated text for driver creation, channel
 * mapping, hook bodies and messages. Build creates a fresh host and block, applies the edits in
 * order and returns the build output. An edit is either "PATH=VALUE" or a bare signal name to
 * link. Hook extracts the four-space-indented lines that follow a "Hook NAME:" header. The cases
 * cover the unlinked default, linked signals, the PsAcIn channel type, the initialization and
 * termination modes, the fallback when the rack lacks channels, and cleanup after the build.
 */
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostStandIn;
using Xunit;

namespace PowerSwitch.Tests
{
    public class BuildTests
    {
        /// <summary>
        /// This edit switches the channel type to PsAcIn, which brings in the CurrentIn signal and
        /// the averaging level code.
        /// </summary>
        private const string AcIn = @"ConfigParameters\ChannelType=PsAcIn";
        /// <summary>
        /// Tests append a value name and "=value" to this prefix to edit the PowerSwitch signal's
        /// parameters.
        /// </summary>
        private const string PowerSwitchConfig = @"Functions\PowerSwitch\InnerPorts\PowerSwitch\ConfigParameters\";

        [Fact]
        public void NewBlockBuildCreatesTheDriverOnOneRackChannelAndReportsNoValidIO()
        {
            FunctionBlock block;
            string text = Build(out block);

            // The driver is created in the pre-RTOS init hook; binding to the channel and naming
            // follow in the post-RTOS hook.
            Assert.Contains("pPowerSwitch_1 = DsCPowerSwitch::create(ErrorList, pApp", Hook(text, "ApSimEngineOnInitIoPreRtosInit"));
            // With the default Ps channel type, the single required channel maps to
            // DS_IO_CH(1,3,1); with PsAcIn it maps to (1,4,1).
            Assert.Contains("1: DS_IO_CH(1,3,1)", text);
            Assert.Contains("#define POWERSWITCH_1_CHANNEL_1 DS_IO_MAP(g_ResourceMap, 1)", text);
            string init = Hook(text, "ApSimEngineOnInitIoPostRtosInit");
            Assert.Contains("getInstance(ErrorList, POWERSWITCH_1_CHANNEL_1), DsNPowerSwitch::LogicalChannel::Default, "
                + "DsNPowerSwitch::ChannelProperties::Role::None | DsNPowerSwitch::ChannelProperties::Enhancement::None);", init);
            Assert.Contains("pPowerSwitch_1->setName(ErrorList, \"PowerSwitch#1\");", init);
            // No signal is linked, so no model binds the driver, and the build reports
            // MID_PWR_SWITCH_NO_VALID_IO instead.
            Assert.DoesNotContain("bindDriver", init);
            // Comparing the whole hook body shows run-time init holds only this line: the default
            // initial value switches the output Off.
            Assert.Equal("    pPowerSwitch_1->setPowerSwitch(ErrorList, DsNPowerSwitch::PowerSwitch::Off);\n", Hook(text, "ApSimEngineRunTimeInit"));
            Assert.DoesNotContain("setPowerSwitch", Hook(text, "ApSimEngineOnStopIo"));
            // Averaging level code appears only for PsAcIn.
            Assert.DoesNotContain("AveragingLevel", text);
            Assert.Contains("dspowerswitchdrv", text);
            Assert.Contains("MID_PWR_SWITCH_NO_VALID_IO: PowerSwitch#1", text);
            Assert.DoesNotContain("MID_NOT_ALL_IO_CHANNELS_ARE_AVAILABLE", text);
            // Without a linked signal IsTARelevant stays false; linking a signal in the next
            // theory makes it true.
            Assert.False(block.IsTARelevant);
            Assert.All(block.Ports, p => Assert.False(p.IsConnectedWithSimulatedResources));
        }

        [Theory]
        [InlineData(new string[0], "PowerSwitch", "pPowerSwitch_1->setPowerSwitch(ErrorList, PowerSwitchModel_PowerSwitch);")]
        [InlineData(new[] { AcIn }, "CurrentIn", "PowerSwitchModel_CurrentIn = pPowerSwitch_1->getCurrentIn(ErrorList);")]
        public void LinkedSignalIsBoundToTheModelPortVariable(string[] edits, string signal, string code)
        {
            FunctionBlock block;
            // The signal name is appended without '=', so Build links it after all the other
            // edits.
            string text = Build(out block, edits.Append(signal).ToArray());

            // The hook named after the model port holds exactly one line. For PowerSwitch it
            // writes the model value to the driver; for CurrentIn it reads the driver into the
            // model variable.
            Assert.Equal("    " + code + "\n", Hook(text, "PowerSwitchModel." + signal));
            Assert.Contains("pPowerSwitchModel->bindDriver(ErrorList, pPowerSwitch_1);", Hook(text, "ApSimEngineOnInitIoPostRtosInit"));
            Assert.DoesNotContain("MID_PWR_SWITCH_NO_VALID_IO", text);
            Assert.True(block.IsTARelevant);
        }

        [Fact]
        public void AcChannelAddsAveragingLevelAndCurrentInCode()
        {
            FunctionBlock block;
            string text = Build(out block, AcIn);

            Assert.Contains("1: DS_IO_CH(1,4,1)", text);
            // The averaging level becomes a tunable UInt32 variable with range 1..2. It is set to
            // the Dynamic constant in post-RTOS init and passed to the driver at the end of the
            // I/O start hook.
            Assert.Contains("UInt32 PowerSwitch_1_AveragingLevel; /* tunable */", text);
            Assert.Contains("PowerSwitch_1_AveragingLevel UInt32 ReadWrite range 1..2, FunctionBlock PowerSwitch#1 (Normal)", text);
            string init = Hook(text, "ApSimEngineOnInitIoPostRtosInit");
            Assert.Contains("PowerSwitch_1_AveragingLevel = DsNPowerSwitch::AveragingLevel::Dynamic;", init);
            Assert.Contains("PowerSwitch_1_InitialCurrentIn = 0;", init);
            // StartsWith requires the initial current to be set before anything else in run-time
            // init.
            Assert.StartsWith("    pPowerSwitch_1->setCurrentInInitial(ErrorList, 0);", Hook(text, "ApSimEngineRunTimeInit"));
            Assert.EndsWith("pPowerSwitch_1->setAveragingLevel(ErrorList, PowerSwitch_1_AveragingLevel);\n", Hook(text, "ApSimEngineOnStartIo"));
        }

        [Theory]
        [InlineData("UseInitialValues", "setCurrentInInitial(ErrorList, PowerSwitch_1_InitialCurrentIn);",
            "    PowerSwitch_1_InitialCurrentIn = pPowerSwitch_1->getCurrentIn(ErrorList);\n")]
        [InlineData("UseTunableInitialValues", "// Set initial values\n    pPowerSwitch_1->setPowerSwitch(ErrorList, DsNPowerSwitch::PowerSwitch::Off);\n"
            + "    pPowerSwitch_1->setCurrentInInitial(ErrorList, 0);", "")]
        public void InitializationModeChoosesTheStartAndStopHooks(string mode, string start, string stop)
        {
            FunctionBlock block;
            // The mode edit comes after AcIn because only that channel type has a CurrentIn
            // signal.
            string text = Build(out block, AcIn, @"ConfigParameters\InitializationMode=" + mode);

            Assert.Contains(start, Hook(text, "ApSimEngineOnStartIo"));
            Assert.Equal(stop, Hook(text, "ApSimEngineOnStopIo"));
            // Only UseInitialValues declares the variable that the stop hook fills from
            // getCurrentIn. UseTunableInitialValues sets fixed initial values at start and leaves
            // the stop hook empty.
            Assert.Equal(mode == "UseInitialValues", text.Contains("dsfloat PowerSwitch_1_InitialCurrentIn;"));
        }

        [Theory]
        [InlineData("1", "0", "On", "Off")]
        [InlineData("0", "1", "Off", "On")]
        public void InitialAndStopTerminationValuesSwitchOnOnlyForOne(string initial, string termination, string atInit, string atStop)
        {
            FunctionBlock block;
            // TerminationOutputMode=Stop makes the stop hook write the termination value. Both the
            // initial and the termination value map 1 to On and 0 to Off.
            string text = Build(out block, PowerSwitchConfig + "InitialValue=" + initial,
                @"ConfigParameters\TerminationOutputMode=Stop", PowerSwitchConfig + "TerminationValue=" + termination);

            Assert.Contains("setPowerSwitch(ErrorList, DsNPowerSwitch::PowerSwitch::" + atInit + ");", Hook(text, "ApSimEngineRunTimeInit"));
            Assert.Equal("    pPowerSwitch_1->setPowerSwitch(ErrorList, DsNPowerSwitch::PowerSwitch::" + atStop + ");\n", Hook(text, "ApSimEngineOnStopIo"));
        }

        [Fact]
        public void RackWithoutEnoughChannelsFallsBackAndMarksTheSupplyPortsUntilItFits()
        {
            Host host = new Host(typeof(TypePlugin).Assembly);
            FunctionBlock block = host.CreateBlock("PowerSwitch#1");
            Host.Set(block, @"ConfigParameters\ChannelType", "PsAcIn");
            // With PsAcIn, an Imax of 25 needs three channels. The rack lacks them, so all three
            // fall back to DS_IO_CH(0,{0},0) and use the Current enhancement.
            Host.Set(block, @"ConfigParameters\PluginSection\Imax", "25");
            string text = host.Build();

            Assert.Contains("MID_NOT_ALL_IO_CHANNELS_ARE_AVAILABLE: PowerSwitch#1", text);
            Assert.Equal(3, Regex.Matches(text, @"\d: DS_IO_CH\(0,\{0\},0\)").Count);
            Assert.Contains("POWERSWITCH_1_CHANNEL_3)", text);
            Assert.Contains("Enhancement::Current);", text);
            // While the fallback is in use, every port is marked as connected with simulated
            // resources.
            Assert.All(block.Ports, p => Assert.True(p.IsConnectedWithSimulatedResources));

            // At an Imax of 10 only one channel is needed, so rebuilding the same block on the
            // same host clears both the warning and the port marks.
            Host.Set(block, @"ConfigParameters\PluginSection\Imax", "10");
            text = host.Build();
            Assert.DoesNotContain("MID_NOT_ALL_IO_CHANNELS_ARE_AVAILABLE", text);
            Assert.All(block.Ports, p => Assert.False(p.IsConnectedWithSimulatedResources));
        }

        [Fact]
        public void CleanUpClearsTheResourceTableIndicesAndEndsStatusReporting()
        {
            FunctionBlock block;
            Build(out block);

            // After the build the resource manager holds no table indices, and the extension adds
            // no status sub-containers.
            Assert.Empty(block.ResourceManager.ResourceTableIndices);
            ICoreMessageContainer container = new MessageContainer("after the build");
            // AddStatusInformation takes the container by ref, and the cast back assumes it is
            // still a MessageContainer.
            block.Extension.AddStatusInformation(ref container);
            Assert.Empty(((MessageContainer)container).SubContainers);
        }

        /// <summary>
        /// A new block with the edits ("PATH=VALUE", or a signal name to link), built.
        /// </summary>
        private static string Build(out FunctionBlock block, params string[] edits)
        {
            // Each call gets its own host, so no two builds share blocks.
            Host host = new Host(typeof(TypePlugin).Assembly);
            block = host.CreateBlock("PowerSwitch#1");
            // A part without '=' is a signal name to link; otherwise the first part is the path
            // and the second is the value.
            foreach (string[] edit in edits.Select(e => e.Split('=')))
            {
                if (edit.Length == 1)
                {
                    Host.Link(block, edit[0]);
                }
                else
                {
                    Host.Set(block, edit[0], edit[1]);
                }
            }
            return host.Build();
        }

        private static string Hook(string text, string hook)
        {
            // Captures the consecutive four-space-indented lines after the header. If the hook is
            // absent the match fails, and the group's Value is an empty string.
            return Regex.Match(text, "Hook " + Regex.Escape(hook) + ":\n((?:    .*\n)*)").Groups[1].Value;
        }
    }
}
