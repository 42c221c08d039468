/*
 * Two remote control requests built on a shared base request action, each overriding only the word
 * it supplies. The program request turns the requested program index into a word. The volume
 * request turns a dB value into a fixed point word, using the same dB scale as the program config
 * volume words.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.RemoteControl
{
    internal class EzairoRemoteControlRequestProgramAction : EzairoRemoteControlBaseRequestAction
    {
        /// <summary>
        /// The decimal index is cast to long, which drops any fraction, so 2.7 requests program 2.
        /// </summary>
        protected override long GetRequestedProgramWord(PropertyItem propertyToActOn)
        {
            return (long)propertyToActOn[PropertyItemIds.RemoteControl.RemoteControlSetProgramActionIds.ProgramIndexToSet]
                .AsNumeric().Value;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var programIndexToSetProperty = new NumericPropertyItem(
                PropertyItemIds.RemoteControl.RemoteControlSetProgramActionIds.ProgramIndexToSet);
            return new PropertyGroup(PropertyItemIds.RemoteControl.RemoteControlSetProgramActionIds.Action,
                new[] {programIndexToSetProperty});
        }
    }

    internal class EzairoRemoteControlRequestVolumeAction : EzairoRemoteControlBaseRequestAction
    {
        /// <summary>
        /// Divides by 6.02 and multiplies by 65536 before FixedPointType.S23F0 converts the result.
        /// So 6.02 dB becomes 65536 and -12.04 dB becomes -131072.
        /// </summary>
        protected override long GetRequestedVolumeWord(PropertyItem propertyToActOn)
        {
            return FixedPointType.S23F0
                .DecimalToFixedPoint(
                    propertyToActOn[PropertyItemIds.RemoteControl.RemoteControlSetVolumeActionIds.VolumeToSet_dB]
                        .AsNumeric().Value / 6.02m * 65536m);
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var actionProperties = new NumericPropertyItem(
                PropertyItemIds.RemoteControl.RemoteControlSetVolumeActionIds.VolumeToSet_dB);
            return new PropertyGroup(PropertyItemIds.RemoteControl.RemoteControlSetVolumeActionIds.Action,
                new[] {actionProperties});
        }
    }
}
