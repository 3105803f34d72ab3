using torneTec.Hcs.Migration;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HCS.Migration;
using torneTec.Hcs.SystemConfiguration;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch.Migration
{
    /// <summary>
    /// Migrates from version 12 to 13 and hands the CurrentIn port configuration to the function
    /// library.
    /// </summary>
    [MigrationProvider("TypeAPowerSwitch", 12, 13)]
    public class FcnPortMigrationProvider : MigrationProviderBase<ICoreSerializeNode>
    {
        public FcnPortMigrationProvider(Migrator<ICoreSerializeNode> migrator)
            : base(migrator)
        {
        }

        public override ICoreSerializeNode MigrateItem(ICoreSerializeNode item)
        {
            ICoreSerializeNode functionsNode = SerializationHelper.GetNode(item, "Functions");
            ICoreSerializeNode functionNode = SerializationHelper.GetNode(functionsNode, "Function");
            ICoreSerializeNode functionSignalsNode = SerializationHelper.GetNode(functionNode, "FunctionSignals");
            ICoreSerializeNode currentInNode = SerializationHelper.GetNode(functionSignalsNode, PluginValues.FunctionPorts.CurrentIn.Name);
            // Data without a CurrentIn port is only stamped with the new version.
            if (currentInNode != null)
            {
                // This port is also configured in the SSD file of the model, i.e. function libraries have the 
                // permission to change this port. That can lead to a conflict on redeployment of the I/O function(s)
                // as the user may be able to plan with more required channels than allowed. That's why we set the 
                // port configuration managed by function library on "Enabled".
                ICoreSerializeNode readOnlyPortNode = SerializationHelper.GetNode(currentInNode, "PortReadOnlyParameters");
                ICoreSerializeElement element = 
                    SerializationHelper.GetElement(readOnlyPortNode, "PortConfigurationManagedByFuncLib");
                element.Value = "Enabled";
            }

            return MigrateHelper.Finish(item, "1.1.0.2", "1.1.0.3", "1.1", "Power Switch");
        }
    }
}
