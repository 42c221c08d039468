/*
 * Converts the ADRO target curves in a property group into integer words, one per FFT bin, for
 * maximum output, audibility, comfort, maximum gain and their deltas. Each public method maps a
 * per-frequency function over the bin centre frequencies and materialises the result as a list.
 * Absolute targets add a calibration term from the CalibrationInterpreterScheme1 built once in the
 * constructor from the calibration group, gain adjusts and bins; delta words add no calibration.
 * Flat MOL and flat gain settings swap the lookup frequency for a reference frequency and add a
 * per-bin offset curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    internal class WolverineAdroTargetsCalculator
    {
        public WolverineAdroTargetsCalculator(FftBins fftBins, PropertyGroup calibration, IEnumerable<decimal> gainAdjusts, PropertyGroup adroPropertyGroup)
        {
            FftBins = fftBins;
            // Only the interpreter keeps the calibration and gain adjusts; the max gain path is
            // the one that asks it for gain-adjusted calibration.
            CalibrationInterpreter = new CalibrationInterpreterScheme1(calibration, gainAdjusts, fftBins);
            AdroPropertyGroup = adroPropertyGroup;
        }
        
        private FftBins FftBins { get; set; }
        private CalibrationInterpreterScheme1 CalibrationInterpreter { get; set; }
        private PropertyGroup AdroPropertyGroup { get; set; } 

        public IEnumerable<long> GetMolWords()
        {
            return GetTargetWords(GetMolWordForFftFrequency);
        }
        
        private long GetMolWordForFftFrequency(decimal frequencyHz)
        {
            // With flat MOL on, the target curve and output calibration are read at the reference
            // frequency, while the flat offset is still read at the bin's own frequency, so bins
            // then differ only by their offset.
            var effectiveFrequencyForMol = GetEffectiveFrequencyForMol(frequencyHz);
            
            var molTargets = GetPointsForItem(CasPropertyItemIds.MaximumOutputLimits_dBSPL);
            var totalOutputCal = CalibrationInterpreter.GetTotalOutputCalForFrequency(effectiveFrequencyForMol) + GetFlatMolOffsetIfApplicable(frequencyHz);

            var scaleFactor = 3.01M;
            return CalculateTargetWord(molTargets.GetInterpolatedYValueAt(effectiveFrequencyForMol), totalOutputCal, scaleFactor);
        }

        private decimal GetFlatMolOffsetIfApplicable(decimal frequencyHz)
        {
            var molOffset = 0m;
            if (FlatMolIsEnabled())
            {
                molOffset = GetPointsForItem(CasPropertyItemIds.FlatMolOffsets_dB).GetInterpolatedYValueAt(frequencyHz);
            }
            return molOffset;
        }

        private decimal GetEffectiveFrequencyForMol(decimal frequencyHz)
        {
            var frequency = frequencyHz;
            
            if (FlatMolIsEnabled())
            {
                frequency = GetDecimalForItem(CasPropertyItemIds.FlatMolReferenceFrequency_Hz);
            }

            return frequency;
        }

        private static long CalculateTargetWord(decimal targetDb, decimal cal, decimal scaleFactor)
        {
            // Word = (target + cal) / scale × 4096, rounded. For example, target 100 dB, cal −10
            // and scale 3.01 give 90 / 3.01 ≈ 29.9003, times 4096 ≈ 122471.8, so 122472. The
            // quotient is converted to double before the multiply.
            return CommonMath.StandardRound((double) ((targetDb + cal) / scaleFactor) * Math.Pow(2, 12));
        }

        private PointCollection GetPointsForItem(string targetsId)
        {
            // The path lookup returns PropertyItem.Null for a missing id, and AsPoints is then
            // applied to that item.
            return AdroPropertyGroup[targetsId].AsPoints().Value;
        }

        private bool FlatMolIsEnabled()
        {
            return GetBoolForItem(CasPropertyItemIds.FlatMolEnabled);
        }

        private bool GetBoolForItem(string boolItemId)
        {
            // The cast throws InvalidCastException if the selected choice is not a BooleanChoice.
            return ((BooleanChoice) AdroPropertyGroup[boolItemId].AsChoice().Value).AsBool();
        }

        private decimal GetDecimalForItem(string numericItemId)
        {
            return AdroPropertyGroup[numericItemId].AsNumeric().Value;
        }

        private IEnumerable<long> GetTargetWords(Func<decimal, long> getTargetWordForFrequency)
        {
            // ToList evaluates every bin now, so the settings are read at call time and not when
            // the result is enumerated.
            return FftBins.GetBinCentreFrequenciesHz().Select(getTargetWordForFrequency).ToList();
        }

        public IEnumerable<long> GetAudWords()
        {
            return GetAudOrComfTargetWords(CasPropertyItemIds.AudibilityTargets_dBSPL);
        }
        
        public IEnumerable<long> GetComfWords()
        {
            return GetAudOrComfTargetWords(CasPropertyItemIds.ComfortTargets_dBSPL);
        }

        private IEnumerable<long> GetAudOrComfTargetWords(string targetsId)
        {
            return GetTargetWords(frequency => CalculateAudOrComfTargetWordForFftFrequency(targetsId, frequency));
        }
        
        private long CalculateAudOrComfTargetWordForFftFrequency(string targetsId, decimal frequencyHz)
        {
            var targets = GetPointsForItem(targetsId);
            var totalOutputCal = CalibrationInterpreter.GetTotalOutputCalForFrequency(frequencyHz);

            var scaleFactor = 3.01m;
            return CalculateTargetWord(targets.GetInterpolatedYValueAt(frequencyHz), totalOutputCal, scaleFactor);
        }
        
        public IEnumerable<long> GetMaxGainWords()
        {
            return GetTargetWords(GetMaxGainWordForFftFrequency);
        }
        
        private long GetMaxGainWordForFftFrequency(decimal frequencyHz)
        {
            var effectiveFrequencyForMaxGain = GetEffectiveFrequencyForMaxGain(frequencyHz);

            var maxGainTargets = GetPointsForItem(CasPropertyItemIds.MaximumGains_dB);
            // Unlike the MOL, audibility and comfort words, max gain uses the calibration that
            // includes the gain adjusts.
            var totalGainCal = CalibrationInterpreter.GetTotalGainCalWithGainAdjustForFrequency(effectiveFrequencyForMaxGain) + GetFlatGainOffsetIfApplicable(frequencyHz);
            
            const decimal maxGainScaleFactor = 6.02M;
            var maxGainAtEffectiveFrequency = maxGainTargets.GetInterpolatedYValueAt(effectiveFrequencyForMaxGain);
            var maxGainDspWithoutGainRange = CalculateTargetWord(maxGainAtEffectiveFrequency, totalGainCal, maxGainScaleFactor);

            // The gain range is worked out from the same interpolated max gain in dB, at the same
            // effective frequency.
            return AddGainRangeToMaxGainForFrequency(maxGainAtEffectiveFrequency, maxGainDspWithoutGainRange, effectiveFrequencyForMaxGain);
        }

        private decimal GetEffectiveFrequencyForMaxGain(decimal frequencyHz)
        {
            var frequency = frequencyHz;
            
            if (FlatGainIsEnabled())
            {
                frequency = GetDecimalForItem(CasPropertyItemIds.FlatGainReferenceFrequency_Hz);
            }

            return frequency;
        }

        private bool FlatGainIsEnabled()
        {
            return GetBoolForItem(CasPropertyItemIds.FlatGainEnabled);
        }

        private decimal GetFlatGainOffsetIfApplicable(decimal frequencyHz)
        {
            var gainOffset = 0m;
            if (FlatGainIsEnabled())
            {
                gainOffset = GetPointsForItem(CasPropertyItemIds.FlatGainOffsets_dB).GetInterpolatedYValueAt(frequencyHz);
            }
            return gainOffset;
        }

        private long AddGainRangeToMaxGainForFrequency(decimal maxGainDb, long maxGainDspWithoutGainRange, decimal frequencyHz)
        {
            // When the group lacks the min gains item, the plain word is kept and MinGainEnabled
            // is never read.
            if (!DeviceSupportsMinGains())
            {
                return maxGainDspWithoutGainRange;
            }

            long gainRange = 0;
            if (GetBoolForItem(CasPropertyItemIds.MinGainEnabled))
            {
                var minGains = GetPointsForItem(CasPropertyItemIds.MinGains_dB);
                const double gainRangeScaleFactor = 6.02; 

                // Range = round((max − min) × 8 / 6.02), clamped to 0..63 so it fits six bits. For
                // example, max 30 dB and min 10 dB give 160 / 6.02 ≈ 26.58, so 27; a min above the
                // max clamps to 0.
                gainRange = Math.Max(Math.Min(CommonMath.StandardRound((double) (maxGainDb - minGains.GetInterpolatedYValueAt(frequencyHz)) * 8 / gainRangeScaleFactor), 63), 0);
            }
            
            // The mask keeps bits 6 to 19 and clears the low six, which then hold the range:
            // 122472 masks to 122432, and adding 27 gives 122459. With min gains supported but
            // disabled, the low bits are simply zeroed.
            return (maxGainDspWithoutGainRange & 0xFFFC0) + gainRange;
        }

        private bool DeviceSupportsMinGains()
        {
            return AdroPropertyGroup[CasPropertyItemIds.MinGains_dB].IsNotNull();
        }
        
        public IEnumerable<long> GetMolDeltasWords()
        {
            return GetTargetDeltaWords(GetMolDeltaWordForFftFrequency);
        }

        private IEnumerable<long> GetTargetDeltaWords(Func<decimal, long> getTargetWordForFrequency)
        {
            // All four delta kinds are gated only on the MOL deltas item; without it, each returns
            // an empty sequence.
            if (DeviceSupportsAdaptiveParameters())
            {
                return GetTargetWords(getTargetWordForFrequency);
            }
            return new long[0];
        }

        private bool DeviceSupportsAdaptiveParameters()
        {
            return AdroPropertyGroup[CasPropertyItemIds.MaximumOutputLimitDeltas_dB].IsNotNull();
        }
        
        private long GetMolDeltaWordForFftFrequency(decimal frequencyHz)
        {
            var effectiveFrequencyForMol = GetEffectiveFrequencyForMol(frequencyHz);
            
            var targetDeltas = GetPointsForItem(CasPropertyItemIds.MaximumOutputLimitDeltas_dB);

            const decimal scaleFactor = 3.01M;
            // The MOL delta curve is sampled at the same effective frequency as the MOL target,
            // but no flat offset is added.
            return CalculateTargetDeltaWord(targetDeltas.GetInterpolatedYValueAt(effectiveFrequencyForMol), scaleFactor);
        }

        private static long CalculateTargetDeltaWord(decimal targetDeltaValue, decimal scaleFactor)
        {
            // Delta word = round(delta × 4096 / scale), kept to 20 bits, so negatives wrap: −3.01
            // dB at scale 3.01 is −4096, which masks to 0xFF000 (1044480).
            return CommonMath.StandardRound((double) ((targetDeltaValue * 4096) / scaleFactor)) & 0xFFFFF;
        }

        public IEnumerable<long> GetMaxGainDeltasWords()
        {
            return GetTargetDeltaWords(GetMaxGainDeltaWordForFftFrequency);
        }
        
        private long GetMaxGainDeltaWordForFftFrequency(decimal frequencyHz)
        {
            var effectiveFrequencyForMaxGain = GetEffectiveFrequencyForMaxGain(frequencyHz);
            
            var targetDeltas = GetPointsForItem(CasPropertyItemIds.MaximumGainDeltas_dB);

            const decimal scaleFactor = 6.02M;
            // Uses the same effective frequency as the max gain target and the same 6.02 scale as
            // the max gain word.
            return CalculateTargetDeltaWord(targetDeltas.GetInterpolatedYValueAt(effectiveFrequencyForMaxGain), scaleFactor);
        }

        public IEnumerable<long> GetAudDeltasWords()
        {
            return CalculateAudOrComfTargetDeltaWords(CasPropertyItemIds.AudibilityTargetDeltas_dB);
        }
        
        public IEnumerable<long> GetComfDeltasWords()
        {
            return CalculateAudOrComfTargetDeltaWords(CasPropertyItemIds.ComfortTargetDeltas_dB);
        }

        private IEnumerable<long> CalculateAudOrComfTargetDeltaWords(string deltaTargetsId)
        {
            return GetTargetDeltaWords(frequency => GetAudOrComfDeltaWordForFftFrequency(deltaTargetsId, frequency));
        }

        private long GetAudOrComfDeltaWordForFftFrequency(string deltaTargetsId, decimal frequencyHz)
        {
            var targetDeltas = GetPointsForItem(deltaTargetsId);
            var scaleFactor = 3.01m;
            // Audibility and comfort deltas are read at the bin's own frequency; flat settings are
            // not applied to them.
            return CalculateTargetDeltaWord(targetDeltas.GetInterpolatedYValueAt(frequencyHz), scaleFactor);
        }
    }
}
