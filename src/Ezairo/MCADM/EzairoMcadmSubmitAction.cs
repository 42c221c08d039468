/*
 * Validates the MCADM settings and calibration data for a program, converts them to fixed-point
 * words, and writes them to program RAM as up to five sub-command blocks. DoAction builds a
 * McadmValidatedData from the action parameters and runs its checks before anything is written. It
 * then writes commands 0 to 3 in order, and writes command 4 only when a channel carries its own
 * mic delay. That same mic-delay flag changes command 0, which drops its front-mic gain word, and
 * command 1, which uses per-channel delays instead of one calibration spacing. Most gain words are
 * clamped to 0..8388607 after conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM;
using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM.McadmPropertyItemIds;
using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM.McadmSubmitActionIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.MCADM
{
    /// <summary>
    /// The action that writes to all of the MCADM related RAM blocks.
    /// </summary>
    internal class EzairoMcadmSubmitAction : EulearAction
    {
        /// <summary>
        /// The FFT bins supply the sample rate and bin count, and the filter bank definition
        /// supplies the crossover frequencies that split calibration points into channels.
        /// </summary>
        private readonly FftBins fftBins;
        private readonly IReadOnlyList<int> timeDomainFilterBankDefinition;
        /// <summary>
        /// Raises the allowed adaptation time constant ceiling from 1 s to 8 s.
        /// </summary>
        private readonly bool wideRangeAdaptationTimeSupported;

        /// <summary>
        /// Samples per adaptation step, divided by sample rate and time constant in
        /// GetAdaptionTimeConstantWord.
        /// </summary>
        private const int BlockSize = 16;
        /// <summary>
        /// Passed in order as the block ID to the block writer; IDs 0 to 3 are always written and
        /// ID 4 only when mic delay is supported.
        /// </summary>
        private const Int32 SubCommand0Id = 0x800822;
        private const Int32 SubCommand1Id = 0x801822;
        private const Int32 SubCommand2Id = 0x802822;
        private const Int32 SubCommand3Id = 0x803822;
        private const Int32 SubCommand4Id = 0x804822;

        public EzairoMcadmSubmitAction(FftBins fftBins, IReadOnlyList<int> timeDomainFilterBankDefinition, Boolean wideRangeAdaptationTimeSupported)
        {
            this.fftBins = fftBins;
            this.timeDomainFilterBankDefinition = timeDomainFilterBankDefinition;
            this.wideRangeAdaptationTimeSupported = wideRangeAdaptationTimeSupported;
        }

        /// <summary>
        /// The definition is an empty group identified only by the action ID.
        /// </summary>
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(McadmSubmitActionIds.Action);
        }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Validation happens before any write, so a throw here or in the checks below leaves
            // RAM untouched by this action.
            var data = new McadmValidatedData(eulearActionParams, fftBins, timeDomainFilterBankDefinition);
            data.ThrowIfInvalid();

            var isMicDelaySupported = false;
            // A MicDelay_us child on any channel switches the whole action to per-channel delays,
            // and only then are those delays range-checked.
            if (data.Channels.Any(propItem =>
                    propItem.HasChildPropertyItem(McadmPropertyItemIds.MicDelay_us)))
            {
                isMicDelaySupported = true;
                data.ThrowIfMicSpacingInValid();
            }

            // Allowed range is 0.001 s up to 8 s when wide range is supported, otherwise up to 1
            // s.
            data.ThrowIfAdaptationInValid(this.wideRangeAdaptationTimeSupported);


            var commandHistoryId = CommandHistoryIds.ProgramRAM;
            // Each write makes a new writer with the same ProgramRAM history ID; the command
            // builders are lazy, so conversion errors such as an unknown polar pattern surface
            // while the writer enumerates them.
            eulearActionParams.CreateEzairoBlockIdStartBit18CommandWriter(commandHistoryId)(SubCommand0Id, GetCommand0Data(data, isMicDelaySupported));
            eulearActionParams.CreateEzairoBlockIdStartBit18CommandWriter(commandHistoryId)(SubCommand1Id, GetCommand1Data(data, isMicDelaySupported));
            eulearActionParams.CreateEzairoBlockIdStartBit18CommandWriter(commandHistoryId)(SubCommand2Id, GetCommand2Data(data));
            eulearActionParams.CreateEzairoBlockIdStartBit18CommandWriter(commandHistoryId)(SubCommand3Id, GetCommand3Data(data));
            if (isMicDelaySupported)
                eulearActionParams.CreateEzairoBlockIdStartBit18CommandWriter(commandHistoryId)(SubCommand4Id, GetCommand4Data(data));

            // Nothing is returned; the effect is the RAM writes alone.
            return EmptyActionResult;
        }

        /// <summary>
        /// Get command 0 data of mcadm.
        /// </summary>
        /// <param name="data"> MCADM validated data.</param>
        /// <param name="isMicDelaySupported">Mic delay supported not.</param>
        /// <returns>MCADM command 0 values.</returns>
        private static IEnumerable<Int64> GetCommand0Data(McadmValidatedData data, Boolean isMicDelaySupported)
        {
            // Bit 0 is the MCADM input mode and bit 1 is adaptation, so both true gives 3.
            yield return GetEnableWord(data.InputModeIsMcadm, data.IsAdapting);
            yield return GetAdaptionTimeConstantWord(data.SampleRate_Hz, data.AdaptionTimeConstant_s, BlockSize);
            yield return GetIntegratorCoefficient(data.SampleRate_Hz, data.CompensatingFilterCutoff_Hz);
            if (!isMicDelaySupported)
            {
                // Without per-channel delays the single calibration spacing gives one shared gain
                // word here; with them, command 4 carries the per-channel equivalent instead.
                yield return GetFrontMicBiDirectionalGain(data.SampleRate_Hz, data.MicSpacing_s);
            }
        }

        /// <summary>
        /// Get command 1 data of mcadm.
        /// </summary>
        /// <param name="data"> MCADM validated data.</param>
        /// <param name="isMicDelaySupported">Mic delay supported not.</param>
        /// <returns>MCADM command 1 values.</returns>
        private static IEnumerable<Int64> GetCommand1Data(McadmValidatedData data, Boolean isMicDelaySupported)
        {
            if (isMicDelaySupported)
            {
                // Per channel, the mean rear calibration dB is made linear as 10^(dB/20) and
                // divided by fs·delay/2 with the delay in microseconds. Example: 0 dB gives 1; at
                // 16000 Hz and 50 us the divisor is 16000·0.00005/2 = 0.4, so 2.5 goes to S5F18.
                // Zip stops at the shorter of channels and delays.
                return data.RearInputCalsByChannel
                    .Select(cals => (Decimal)Math.Pow(10, cals.Average(p => (double)p.Y) / 20))
                    .Zip(data.MicSpacingDelays, (cal, micSpacingDelay) => cal / (data.SampleRate_Hz * (micSpacingDelay / 1000000) / 2))
                    .Select(S5F18.DecimalToFixedPointClipped)
                    .Select(gain => Math.Max(0, Math.Min(8388607, gain)));
            }
            // Same as above but every channel shares the calibration spacing already converted to
            // seconds.
            return data.RearInputCalsByChannel
                .Select(cals => (Decimal)Math.Pow(10, cals.Average(p => (double)p.Y) / 20) / (data.SampleRate_Hz * data.MicSpacing_s / 2))
                .Select(S5F18.DecimalToFixedPointClipped)
                .Select(gain => Math.Max(0, Math.Min(8388607, gain)));
        }

        /// <summary>
        /// Get command 2 data of mcadm.
        /// </summary>
        /// <param name="data"> MCADM validated data.</param>
        /// <returns>MCADM command 2 values.</returns>
        private static IEnumerable<Int64> GetCommand2Data(McadmValidatedData data)
        {
            // Patterns map to fixed words from 0 for bidirectional up to the 8388607 maximum for
            // omnidirectional; any other choice throws.
            return data.PolarPatternChoices.Select(patternChoice =>
            {
                if (patternChoice == PolarPatternChoice.BiDirectional)
                {
                    return 0L;
                }

                if (patternChoice == PolarPatternChoice.HyperCardioid)
                {
                    return 2097152L;
                }

                if (patternChoice == PolarPatternChoice.SuperCardioid)
                {
                    return 3145728L;
                }

                if (patternChoice == PolarPatternChoice.Cardioid)
                {
                    return 4194304L;
                }

                if (patternChoice == PolarPatternChoice.OmniDirectional)
                {
                    return 8388607L;
                }

                throw new InvalidOperationException("Unexpected polar pattern choice value " + patternChoice.ChoiceIdentifier);
            });
        }

        /// <summary>
        /// Get command 3 data of mcadm.
        /// </summary>
        /// <param name="data"> MCADM validated data.</param>
        /// <returns>MCADM command 3 values.</returns>
        private static IEnumerable<Int64> GetCommand3Data(McadmValidatedData data)
        {
            // When neither adapting nor applying the threshold to the fixed mic, every channel
            // gets the same 8388608 word, one per channel.
            if (data.IsAdapting == false && data.IsOmniThresholdApplicableToFdm == false)
            {
                return Enumerable.Repeat(8388608L, data.Channels.Count());
            }

            // Per channel: log2(NumberOfBins / 2) + (threshold + mean front cal dB) / 3.01,
            // clamped to ±8388607 then S7F16. NumberOfBins / 2 is integer division; with 128 bins,
            // threshold 50 and cal -5 this gives 6 + 45/3.01 ≈ 20.95.
            return data.FrontInputCalsByChannel
                .Select(cals => cals.Average(p => p.Y))
                .Zip(data.OmniThresholds, (cal, threshold) => Math.Max(-8388607, Math.Min(8388607, (Decimal)Math.Log(data.NumberOfBins / 2, 2) + (threshold + cal) / 3.01m)))
                .Select(S7F16.DecimalToFixedPointClipped);
        }

        /// <summary>
        /// Get command 4 data of mcadm.
        /// </summary>
        /// <param name="data"> MCADM validated data.</param>
        /// <returns>MCADM command 4 values.</returns>
        private static IEnumerable<Int64> GetCommand4Data(McadmValidatedData data)
        {
            // staticFactor is 2^23 · 0.03125 = 262144.
            double q23 = Math.Pow(2, 23);
            double staticGain = 0.03125;
            double staticFactor = q23 * staticGain;
            // Per channel 262144 / (fs · delay_us / 1e6 / 2), rounded with decimal banker's
            // rounding and clamped; at 16000 Hz and 50 us this is 262144 / 0.4 = 655360.
            return data.MicSpacingDelays
                .Select(micDelay => (Int64)Math.Round((Decimal)staticFactor / (data.SampleRate_Hz * ((micDelay / 1000000) / 2))))
                .Select(gain => Math.Max(0, Math.Min(8388607, gain)));
        }

        /// <summary>
        /// Get enable word of mcadm.
        /// </summary>
        /// <param name="isInputModeMcadm">Is input mode mcadm.</param>
        /// <param name="isAdaptionEnabled">Is Adaption enabled.</param>
        /// <returns>enabled word.</returns>
        private static Int64 GetEnableWord(Boolean isInputModeMcadm, Boolean isAdaptionEnabled)
        {
            // Convert.ToInt32 turns each flag into 0 or 1 before shifting.
            return Convert.ToInt32(isInputModeMcadm) + (Convert.ToInt32(isAdaptionEnabled) << 1);
        }

        /// <summary>
        /// Shared formats: S0F23 for the time-constant and integrator words, S5F18 for rear and
        /// front-mic gains, S7F16 for omni thresholds.
        /// </summary>
        private static readonly FixedPointType S0F23 = new FixedPointType(true, 0, 23);
        private static readonly FixedPointType S5F18 = new FixedPointType(true, 5, 18);
        private static readonly FixedPointType S7F16 = new FixedPointType(true, 7, 16);

        /// <summary>
        /// Get Adaption time constant word of mcadm.
        /// </summary>
        /// <param name="sampleRate_Hz">SampleRate_Hz.</param>
        /// <param name="timeConstant_s">time Constant_s.</param>
        /// <param name="blockSize">block Size.</param>
        /// <returns>Time constant word.</returns>
        private static Int64 GetAdaptionTimeConstantWord(Decimal sampleRate_Hz, Decimal timeConstant_s, Int32 blockSize)
        {
            // Example: 16 / 16000 Hz / 0.01 s = 0.1; the 0.001 s validation floor keeps this at 1
            // or below for sample rates of 16000 Hz and up.
            Decimal x = (Decimal)blockSize / sampleRate_Hz / timeConstant_s;
            return S0F23.DecimalToFixedPointClipped(x);
        }


        /// <summary>
        /// Gets the integrator coefficient to use.
        /// </summary>
        /// <param name="sampleRate_Hz">The RAM sample rate in Hz.</param>
        /// <param name="filterCutoffFrequency_Hz">The frequency cutoff in Hz for this filter.</param>
        /// <returns>The integrator coefficient.</returns>
        private static Int64 GetIntegratorCoefficient(Decimal sampleRate_Hz, Decimal filterCutoffFrequency_Hz)
        {
            // One minus 2π·fc/fs; at 100 Hz cutoff and 16000 Hz this is 1 − 0.03927 ≈ 0.9607. The
            // cutoff is validated to 20..1000 Hz beforehand.
            Decimal x = 1 - 6.28318530717958m * filterCutoffFrequency_Hz / sampleRate_Hz;
            return S0F23.DecimalToFixedPointClipped(x);
        }

        /// <summary>
        /// Gets the microphone bi-directional gain value.
        /// </summary>
        /// <param name="sampleRate_Hz">The sample rate in Hz.</param>
        /// <param name="micSpacingDelay_s">The microphone spacing delay in seconds.</param>
        /// <returns>The microphone  bi-directional gain.</returns>
        private static Int64 GetFrontMicBiDirectionalGain(Decimal sampleRate_Hz, Decimal micSpacingDelay_s)
        {
            // Example: 2 / (16000 · 0.00005) = 2.5. Spacing is validated above zero, so this does
            // not divide by zero for a nonzero sample rate; unlike command 1 this uses the
            // unclipped conversion before clamping.
            var frontMicBidirectionalGain = 2 / (sampleRate_Hz * micSpacingDelay_s);
            return Math.Max(0, Math.Min(8388607, S5F18.DecimalToFixedPoint(frontMicBidirectionalGain)));
        }

        /// <summary>
        /// Get channel bounds.
        /// </summary>
        /// <param name="lowerFrequency">lower Frequency.</param>
        /// <param name="crossoverFrequencies">cross over Frequencies.</param>
        /// <param name="upperFrequency">upper Frequency.</param>
        /// <returns>channel bounds.</returns>
        private static IEnumerable<ChannelBounds> GetChannelBounds(Decimal lowerFrequency, IEnumerable<Int32> crossoverFrequencies, Decimal upperFrequency)
        {
            // N crossovers yield N+1 channels: lower 100, crossovers [1000, 4000], upper 8000 give
            // (100,1000), (1000,4000), (4000,8000).
            var convertedCrossoverFrequencies = crossoverFrequencies.Select(i => (Decimal)i);
            var lowerBounds = new[] { lowerFrequency }.Concat(convertedCrossoverFrequencies);
            var upperBounds = convertedCrossoverFrequencies.Concat(new[] { upperFrequency });
            return lowerBounds.Zip(upperBounds, (l, h) => new ChannelBounds(l, h));
        }

        /// <summary>
        /// The set of validated MCADM inputs.
        /// </summary>
        private class McadmValidatedData
        {
            /// <summary>
            /// Most properties below read from this group on every access, so they reflect the
            /// property tree at call time rather than at construction.
            /// </summary>
            private readonly PropertyGroup McadmModule;

            public McadmValidatedData(EulearActionParams eulearActionParams, FftBins fftBins, IEnumerable<int> tdfbDefinition)
            {
                // True only when the selected input module choice is the MCADM module.
                InputModeIsMcadm = eulearActionParams.PropertyToActOn[StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier == McadmPropertyItemIds.McadmModule;

                this.McadmModule = eulearActionParams.PropertyToActOn[McadmPropertyItemIds.McadmModule] as PropertyGroup;

                var calibration = eulearActionParams.GetCalibrationPropertyGroup();
                // Calibration stores microseconds; dividing by 1e6 gives seconds for the gain
                // formulas.
                this.MicSpacing_s = calibration[CalibrationScheme2PropertyItemIds.MicDelay_us].GetDecimal() / 1000000;
                this.CalibrationLowerBound = calibration[CalibrationScheme2PropertyItemIds.CalibrationLowerBound_Hz].GetDecimal();
                this.CalibrationUpperBound = calibration[CalibrationScheme2PropertyItemIds.CalibrationUpperBound_Hz].GetDecimal();
                var channelBounds = GetChannelBounds(this.CalibrationLowerBound, tdfbDefinition, this.CalibrationUpperBound);

                // Points pair a frequency in X with a dB value in Y.
                var unmutedFrontInputCal = calibration[CalibrationScheme2PropertyItemIds.FrontInput_dB].AsPoints().Value;
                var unmutedFrequencyDependentRearInputCal = calibration[CalibrationScheme2PropertyItemIds.FrequencyDependentRearInput_dB].AsPoints().Value;
                this.FrontInputCalsByChannel = AggregateByChannel(channelBounds, unmutedFrontInputCal);
                this.RearInputCalsByChannel = AggregateByChannel(channelBounds, unmutedFrequencyDependentRearInputCal);

                this.SampleRate_Hz = fftBins.SampleRateHz;
                this.NumberOfBins = fftBins.NumberOfBins;
            }

            public Boolean InputModeIsMcadm { get; }

            public Boolean IsAdapting => McadmModule[McadmMode].AsChoice().Value == DdmModeChoice.AdaptiveDirectionalMic;

            public Boolean IsOmniThresholdApplicableToFdm => McadmModule[OmniThresholdAppliesToFixedDirectionalMic].AsBool();

            public Decimal AdaptionTimeConstant_s => McadmModule[McadmPropertyItemIds.AdaptionTimeConstant_s].GetDecimal();

            public Decimal CompensatingFilterCutoff_Hz => McadmModule[CompensatingFilterCutoffFrequency_Hz].GetDecimal();

            /// <summary>
            /// The group is enumerated as its child items, one per channel; the per-channel
            /// sequences below follow this order, which Zip relies on.
            /// </summary>
            public IEnumerable<PropertyItem> Channels => McadmModule[McadmPropertyItemIds.Channels] as PropertyGroup;

            public IEnumerable<Decimal> OmniThresholds => Channels.Select(c => c[McadmPropertyItemIds.OmniThreshold_dBSPL].GetDecimal());

            public IEnumerable<Choice> PolarPatternChoices => Channels.Select(c => c[FixedPolarPattern].AsChoice().Value);

            public IEnumerable<Decimal> MicSpacingDelays => Channels.Select(c => c[MicDelay_us].GetDecimal());

            public Decimal MicSpacing_s { get; }

            public Decimal CalibrationLowerBound { get; }

            public Decimal CalibrationUpperBound { get; }

            private static IEnumerable<IEnumerable<Point2D>> AggregateByChannel(IEnumerable<ChannelBounds> bounds, IEnumerable<Point2D> data)
            {
                // Bounds are inclusive at both ends, so a point exactly on a crossover frequency
                // counts in both neighbouring channels; the filtering is lazy and reruns on each
                // enumeration.
                return bounds.Select(b => data.Where(p => p.X >= b.LowerBound && p.X <= b.UpperBound));
            }

            /// <summary>
            /// Gets by channel front input calibration dB data.
            /// </summary>
            public IEnumerable<IEnumerable<Point2D>> FrontInputCalsByChannel { get; }

            /// <summary>
            /// Gets by channel rear input calibration dB data.
            /// </summary>
            public IEnumerable<IEnumerable<Point2D>> RearInputCalsByChannel { get; }

            /// <summary>
            /// Gets the RAM sample rate in Hz.
            /// </summary>
            public Decimal SampleRate_Hz { get; }

            /// <summary>
            /// Gets the number of FFT bins.
            /// </summary>
            public Int32 NumberOfBins { get; }

            /// <summary>
            /// Validates all of the data.
            /// </summary>
            public void ThrowIfInvalid()
            {
                // Checks the calibration spacing only; per-channel delays are checked separately
                // in ThrowIfMicSpacingInValid.
                if (this.MicSpacing_s <= 0)
                {
                    throw new InvalidOperationException("Microphone spacing delay must not be less than or equal to zero");
                }

                // Cutoff must be 20..1000 Hz and every channel threshold 20..80 dB SPL.
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Compensating filter cutoff frequency", "Hz", this.CompensatingFilterCutoff_Hz, 20, 1000);
                this.OmniThresholds.ThrowInvalidOperationIfAnyOutOfRange(20, 80, "dB SPL", "Omnidirectional threshold outside range: ");

                // Every channel, front and rear, needs at least one calibration point, because the
                // command builders average each channel's points and an empty average would throw.
                if (this.FrontInputCalsByChannel.Concat(this.RearInputCalsByChannel).Any(channel => !channel.Any()))
                {
                    throw new InvalidOperationException("Some time-domain filter bank channels contain no calibrated FFT bins");
                }
            }

            /// <summary>
            /// Throws an exception if the microphone spacing delay is invalid.
            /// </summary>
            public void ThrowIfMicSpacingInValid()
            {
                // Each channel's delay must lie within 5..125 us.
                this.MicSpacingDelays.ThrowInvalidOperationIfAnyOutOfRange(5, 125, "us", "Mic Delay outside range: ");
            }

            /// <summary>
            /// Throws an exception if the adaptation time constant is invalid.
            /// </summary>
            /// <param name="wideRangeAdaptationTimeSupported">Whether to allow values higher than 1 or not.</param>
            public void ThrowIfAdaptationInValid(Boolean wideRangeAdaptationTimeSupported)
            {
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Adaption time constant", "s", this.AdaptionTimeConstant_s, 0.001m, wideRangeAdaptationTimeSupported ? 8 : 1);
            }
        }

        /// <summary>
        /// A set of upper and lower frequency bounds.
        /// </summary>
        private struct ChannelBounds
        {
            public ChannelBounds(Decimal lowerBound, Decimal upperBound)
            {
                this.LowerBound = lowerBound;
                this.UpperBound = upperBound;
            }

            /// <summary>
            /// Lower and upper frequency edges of one filter bank channel, both treated as
            /// inclusive when filtering calibration points.
            /// </summary>
            public Decimal LowerBound { get; }

            public Decimal UpperBound { get; }
        }

        /// <summary>
        /// Marks this as a program module submit action.
        /// </summary>
        public override IEnumerable<string> GetTags()
        {
            yield return StandardTags.ProgramModuleSubmitAction;
        }

        /// <summary>
        /// The action is not exposed publicly.
        /// </summary>
        public override Boolean IsPublic()
        {
            return false;
        }
    }
}
