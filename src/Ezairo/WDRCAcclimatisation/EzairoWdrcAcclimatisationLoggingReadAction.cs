/*
 * Reads the acclimatisation logging state back from the device and stores it in the device's
 * property tree. The acquire command is given the logging period in seconds and supplies both the
 * command id and the number of words to read. The raw words returned by ReadData go back to the
 * same command for decoding. The decoded enabled flag, adaption time and current percent level are
 * then set on the LoggingModules property group.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using BasePropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation.WdrcAcclimatisationLoggingPropertyItemIds;
using ActionIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation.WdrcAcclimatisationLoggingReadActionIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRCAcclimatisation
{
    internal class EzairoWdrcAcclimatisationLoggingReadAction : EulearAction
    {
        /// <summary>
        /// The period arrives in minutes from the module definition's firmware info and is
        /// converted to seconds only when the action runs.
        /// </summary>
        public EzairoWdrcAcclimatisationLoggingReadAction(int loggingPeriodMinutes)
        {
            this.LoggingPeriodMinutes = loggingPeriodMinutes;
        }
        
        public int LoggingPeriodMinutes { get; private set; }

        /// <summary>
        /// The action returns no property items. Its effect is the change it makes to
        /// DeviceToActOn's properties.
        /// </summary>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams gardetorActionParams)
        {
            // Minutes are multiplied by 60, so a 15-minute period is passed as 900 seconds. The
            // same command instance must decode the data, because it knows the layout it
            // requested.
            var ezairoWdrcAcclimatisationAcquireCommand = new EzairoWdrcAcclimatisationLoggingAcquireCommand(this.LoggingPeriodMinutes * 60);
            int commandId = ezairoWdrcAcclimatisationAcquireCommand.GetCommandId();
            int numberOfWords = ezairoWdrcAcclimatisationAcquireCommand.GetNumberOfWordsToAcquire();
            IEnumerable<long> acquiredData = gardetorActionParams.ConnectionAgent.ReadData(commandId, numberOfWords);
            EzairoWdrcAcclimatisationLoggingAcquireCommand.AcquiredSettings acquiredSettings = ezairoWdrcAcclimatisationAcquireCommand.GetAcquiredSettings(acquiredData);
            this.SetAcquiredSettingsOnPropertyItems(acquiredSettings, gardetorActionParams);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(ActionIds.Action);
        }

        public override IEnumerable<String> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <summary>
        /// Unlike the WDRC submit action, this read is public.
        /// </summary>
        public override bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// Writes into DeviceToActOn.Properties, not into PropertyToActOn. The LoggingModules group
        /// must already contain this module's group with all three child ids, which
        /// CreateProperties in the module definition provides.
        /// </summary>
        void SetAcquiredSettingsOnPropertyItems(
            EzairoWdrcAcclimatisationLoggingAcquireCommand.AcquiredSettings acquiredSettings, EulearActionParams gardetorActionParams)
        {
            PropertyItem wdrcAcclimatisationLoggingPropertyItem =
                gardetorActionParams.DeviceToActOn.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.LoggingModules][BasePropertyItemIds.WdrcAcclimatisationLoggingModule];
            PropertyItem enabledPropertyItem = wdrcAcclimatisationLoggingPropertyItem[BasePropertyItemIds.Enabled];
            PropertyItem adaptionTimePropertyItem = wdrcAcclimatisationLoggingPropertyItem[BasePropertyItemIds.AdaptionTime_s];
            PropertyItem currentPercentLevelPropertyItem = wdrcAcclimatisationLoggingPropertyItem[BasePropertyItemIds.CurrentPercentLevel];

            enabledPropertyItem.SetBool(acquiredSettings.Enabled);
            adaptionTimePropertyItem.SetDecimal(acquiredSettings.AdaptionTimeSeconds);
            currentPercentLevelPropertyItem.SetDecimal(acquiredSettings.CurrentPercentageLevel);
        }
    }
}
