/*
 * Reads the telecoil gain from the device into the module's gain property. Word 0 of the
 * calibration block is converted from the shared fixed-point format, scaled by 6.02 into dB,
 * clamped to ±30 and rounded to two decimal places. The action returns no items; its result lives
 * only in the device properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.TelecoilCalibration
{
    internal class EzairoTelecoilCalibrationReadAction : EulearAction
    {
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.TelecoilCalibration.TelecoilCalibrationReadActionIds.Action);
        }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var readerWriter = EzairoTelecoilCalibrationCommon.CreateBlockReaderWriter(eulearActionParams);
            long word = readerWriter.Read(0, 1).First();

            // Example: a fixed-point value of 2 gives 12.04 dB, while 6 gives 36.12, which the
            // next line clamps to 30.
            decimal unroundedGain = EzairoTelecoilCalibrationCommon.fixedPointType.FixedPointToDecimal(word) * 6.02m;
            // Clamping happens before rounding, so the stored gain always stays within −30..30.
            decimal unclippedGain = CommonMath.StandardRound(Math.Max(-30m, Math.Min(30m, unroundedGain)), 2);

            PropertyItem gainPropertyItem =
                eulearActionParams
                    .DeviceToActOn
                    .Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules]
                    [PropertyItemIds.TelecoilCalibration.TelecoilCalibrationPropertyItemIds.TelecoilCalibrationModule]
                    [PropertyItemIds.TelecoilCalibration.TelecoilCalibrationPropertyItemIds.TelecoilCalibrationGain];
            gainPropertyItem.SetDecimal(unclippedGain);

            return EmptyActionResult;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
