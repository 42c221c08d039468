/*
 * Writes the gain property back to the device, inverting the read action. The dB value is
 * range-checked, divided by 6.02 and converted to the shared fixed-point format, then stored as
 * word 0 of the calibration block.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.TelecoilCalibration
{
    internal class EzairoTelecoilCalibrationWriteAction : EulearAction
    {
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.TelecoilCalibration.TelecoilCalibrationWriteActionIds.Action);
        }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            decimal gainNumeric =  eulearActionParams
                .DeviceToActOn
                .Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules]
                [PropertyItemIds.TelecoilCalibration.TelecoilCalibrationPropertyItemIds.TelecoilCalibrationModule]
                [PropertyItemIds.TelecoilCalibration.TelecoilCalibrationPropertyItemIds.TelecoilCalibrationGain].AsNumeric().Value;

            // A gain outside −30..30 dB throws here, before the reader/writer is created, so
            // nothing is sent to the device.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(PropertyItemIds.TelecoilCalibration.TelecoilCalibrationPropertyItemIds.TelecoilCalibrationGain, "dB", gainNumeric, -30, 30);

            // Example: 12.04 dB becomes 2.0, the same fixed-point value the read action turns back
            // into 12.04 dB.
            decimal gainDecimal = gainNumeric / 6.02m;

            long word = EzairoTelecoilCalibrationCommon.fixedPointType.DecimalToFixedPointClipped(gainDecimal);

            var readerWriter = EzairoTelecoilCalibrationCommon.CreateBlockReaderWriter(eulearActionParams);
            readerWriter.Write(0, new [] {word});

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
