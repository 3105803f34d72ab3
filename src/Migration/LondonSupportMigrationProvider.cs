/*
 * Migrates a TypeAPowerSwitch item from version 2 to 10 by tying its power switch ports to the
 * PsAcIn channel name. The PsAcIn name is appended to each signal port's name, and the VBat and
 * VRef port IDs in the signal chain configuration are changed to carry the same suffix. In the
 * grandparent node's hardware resource mapping and mapped requests, each ID that contains the
 * block name followed by '/' gets the channel name inserted after its first segment. Matching
 * mapped requests also get a suffix on their signal name. Every rename uses the single
 * ChannelTypeNames.PsAcIn value, so ports and the references to them keep matching.
 */
using System;
using System.Linq;
using torneTec.Hcs.Migration;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HCS.Migration;
using torneTec.Hcs.SystemConfiguration;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch.Migration
{
    [MigrationProvider("TypeAPowerSwitch", 2, 10)]
    public class LondonSupportMigrationProvider : MigrationProviderBase<ICoreSerializeNode>
    {
        public LondonSupportMigrationProvider(Migrator<ICoreSerializeNode> migrator)
            : base(migrator)
        {
        }

        public override ICoreSerializeNode MigrateItem(ICoreSerializeNode item)
        {
            // rename references to PowerSwitch signal ports
            string blockName = SerializationHelper.GetInternalBlockName(item);
            string newChannelName = ChannelTypeNames.PsAcIn;
            ICoreSerializeNode signalPortsNode = SerializationHelper.GetNode(item, "SignalPorts");
            foreach (ICoreSerializeNode signalPortNode in signalPortsNode.Nodes)
            {
                // rename signal ports
                MigrateSignalPort(signalPortNode);
            }

            // SCG
            SerializationHelper.ChangePortIdInSignalChainConfiguration(
                item, 
                blockName, 
                String.Format(".{0}_{1}{2}", "PowerSwitch", "VBat", ""), 
                String.Format(".{0}_{1}{2}", "PowerSwitch", "VBat", newChannelName));
            SerializationHelper.ChangePortIdInSignalChainConfiguration(
                item, 
                blockName, 
                String.Format(".{0}_{1}{2}", "PowerSwitch", "VRef", ""), 
                String.Format(".{0}_{1}{2}", "PowerSwitch", "VRef", newChannelName));

            // localization
            ICoreSerializeNode psConfigurationItemsNode = item.Parent.Parent;
            
            // HrmConfiguration
            ICoreSerializeNode hrmConfigurationNode = SerializationHelper.GetNode(psConfigurationItemsNode, "HwRessourceMapping");
            foreach (ICoreSerializeNode hrmEntryNode in hrmConfigurationNode.Nodes)
            {
                // modify requirements
                ICoreSerializeElement element = 
                    SerializationHelper.GetElement(hrmEntryNode, "RequirementId");
                
                // Only requirement IDs that contain the block name followed by a slash are
                // rewritten; all others are left untouched.
                if (element.Value.ToString().Contains(blockName + "/"))
                {
                    element.Value = ModifyId(element, newChannelName);
                }
            }

            // PortMapping
            ICoreSerializeNode portMappingNode = 
                SerializationHelper.GetNode(psConfigurationItemsNode, "MappedRequests");
            
            foreach (ICoreSerializeNode mappedRequestNode in portMappingNode.Nodes)
            {
                // modify requirements
                ICoreSerializeElement element =
                    SerializationHelper.GetElement(mappedRequestNode, "Id");

                if (element.Value.ToString().Contains(blockName + "/"))
                {
                    // modify requirements
                    element.Value = ModifyId(element, newChannelName);
                    
                    // append signal name (SCG->CFD dependency!!!)
                    element = SerializationHelper.GetElement(mappedRequestNode, "SignalName");
                    // The suffix is appended to whatever signal name is already stored.
                    element.Value = element.Value.ToString() + " (Power Switch 1)";
                }
            }

            return MigrateHelper.Finish(item, "1.0.0.2", "1.1.0.1", "1.1", "Power Switch");
        }

        private static void MigrateSignalPort(ICoreSerializeNode signalPortNode)
        {
            ICoreSerializeNode portReadOnlyParameterSection = 
                SerializationHelper.GetNode(signalPortNode, "PortReadOnlyParameters");
            
            ICoreSerializeElement element = 
                SerializationHelper.GetElement(portReadOnlyParameterSection, "PortName");
            string currentPortName = element.Value.ToString();
            // For example, a port named PowerSwitch_VBat becomes PowerSwitch_VBat followed by the
            // PsAcIn name, which is the same string PluginValues.SignalPorts.VBat.Name returns.
            string newPortName = currentPortName + ChannelTypeNames.PsAcIn;
            element.Value = newPortName;
            
            element = SerializationHelper.GetElement(portReadOnlyParameterSection, "IdOfSignalSignalPort");
            // IdOfSignalSignalPort may be absent. When it is present, it is set to the same new
            // name so that the ID and the port name stay equal.
            if (element != null)
            {
                element.Value = newPortName;
            }

            ICoreSerializeNode configParametersSection = 
                SerializationHelper.GetNode(signalPortNode, "ConfigParameters");
            
            ICoreSerializeNode pluginSection = SerializationHelper.GetNode(configParametersSection, "PluginSection");
            element = SerializationHelper.GetElement(pluginSection, "RatedCurrentRel");
            
            if (element != null)
            {
                // RatedCurrentRel not needed in PsAcIn. Deleting this node would mean deleting its attribute, making
                // SetAttributeEnabledToFalse nonfunctional at this point, because the element is not longer there.
                // That would lead to an invalid mig process, because the option box for using an absolute precautionary
                // limit would be enabled, thus it would have to be equipped with a value.
                ICoreSerializeAttribute attribute;
                // An existing Enabled attribute is reused and a missing one is created, so the
                // element ends up with Enabled set to False in both cases.
                if(element.Attributes.Contains("Enabled"))
                {
                    attribute = element.Attributes.Item("Enabled");
                } 
                else
                {
                    attribute = element.Attributes.Create("Enabled");
                }
                // Formatting false this way gives the string "False".
                attribute.Value = String.Format("{0}", false);
            }
        }

        /// <summary>
        /// Inserts the channel name after the first '/'-separated segment. For example,
        /// "Block/Port/Sub" with channel C splits into three parts and is rebuilt as
        /// "Block/C/Port/Sub"; an ID with no slash would become "Id/C".
        /// </summary>
        private static string ModifyId(ICoreSerializeElement elem, string channelName)
        {
            string originalId = elem.Value.ToString();
            string[] subStrings = originalId.Split('/');
            string modifiedId = subStrings[0] + "/" + channelName;
            for (int i = 1; i < subStrings.Length; i++)
            {
                modifiedId = modifiedId + "/" + subStrings[i];
            }
            return modifiedId;
        }
    }
}
