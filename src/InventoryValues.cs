/*
 * Looks up a hardware channel type by name once at construction and exposes its board properties
 * as numbers. Each getter reads the property from the channel type again on every access and
 * converts it with the invariant culture, so a string value is parsed with '.' as the decimal
 * separator whatever the host locale is. CurrentInMax combines three of these properties into the
 * total current that a group of combined channels can carry.
 */
using System;
using System.Globalization;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch
{
    internal class InventoryValues
    {
        private readonly ChannelType channelType;

        internal InventoryValues(string channelType)
        {
            // Resolved once; every getter below reads its property from this one channel type.
            this.channelType = HwLibAccess.GetChannelType(channelType); 
        }

        public ChannelType ChannelType
        {
            get 
            { 
                return this.channelType; 
            }
        }

        public double ChannelDoublingFactor
        {
            get
            {
                return Convert.ToDouble(
                    ChannelType.GetPropertyValue(PropertyKeys.BoardProperties_ChannelDoublingFactor), 
                    NumberFormatInfo.InvariantInfo);
            }
        }

        public int MaxChannelsForCurrentEnhancement
        {
            get
            {
                return Convert.ToInt32(ChannelType.GetPropertyValue(PropertyKeys.MaxCurrentEnhancement), NumberFormatInfo.InvariantInfo);
            }
        }

        public double CurrentInMax
        {
            get
            {
                // Enhancement counts only when more than one channel may be combined. For example,
                // 3 channels with a doubling factor of 0.9 and 10 A per channel give 3 × 0.9 × 10
                // = 27 A, while a limit of 1 or less yields the single-channel 10 A.
                if (MaxChannelsForCurrentEnhancement > 1)
                {
                    return MaxChannelsForCurrentEnhancement * ChannelDoublingFactor * CurrentInMaxPerChannel;
                }
                else
                {
                    return CurrentInMaxPerChannel;
                }
            }
        }

        public double CurrentInMaxPerChannel
        {
            get
            {
                return Convert.ToDouble(
                    ChannelType.GetPropertyValue(PropertyKeys.PowerSwitch_CurrentInMax), 
                    NumberFormatInfo.InvariantInfo);
            }
        }

        public double CurrentInMaxPrecisePerChannel
        {
            get
            {
                return Convert.ToDouble(
                    ChannelType.GetPropertyValue(PropertyKeys.PowerSwitch_CurrentInMaxPrecise), 
                    NumberFormatInfo.InvariantInfo);
            }
        }

        public double VoltageMax
        {
            get
            {
                return Convert.ToDouble(
                    ChannelType.GetPropertyValue(PropertyKeys.PowerSwitch_VoltageMax), 
                    NumberFormatInfo.InvariantInfo);
            }
        }
    }
}
