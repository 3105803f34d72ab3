/*
 * Turns a power switch's abstract resource requirement into concrete requirements for a given
 * channel type. Only current enhancement is allowed, with the channel type's doubling factor
 * passed to the EnhancementTransformer, while voltage and simultaneous enhancement are turned off.
 * Returns null when Transform reports failure.
 */
using torneTec.Hcs.IOFunctionLibrary.Plugin;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch
{
    public class Transformer : BaseTransformer
    {
        public override ConcreteRequirements TransformRequirements(ResourceRequirement abstractRequirements, ChannelType channelType)
        {
            ConcreteRequirements concreteRequirements = this.InitConcreteRequirements(abstractRequirements);
            // Looks up the channel type again by its name in order to read the doubling factor.
            InventoryValues inventory = new InventoryValues(channelType.Name);

            // set current enhancement
            EnhancementTransformer transformer = 
                new EnhancementTransformer(
                    PropertyKeys.BoardProperties_ProtectionVoltage, 
                    PropertyKeys.PowerSwitch_CurrentInMax, 
                    inventory.ChannelDoublingFactor);
            transformer.AllowVoltageEnhancement = false;
            transformer.AllowSimultaneousEnhancement = false;
            transformer.AllowCurrentEnhancement = true;

            if (!transformer.Transform(concreteRequirements, channelType))
            {
                return null;
            }

            return concreteRequirements;
        }
    }
}
