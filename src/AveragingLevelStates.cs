/*
 * Averaging modes backed by uint: Precise is 1 and Dynamic is 2.
 */
namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch
{
    internal enum AveragingLevelStates : uint
    {
        Precise = 1,
        Dynamic = 2
    }
}
