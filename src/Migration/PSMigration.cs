namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch.Migration
{
    /// <summary>
    /// The PSMigrator versions that <see cref="TypePlugin.MigrateFunctionBlock"/> migrates up to.
    /// </summary>
    internal enum PSMigration
    {
        /// <summary>
        /// Version 1.0.0.1.
        /// </summary>
        RenameConfigurationParameters = 2,

        /// <summary>
        /// Version 1.1.0.1.
        /// </summary>
        RenameOuterPort = 10,

        /// <summary>
        /// Version 1.1.0.3, the plug-in's internal version.
        /// </summary>
        FunctionBlock_V1_x_xxx = 13
    }
}
