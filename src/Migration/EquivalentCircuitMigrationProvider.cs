/*
 * Migrates a TypeAPowerSwitch item from version 1 to 2 by passing a fixed list of three
 * equivalent-circuit use cases to MigrateHelper.SetEquivalentCircuitUseCases and then recording
 * the version change through MigrateHelper.Finish. The list is built anew for each item, so every
 * migrated item gets the same three entries.
 */
using System.Collections.Generic;
using torneTec.Hcs.Migration;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HCS.Migration;
using torneTec.Hcs.SystemConfiguration;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch.Migration
{
    [MigrationProvider("TypeAPowerSwitch", 1, 2)]
    public class EquivalentCircuitMigrationProvider : MigrationProviderBase<ICoreSerializeNode>
    {
        public EquivalentCircuitMigrationProvider(Migrator<ICoreSerializeNode> migrator)
            : base(migrator)
        {
        }

        public override ICoreSerializeNode MigrateItem(ICoreSerializeNode item)
        {
            IList<string> equivalentCircuits = new List<string> { 
                "Ps_Powerswitch", 
                "PsAcIn_Powerswitch", 
                "Common_CurrentEnhancement" 
            };

            item = MigrateHelper.SetEquivalentCircuitUseCases(item, equivalentCircuits);

            return MigrateHelper.Finish(item, "1.0.0.0", "1.0.0.1", "Power Switch");
        }
    }
}
