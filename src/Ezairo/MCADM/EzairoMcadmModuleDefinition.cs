/*
 * Declares the MCADM module to the framework: each override first checks the firmware's module
 * info for module number 2050 with a version that passes IsWithin(1, 2), and returns nothing when
 * that check fails. When the check passes, CreateActions builds the submit, record-data, freeze,
 * unfreeze, channel-read and input-mode actions from the firmware info. CreateProperties builds a
 * module group with one channel subgroup per time-domain filter bank channel. Firmware whose
 * module info has update 2 and revision 2 also gets a per-channel mic delay property, and its
 * submit action is told the extended adaptation time range applies.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.Ezairo.MCADM
{
    internal class EzairoMcadmModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Returns true only when the firmware lists this module with a version that passes
        /// IsWithin(1, 2). When throwIfTdfbNotDefined is set, a supported module on firmware with a
        /// null TimeDomainFilterBankDefinition throws, because the submit action is given that
        /// definition. Callers that only build properties or calibration lists pass false and skip
        /// this check.
        /// </summary>
        private static bool IsModuleSupported(FirmwareInfo firmwareInfo, bool throwIfTdfbNotDefined)
        {
            var mcadmModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(ModuleIdentifier);
            var moduleIsSupported = (mcadmModuleInfo != null && mcadmModuleInfo.ModuleVersion.IsWithin(1, 2));
            if (moduleIsSupported && throwIfTdfbNotDefined && firmwareInfo.TimeDomainFilterBankDefinition == null)
            {
                throw new InvalidOperationException(
                    "MCADM is available, but the firmware does not specify a time-domain filter bank definition");
            }

            return moduleIsSupported;
        }

        /// <summary>
        /// Mic delay support, like the extended adaptation range below, needs module info with
        /// exactly update 2 and revision 2. Both checks return false when the module is absent.
        /// </summary>
        private static bool IsMicDelaySupported(FirmwareInfo firmwareInfo)
        {
            var mcadmModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(ModuleIdentifier);
            var isMicDelaySupported = (mcadmModuleInfo != null && mcadmModuleInfo.ModuleVersion.Update == 2 && mcadmModuleInfo.ModuleVersion.Revision == 2);
            return isMicDelaySupported;
        }

        private static bool IsExtendedRangeAdaptationTimeSupported(FirmwareInfo firmwareInfo)
        {
            var mcadmModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(ModuleIdentifier);
            var isExtendedRangeSupported = (mcadmModuleInfo != null && mcadmModuleInfo.ModuleVersion.Update == 2 && mcadmModuleInfo.ModuleVersion.Revision == 2);
            return isExtendedRangeSupported;
        }

        #region Properties

        public static int ModuleIdentifier
        {
            get
            {
                return 2050;
            }
        }

        #endregion //End Properties

        #region Methods
        /// <summary>
        /// This is an iterator, so nothing here runs until the caller starts enumerating, including
        /// the support check that can throw. The two SimpleCommandAction instances differ only in
        /// their command value and action id.
        /// </summary>
        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsModuleSupported(moduleDefinitionParams.FirmwareInfo, true))
            {
                yield break;
            }

            yield return new EzairoMcadmSubmitAction(moduleDefinitionParams.FirmwareInfo.CreateFftBins(),
                moduleDefinitionParams.FirmwareInfo.TimeDomainFilterBankDefinition, IsExtendedRangeAdaptationTimeSupported(moduleDefinitionParams.FirmwareInfo));
            yield return new EzairoMcadmRecordDataAction(moduleDefinitionParams.RecordDataBitValuePackerFactory);
            yield return new SimpleCommandAction(0x810822, McadmFreezeAdaptionActionIds.Action);
            yield return new SimpleCommandAction(0x811822, McadmUnfreezeAdaptionActionIds.Action);
            yield return new EzairoMcadmReadChannelDataAction(moduleDefinitionParams.FirmwareInfo.TimeDomainFilterBankChannelCount);
            yield return new SimpleInputModeNameIdAction(McadmPropertyItemIds.McadmModule, 4);
        }

        /// <summary>
        /// The defaults are mode AdaptiveDirectionalMic, an adaptation time constant of 0.512 s, a
        /// compensating cutoff of 159 Hz, and the omni threshold turned off for the fixed
        /// directional mic. The channel loop runs TimeDomainFilterBankChannelCount times, so a
        /// count of zero yields an empty Channels group.
        /// </summary>
        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsModuleSupported(moduleDefinitionParams.FirmwareInfo, false))
            {
                return NoProperties;
            }

            // support is a flags value. BasicSupport is always set, MicDelaySupported is OR-ed in,
            // and CreateChannelProperties tests the result with HasFlag.
            var support = MCADMSupport.BasicSupport;
            if (IsMicDelaySupported(moduleDefinitionParams.FirmwareInfo))
            {
                support |= MCADMSupport.MicDelaySupported;
            }

            var channelProperties = new List<PropertyGroup>();

            for (int i = 0; i < moduleDefinitionParams.FirmwareInfo.TimeDomainFilterBankChannelCount; i++)
            {
                channelProperties.Add(CreateChannelProperties(i, support));
            }
            var propertyItems = new PropertyItem[]
            {
                new ChoicePropertyItem(McadmPropertyItemIds.McadmMode, DdmModeChoice.AllChoices, DdmModeChoice.AdaptiveDirectionalMic),
                new NumericPropertyItem(McadmPropertyItemIds.AdaptionTimeConstant_s)
                {
                    Value = .512M
                },
                new NumericPropertyItem(McadmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz)
                {
                    Value = 159
                },
                StandardPropertyItemFactories.CreateBooleanItem(McadmPropertyItemIds.OmniThresholdAppliesToFixedDirectionalMic, false),
                new PropertyGroup(McadmPropertyItemIds.Channels, channelProperties)
            };

            return new PropertyGroup(McadmPropertyItemIds.McadmModule, propertyItems);
        }

        /// <summary>
        /// Each channel group is named by its index as text, so channel 2 is found under "2". The
        /// defaults are an omnidirectional fixed pattern and a 50 dB SPL omni threshold. A 45 us
        /// mic delay is added only when the support flags include MicDelaySupported.
        /// </summary>
        private static PropertyGroup CreateChannelProperties(int channelIndex, MCADMSupport support)
        {
            var propertyItems = new List<PropertyItem>()
            {
                new ChoicePropertyItem(McadmPropertyItemIds.FixedPolarPattern, PolarPatternChoice.AllChoices, PolarPatternChoice.OmniDirectional),
                new NumericPropertyItem(McadmPropertyItemIds.OmniThreshold_dBSPL)
                {
                    Value = 50
                }
            };
            if(support.HasFlag(MCADMSupport.MicDelaySupported))
            {
                propertyItems.Add(new NumericPropertyItem(McadmPropertyItemIds.MicDelay_us)
                {
                    Value = 45
                });
            }

            return new PropertyGroup(channelIndex.ToString(), propertyItems);

        }

        public override IEnumerable<string> GetTags()
        {
            yield return StandardTags.ProgramModule;
            yield return StandardTags.InputModule;
        }

        /// <summary>
        /// Reports the module number as consumed only when the module is supported. Like
        /// CreateActions, this passes true, so a missing filter bank definition throws once
        /// enumeration starts.
        /// </summary>
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (IsModuleSupported(firmwareInfo, true))
            {
                yield return ModuleIdentifier;
            }
        }

        /// <summary>
        /// Every supported firmware gets the same fixed set of calibration ids. Unsupported
        /// firmware gets an empty sequence.
        /// </summary>
        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!IsModuleSupported(firmwareInfo, false))
            {
                yield break;
            }

            yield return 1;
            yield return 4;
            yield return 9;
            yield return 10;
            yield return 11;
        }
        #endregion //End Methods
    }
}
