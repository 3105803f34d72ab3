using System;
using System.Xml.Serialization;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch.Migration
{
    /// <summary>
    /// Persistence migration for the IOFunctionLibrary plugin for the power switch.
    /// </summary>
    public class PSMigrator : torneTec.HCS.Migration.Migrator<ICoreSerializeNode>
    {
        /// <summary>
        /// Returns the migration id of this plug-in.
        /// </summary>
        protected override string GetItemMigrateId(ICoreSerializeNode item)
        {
            // Every item gets the same migration id, whatever its content.
            return "TypeAPowerSwitch";
        }

        /// <summary>
        /// Maps the internal version of the item to a migration version.
        /// </summary>
        protected override int GetItemVersion(ICoreSerializeNode item)
        {
            int result = 0;
            string internalVersion = SerializationHelper.GetInternalVersion(item);
            
            #region Version Control

            // Any version string not listed here, including null, leaves the result at 0.
            // Migration steps are keyed by these numbers, so a new stored version needs its own
            // case.
            switch (internalVersion)
            {
                case "1.0.0.0":
                    result = 1;
                    break;

                // Both internal versions share migration version 2.
                case "1.0.0.1":
                case "1.0.0.2":
                    result = 2;
                    break;

                case "1.1.0.1":
                    result = 10;
                    break;

                case "1.1.0.2":
                    result = 12;
                    break;

                case "1.1.0.3":
                    result = 13;
                    break;
            }

            #endregion

            return result;
        }
    }
}
