/*
 * Shared helpers for the MFI read and write actions. They build the block reader/writer tied to
 * the GlobalModuleRAM history and the MFI command IDs, and convert between raw device words and
 * property values. Mic-mix settings map to attenuation in dB through a lookup table, with a
 * nearest-match search for the reverse direction. Mic level is stored as an index offset by 6, and
 * device side is stored as 2 for left or 3 for right. In-range values round-trip: setting 0x05
 * gives -13.15 dB, which converts back to 0x05.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;
using System;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.MFI
{
    internal static class EzairoMfiCommon
    {
        public const int EzairoMfiReadCommandId = 0x801422;
        public const int EzairoMfiWriteCommandId = 0x800422;
        /// <summary>
        /// Builds a new reader/writer on each call from the action's connection agent and
        /// GlobalModuleRAM history, so MFI traffic goes against the global-module history rather
        /// than a program history.
        /// </summary>
        public static EzairoReaderWriter16WordBlocks CreateBlockReaderWriter(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandHistory globalRamCommandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];
            return new EzairoReaderWriter16WordBlocks(18, connectionAgent, globalRamCommandHistory, EzairoMfiWriteCommandId, EzairoMfiReadCommandId);
        }

        /// <summary>
        /// Holds 32 entries, keys 0x00 to 0x1F, with attenuation rising from -21.00 dB to 0.00 dB;
        /// both conversion methods below depend on it.
        /// </summary>
        private static readonly IReadOnlyDictionary<long, decimal> micMixSettingToAttenuationDbTable
                 = new Dictionary<long, decimal> {
             {0x00L,       -21.00m		},
             {0x01L,       -20.00m		},
             {0x02L,       -17.72m 	},
             {0x03L,       -15.92m 	},
             {0x04L,       -14.42m 	},
             {0x05L,       -13.15m 	},
             {0x06L,       -12.04m 	},
             {0x07L,       -11.06m 	},
             {0x08L,       -10.17m 	},
             {0x09L,       -9.37m	},
             {0x0AL,       -8.64m 	},
             {0x0BL,       -7.96m 	},
             {0x0CL,       -7.33m 	},
             {0x0DL,       -6.74m 	},
             {0x0EL,       -6.20m 	},
             {0x0FL,       -5.68m 	},
             {0x10L,       -5.19m 	},
             {0x11L,       -4.73m 	},
             {0x12L,       -4.29m 	},
             {0x13L,       -3.88m 	},
             {0x14L,       -3.48m 	},
             {0x15L,       -3.10m 	},
             {0x16L,       -2.73m 	},
             {0x17L,       -2.38m 	},
             {0x18L,       -2.05m 	},
             {0x19L,       -1.72m 	},
             {0x1AL,       -1.41m 	},
             {0x1BL,       -1.11m 	},
             {0x1CL,       -0.82m 	},
             {0x1DL,       -0.54m 	},
             {0x1EL,       -0.26m 	},
             {0x1FL,        0.00m 	}
         };

        /// <summary>
        /// Linear scan for the closest attenuation: -18.5 dB is 1.5 from -20.00 but 0.78 from
        /// -17.72, so it returns 0x02. Inputs below -21 dB give 0x00 and inputs above 0 dB give
        /// 0x1F. Because the comparison is strict, an exact tie keeps the entry enumerated first.
        /// </summary>
        public static long GetMicMixSettingFromMicAttenuationDb(decimal micMixAttenuation_dB)
        {
            // All 96 bits set with scale 0 is decimal.MaxValue, so the first entry compared
            // replaces it.
            decimal minDifference = new decimal(-1, -1, -1, false, 0);
            var nearestValue = new {Setting = 0L, Attenuation = 0m};
            foreach (KeyValuePair<long, decimal> micMixTableEntry in micMixSettingToAttenuationDbTable)
            {
                decimal difference = Math.Abs(micMixTableEntry.Value - micMixAttenuation_dB);
                if (difference < minDifference)
                {
                    minDifference = difference;
                    nearestValue = new {Setting = micMixTableEntry.Key, Attenuation = micMixTableEntry.Value};
                }
            }
            return nearestValue.Setting;
        }

        /// <summary>
        /// A setting outside 0x00 to 0x1F, such as 0x20, is not rejected and reads as 0 dB, the
        /// same value that 0x1F gives.
        /// </summary>
        public static decimal GetMicAttenuationDbFromMicMixSetting(long micMixSetting)
        {
            decimal micMixAttenuation_dB;
            if (micMixSettingToAttenuationDbTable.TryGetValue(micMixSetting, out micMixAttenuation_dB))
            {
                return micMixAttenuation_dB;
            }
            return 0;   // 0m attenuation is when Mic Mix setting is 31
        }

        //The default MIC Level to use for MFI link, this should be between -6 to 6
        internal static long IndexToMicLeveldb(decimal micIndex)
        {
            // micIndex is rounded first, so 8.8 becomes 9, which yields 3 dB.
            return CommonMath.StandardRound(micIndex) - 6;
        }

        //The default MIC Level to use for MFI link, this should be between 0 to 12;
        internal static long MicLevelToIndex(decimal micLevel)
        {
            // Inverse of IndexToMicLeveldb: -2.2 dB rounds to -2 and becomes index 4, which maps
            // back to -2 dB.
            return CommonMath.StandardRound(micLevel) + 6;
        }

        /// <summary>
        /// 2 gives Left, 3 gives Right, and anything else throws, so a read carrying a bad side
        /// word fails at this point.
        /// </summary>
        internal static DeviceSideChoice GetChoiceForValue(long sideValue)
        {
            if (sideValue < 2 || sideValue > 3)
            {
                throw new ArgumentOutOfRangeException("sideValue", string.Format("Side Value: {0} is not in valid range of 2 or 3", sideValue));
            }

            return sideValue.Equals(2) ? DeviceSideChoice.Left : DeviceSideChoice.Right;
        }

        /// <summary>
        /// Choices outside AllChoices throw; Left gives 2 and every other valid choice gives 3,
        /// mirroring GetChoiceForValue.
        /// </summary>
        internal static long GetValueForChoice(DeviceSideChoice choice)
        {
            if (!DeviceSideChoice.AllChoices.Contains(choice))
            {
                throw new ArgumentOutOfRangeException("choice", "Current Side Choice Identifier:" + choice.ChoiceIdentifier
                    + " for Device Id is not valid");
            }

            return choice.ChoiceIdentifier.Equals(DeviceSideChoice.Left.ChoiceIdentifier) ? 2 : 3;
        }


    }
}
