/*
 * Holds the MTS stimulate action key and five more keys at the same level, not in a nested class.
 * Each carries its unit tag in its text.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MTS
{
    public static class MtsStimulateActionIds
    {
        public static readonly string Action = @"MtsStimulateAction";

        /// <summary>
        /// Three tone keys sit side by side: ReferenceTone_Hz, SecondTone_Hz and ThirdTone_Hz.
        /// </summary>
        public static readonly string ReferenceTone_Hz = @"ReferenceTone_Hz";
        public static readonly string SecondTone_Hz = @"SecondTone_Hz";
        public static readonly string ThirdTone_Hz = @"ThirdTone_Hz";
        public static readonly string Level_dB = @"Level_dB";
        public static readonly string Duration_ms = @"Duration_ms";
    }
}
