using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using torneTec.HostCoreServer.ConsistencyCheck;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.Translation;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch.Messages;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch
{
    /// <summary>
    /// Checks the consistency of the 'precise' average mode.
    /// </summary>
    public class AveragingLevelCheck : CheckBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="AveragingLevelCheck"/> class.
        /// </summary>
        /// <param name="toBeChecked">The element to be checked.</param>
        /// <param name="references">The names of the elements that are accessed by the check.</param>
        public AveragingLevelCheck(IConsistentElement toBeChecked, string[] references)
            : base(toBeChecked, references)
        {
        }

        #endregion

        #region CheckImplementation

        /// <summary>
        /// Tests the consistency of the 'precise' averaging mode by comparison with the maximum current.
        /// </summary>
        /// <param name="element">Element to be checked.</param>
        /// <returns>
        /// Returns the result code of the check.
        /// </returns>
        public override CheckResultCode Check(IWorkingElement element)
        {
            // Outside checkout the check always passes without touching the references, so the
            // index-based access below only runs during checkout.
            if (DataModelHelper.GetCheckContext(element) != CheckContext.Checkout)
            {
                // Check is called outside the checkout context. Nothing to do.
                return CheckResultCode.Successful;
            }

            // The reference order is fixed by the constructor's references array: index 0 is the
            // averaging level value, index 1 is the maximum current value.
            IList<IWorkingElement> referencedElements = this.GetWorkingReferences(element);
            IWorkingValue referencedValueAveragingLevel = referencedElements[0] as IWorkingValue;

            // A read-only averaging level cannot be changed by the user, so no message is raised
            // for it.
            if (referencedValueAveragingLevel.ReadOnly)
            {
                return CheckResultCode.Successful;
            }

            AveragingLevelStates averagingLevel = EnumOperator.CreateEnumValue<AveragingLevelStates>(referencedValueAveragingLevel.Value);
            
            // Only the precise mode lowers the usable current; dynamic mode passes without a
            // message.
            if (averagingLevel == AveragingLevelStates.Precise)
            {
                IWorkingValue referencedValueImax = referencedElements[1] as IWorkingValue;
                // The channel type is read from the root node of the Imax value, so both values
                // must belong to the same function tree.
                IWorkingNode rootNode = referencedValueImax.Root as IWorkingNode;
                IWorkingValue channelTypeValue = rootNode.GetValue(PluginValues.ConfigParameters.ChannelType.DataModelPath);
                
                InventoryValues inventoryData = new InventoryValues(channelTypeValue.Value.ToString());
                // The channel count comes from the configured maximum current, so the limit
                // reported below follows the user's Imax and not the board maximum.
                int requiredChannels = PluginHelper.GetCountOfRequiredChannels(Convert.ToDouble(referencedValueImax.Value), inventoryData);
                Double currentInMax;
                
                // Example: with 3 required channels, 2 A precise per channel and a doubling factor
                // of 0.9, the limit is 3 * 2 * 0.9 = 5.4 A; with one channel it is just 2 A.
                if (requiredChannels > 1)
                {
                    currentInMax = requiredChannels * inventoryData.CurrentInMaxPrecisePerChannel * inventoryData.ChannelDoublingFactor;
                }
                else
                {
                    currentInMax = inventoryData.CurrentInMaxPrecisePerChannel;
                }

                ITranslationContext translationContext = TranslatorFactory.CreateTranslationContext();
                String dataModelKey = translationContext.Translate<string>(referencedValueAveragingLevel, TranslatableProperty.DataModelKey);
                String currentUnit = translationContext.Translate<string>(referencedValueAveragingLevel, TranslatableProperty.Unit);
                Dictionary<object, object> enumValueTranslations =
                    translationContext.Translate(referencedValueAveragingLevel, TranslatableProperty.EnumTranslation)
                        as Dictionary<object, object>;
                object dynamicLevelName;
                // The translated name of the dynamic level is put into the message so the user is
                // pointed at the alternative mode; if the key is missing, the level's own name is
                // used.
                enumValueTranslations.TryGetValue(AveragingLevelStates.Dynamic.ToString(), out dynamicLevelName);
                // The wording switches between singular and plural for the channel count shown in
                // the message.
                String channelQuantifier = requiredChannels == 1 ? "1 required hardware channel" : requiredChannels + " required hardware channels";
                MaxCurrentDecreased message = new MaxCurrentDecreased(currentInMax, dataModelKey, currentUnit, (dynamicLevelName ?? AveragingLevelStates.Dynamic).ToString(), channelQuantifier);
                MessageWrapper messageWrapper = new MessageWrapper(message.MainModuleNumber, message.SubModuleNumber, message.ModuleName);

                using (IContext context = messageWrapper.CreateContext(message))
                {
                    // The message is stored before the context is disposed so that the check
                    // result carries it.
                    LastCheckMessage = context.ContextMessage;
                }

                // SuccessfulSometimes marks the configuration as valid but lets the user see the
                // lowered current limit.
                return CheckResultCode.SuccessfulSometimes;
            }

            return CheckResultCode.Successful;
        }

        #endregion
    }
}
