/*
 * Migrates a TypeAPowerSwitch item from version 10 to 12 by switching off all FIU settings on each
 * signal port. MigrateItem walks the child nodes under SignalPorts, hands each one to
 * MigrateSignalPort, and then records the version change through MigrateHelper.Finish.
 */
using torneTec.Hcs.Migration;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HCS.Migration;
using torneTec.Hcs.SystemConfiguration;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch.Migration
{
    [MigrationProvider("TypeAPowerSwitch", 10, 12)]
    public class FiuMigrationProvider : MigrationProviderBase<ICoreSerializeNode>
    {
        public FiuMigrationProvider(Migrator<ICoreSerializeNode> migrator)
            : base(migrator)
        {
        }

        public override ICoreSerializeNode MigrateItem(ICoreSerializeNode item)
        {
            ICoreSerializeNode signalPortNode = SerializationHelper.GetNode(item, "SignalPorts");
            foreach (ICoreSerializeNode node in signalPortNode.Nodes)
            {
                MigrateSignalPort(node);
            }

            return MigrateHelper.Finish(item, "1.1.0.1", "1.1.0.2", "1.1", "Power Switch");
        }

        private static void MigrateSignalPort(ICoreSerializeNode signalPortNode)
        {
            ICoreSerializeNode configParametersSection = 
                SerializationHelper.GetNode(signalPortNode, "ConfigParameters");
            
            ICoreSerializeNode fiuSection = SerializationHelper.GetNode(configParametersSection, "FIU");
            
            // A port with no FIU section is left as it is.
            if (fiuSection != null)
            {
                foreach (ICoreSerializeElement element in fiuSection.Elements)
                {
                    foreach (ICoreSerializeAttribute attribute in element.Attributes)
                    {
                        // Only the first attribute named Enabled is changed, because the loop
                        // stops there.
                        if(attribute.Name == "Enabled")
                        {
                            attribute.Value = "False";
                            break;
                        }
                    }
                    // This runs for each element whether or not an Enabled attribute was found, so
                    // every FIU element ends up false.
                    element.Value = false;
                }
            }
        }
    }
}
