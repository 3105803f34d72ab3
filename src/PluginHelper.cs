using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using System;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch
{
    internal static class PluginHelper
    {
        // Calculates the required number of channels to support the maximum current defined in the plug-in
        internal static int GetCountOfRequiredChannels(double iMax, InventoryValues invValues)
        {
            if (iMax <= invValues.CurrentInMaxPerChannel)
            {
                return 1;
            }
            else
            {
                double unitPart = 1d / invValues.ChannelDoublingFactor;
                // The ratio to the per-channel limit is divided by the doubling factor, e.g. iMax
                // 25, limit 10, factor 2: 25 / 10 * 0.5 = 1.25, rounded up to 2 channels. A zero
                // factor gives infinity, and Convert.ToInt32 then throws OverflowException.
                double requiredUnitParts = iMax / invValues.CurrentInMaxPerChannel * unitPart;

                return System.Convert.ToInt32(Math.Ceiling(requiredUnitParts));
            }
        }

        // Returns the (IO layer) signal port with the specified name
        internal static IPluginSignalPort GetSignalPort(IPluginFunctionBlock block, string signalPortName)
        {
            // Ports are looked up by the qualified name "typeName.blockName.portName".
            string portPrefix = block.Parent.Id.typeName + "." + block.Name + ".";

            IPluginSignalPort signalPort = block.GetSignalPort(portPrefix + signalPortName);

            return signalPort;
        }

        // Returns the (IO layer) function signal with the specified name
        internal static IPluginFunctionSignal GetFunctionSignal(IPluginFunctionBlock block, string parentFunctionName, string functionSignalName)
        {
            string portPrefix = block.Parent.Id.typeName + "." + block.Name + "." + parentFunctionName + ".";

            // The name adds the parent function between block and signal. The result is null when
            // the port found is not a function signal.
            IPluginFunctionSignal functionSignal = block.GetFunctionPort(portPrefix + functionSignalName) as IPluginFunctionSignal;
            
            return functionSignal;
        }
    }
}
