/*
 * Tests migration of stored block XML from older internal versions. Stored builds a configuration
 * holding block PowerSwitch_1 at a given version, plus entries for a second block, PowerSwitch_10,
 * whose ids share that prefix. Migrate passes the block element, wrapped in an XmlSerializeNode,
 * to the plugin's migrator together with a library version. The steps add equivalent circuit use
 * cases, rename ports and ids for PsAcIn, reset FIU values and let the library manage CurrentIn.
 * At and Values read results back by XPath.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.Migration;
using torneTec.HostStandIn;
using Xunit;

namespace PowerSwitch.Tests
{
    public class MigrationTests
    {
        /// <summary>
        /// Both signals start as Disabled, so a switch to Enabled shows which signal a step
        /// touched.
        /// </summary>
        private const string Managed = "<PortReadOnlyParameters><PortConfigurationManagedByFuncLib>Disabled</PortConfigurationManagedByFuncLib></PortReadOnlyParameters>";

        [Fact]
        public void HostMigratesStoredBlockFromFirstToCurrentVersion()
        {
            string file = Path.GetTempFileName();
            // The host migrates from a file path, so the document is written to a temp file that
            // is deleted right after.
            Stored("1.0.0.0", true).Save(file);

            // Library version 5 reaches the current version, 1.1.0.3.
            XDocument migrated = XDocument.Parse(new Host(typeof(TypePlugin).Assembly).Migrate(file, 5));
            File.Delete(file);

            Assert.Equal("1.1.0.3", At(migrated, "InternalVersion"));
            // The use cases cover both channel types plus the current enhancement.
            Assert.Equal(new[] { "Ps_Powerswitch", "PsAcIn_Powerswitch", "Common_CurrentEnhancement" }, Values(migrated, "//UseCase"));
            Assert.Equal("PowerSwitch_VBatPsAcIn", At(migrated, "SignalPorts/SignalPort/PortReadOnlyParameters/PortName"));
            // The first RequirementId belongs to this block and gains the PsAcIn segment.
            Assert.Equal("PowerSwitch_1/PsAcIn/PowerSwitch_VBat/Ch", Values(migrated, "//RequirementId").First());
            Assert.Equal("False", At(migrated, "SignalPorts/SignalPort/ConfigParameters/FIU/OpenCircuit"));
            Assert.Equal("Enabled", At(migrated, "Functions/Function/FunctionSignals/CurrentIn/PortReadOnlyParameters/PortConfigurationManagedByFuncLib"));
        }

        // Steps: 1 EquivalentCircuit, L LondonSupport, F FIU, C CurrentIn.
        [Theory]
        [InlineData(1, "1.0.0.0", "1.0.0.1", "1")]
        [InlineData(3, "1.0.0.0", "1.1.0.1", "1L")]
        [InlineData(2, "1.0.0.0", "1.0.0.0", "")]
        [InlineData(5, "1.0.0.1", "1.1.0.3", "LFC")]
        [InlineData(5, "1.0.0.2", "1.1.0.3", "LFC")]
        [InlineData(5, "1.1.0.1", "1.1.0.3", "FC")]
        [InlineData(5, "1.1.0.2", "1.1.0.3", "C")]
        [InlineData(5, "0.9.0.0", "0.9.0.0", "")]
        public void MigrateFunctionBlockRunsTheStepsFromTheStoredVersionToTheLibraryVersionsTarget(int library, string stored, string expected, string steps)
        {
            XDocument document = Stored(stored, true);

            Migrate(document, library);

            Assert.Equal(expected, At(document, "InternalVersion"));
            // Each step has its own visible effect, so every step is checked separately.
            Assert.Equal(steps.Contains('1'), document.XPathSelectElement("//EquivalentCircuitUseCases") != null);
            // Step L adds the PsAcIn suffix to the port names, step F turns OpenCircuit from True
            // to False, and step C switches the CurrentIn port management to Enabled.
            Assert.Equal(steps.Contains('L') ? "PowerSwitch_VBatPsAcIn" : "PowerSwitch_VBat", At(document, "SignalPorts/SignalPort/PortReadOnlyParameters/PortName"));
            Assert.Equal(steps.Contains('F') ? "False" : "True", At(document, "SignalPorts/SignalPort/ConfigParameters/FIU/OpenCircuit"));
            Assert.Equal(steps.Contains('C') ? "Enabled" : "Disabled", At(document, "Functions/Function/FunctionSignals/CurrentIn/PortReadOnlyParameters/PortConfigurationManagedByFuncLib"));
        }

        [Fact]
        public void LondonSupportRewritesOnlyThisBlocksIdsAndDisablesRatedCurrent()
        {
            XDocument document = Stored("1.0.0.1", true);

            Migrate(document, 3);

            // The ids of PowerSwitch_10 are unchanged, so the rewrite matches this block's full
            // name, not just the shared prefix.
            Assert.Equal(new[] { "PowerSwitch_1/PsAcIn/PowerSwitch_VBat/Ch", "PowerSwitch_10/PowerSwitch_VBat/Ch" }, Values(document, "//RequirementId"));
            Assert.Equal(new[] { "PowerSwitch_1/PsAcIn/PowerSwitch_VBat/Rq", "PowerSwitch_10/PowerSwitch_VBat/Rq" }, Values(document, "//Request/Id"));
            // Only this block's signal name gains the block's display name in parentheses.
            Assert.Equal(new[] { "Battery (Power Switch 1)", "Other" }, Values(document, "//SignalName"));
            // This block's connection port ids gain the suffix; the other block's stay as they
            // were.
            Assert.Equal(new[] { "PowerSwitch_1.PowerSwitch_VBatPsAcIn", "PowerSwitch_1.PowerSwitch_VRefPsAcIn", "PowerSwitch_10.PowerSwitch_VBat" }, Values(document, "//PortId"));
            Assert.Equal(new[] { "PowerSwitch_VBatPsAcIn", "PowerSwitch_VRefPsAcIn" }, Values(document, "//PortName"));
            Assert.Equal(new[] { "PowerSwitch_VBatPsAcIn" }, Values(document, "//IdOfSignalSignalPort"));
            // VBat's attribute is changed, VRef's missing one is created.
            Assert.Equal(new[] { "False", "False" }, document.XPathSelectElements("//RatedCurrentRel").Select(e => (string)e.Attribute("Enabled")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FiuAndCurrentInProvidersChangeTheirSectionsWhereStored(bool sections)
        {
            XDocument document = Stored("1.1.0.1", sections);

            Migrate(document, 5);

            Assert.Equal("1.1.0.3", At(document, "InternalVersion"));
            // Both FIU values become False; when the sections are absent, none are created.
            Assert.Equal(sections ? new[] { "False", "False" } : new string[0], Values(document, "//FIU/*"));
            // Only an existing Enabled attribute is switched off; none is created.
            Assert.Equal(sections ? new[] { "False" } : new string[0], document.XPathSelectElements("//FIU/*[@Enabled]").Select(e => (string)e.Attribute("Enabled")));
            // PowerSwitch's port configuration stays with the user.
            Assert.Equal(sections ? new[] { "Disabled", "Enabled" } : new[] { "Disabled" }, Values(document, "//PortConfigurationManagedByFuncLib"));
        }

        private static void Migrate(XDocument document, int library)
        {
            // Only the FunctionBlock element is handed over, yet ids elsewhere in the document
            // change, so the migrator reaches beyond this element through the node.
            XElement item = document.Root.Element("Blocks").Element("FunctionBlock");
            ((IFunctionBlockMigrator)new TypePlugin()).MigrateFunctionBlock(library, new XmlSerializeNode(item));
        }

        private static string At(XDocument document, string path)
        {
            // The path is relative to the FunctionBlock element; if no element matches, reading
            // Value throws.
            return document.XPathSelectElement("//FunctionBlock/" + path).Value;
        }

        private static string[] Values(XDocument document, string xpath)
        {
            // Results keep document order, which the sequence comparisons rely on.
            return document.XPathSelectElements(xpath).Select(e => e.Value).ToArray();
        }

        /// <summary>
        /// A configuration with block PowerSwitch_1 at that version and ids of another block
        /// PowerSwitch_10; with sections its VBat port has an FIU section and its function a CurrentIn.
        /// </summary>
        private static XDocument Stored(string version, bool sections)
        {
            // OpenCircuit has an Enabled attribute and ShortenToGND has none, so the tests can
            // tell a switched attribute from a created one.
            string fiu = sections ? "<FIU><OpenCircuit Enabled=\"True\">True</OpenCircuit><ShortenToGND>True</ShortenToGND></FIU>" : string.Empty;
            string currentIn = sections ? "<CurrentIn>" + Managed + "</CurrentIn>" : string.Empty;
            // The VRef port's RatedCurrentRel lacks an Enabled attribute, so the LondonSupport
            // step has to create one there.
            return XDocument.Parse($"""
                <Configuration>
                  <HwRessourceMapping>
                    <Entry><RequirementId>PowerSwitch_1/PowerSwitch_VBat/Ch</RequirementId><ChannelAddress>a</ChannelAddress></Entry>
                    <Entry><RequirementId>PowerSwitch_10/PowerSwitch_VBat/Ch</RequirementId><ChannelAddress>b</ChannelAddress></Entry>
                  </HwRessourceMapping>
                  <MappedRequests>
                    <Request><Id>PowerSwitch_1/PowerSwitch_VBat/Rq</Id><SignalName>Battery</SignalName></Request>
                    <Request><Id>PowerSwitch_10/PowerSwitch_VBat/Rq</Id><SignalName>Other</SignalName></Request>
                  </MappedRequests>
                  <SignalChainConfiguration>
                    <Connection><PortId>PowerSwitch_1.PowerSwitch_VBat</PortId></Connection>
                    <Connection><PortId>PowerSwitch_1.PowerSwitch_VRef</PortId></Connection>
                    <Connection><PortId>PowerSwitch_10.PowerSwitch_VBat</PortId></Connection>
                  </SignalChainConfiguration>
                  <Blocks>
                    <FunctionBlock>
                      <BlockType>SmartHil_PowerSwitch</BlockType>
                      <InternalBlockName>PowerSwitch_1</InternalBlockName>
                      <InternalVersion>{version}</InternalVersion>
                      <SignalPorts>
                        <SignalPort>
                          <PortReadOnlyParameters><PortName>PowerSwitch_VBat</PortName><IdOfSignalSignalPort>PowerSwitch_VBat</IdOfSignalSignalPort></PortReadOnlyParameters>
                          <ConfigParameters><PluginSection><RatedCurrentRel Enabled="True">100</RatedCurrentRel></PluginSection>{fiu}</ConfigParameters>
                        </SignalPort>
                        <SignalPort>
                          <PortReadOnlyParameters><PortName>PowerSwitch_VRef</PortName></PortReadOnlyParameters>
                          <ConfigParameters><PluginSection><RatedCurrentRel>100</RatedCurrentRel></PluginSection></ConfigParameters>
                        </SignalPort>
                      </SignalPorts>
                      <Functions><Function><FunctionSignals><PowerSwitch>{Managed}</PowerSwitch>{currentIn}</FunctionSignals></Function></Functions>
                    </FunctionBlock>
                  </Blocks>
                </Configuration>
                """);
        }
    }
}
