/*
 * Builds the ordered, lazily evaluated list of CAS submit commands from an FFT bin layout,
 * calibration action parameters and a CAS property interpreter. The constructor checks the base
 * command number and the interpreter's active channel count. It then exposes Commands as a
 * flattening of eight per-kind sequences: MOL, comfort, audibility, max gain, parameters, min
 * gain, multi-bin channel sizes and adaptive commands. Factory-built curve commands are wrapped in
 * a channel decorator when the interpreter has channels, and are then rounded through the
 * unrounded adapter. Sequences whose data is absent or disabled yield nothing.
 */
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
    internal class EzairoCasSubmitCommandSet
    {
        /// <summary>
        /// Must lie in 0..255; the same number goes to the factory and to every command built
        /// directly in this class.
        /// </summary>
        private readonly int baseCommandNumber;
        private readonly EzairoCasSubmitCommandFactory CasFactory;

        private FftBins FftBins { get; set; }
        private EulearActionParams ActionParams { get; set; }
        private CasPropertiesInterpreter Interpreter { get; set; }
        private bool OverrideWapNoiseThresholdChannels { get; set; }

        public EzairoCasSubmitCommandSet(int baseCommandNumber, FftBins fftBins, EulearActionParams actionParams,
            CasPropertiesInterpreter interpreter, bool overrideWapNoiseThresholdChannels = false)
        {
            // Rejects values such as -1 or 256 with ArgumentOutOfRangeException before the
            // interpreter is touched.
            if (baseCommandNumber < 0 || baseCommandNumber > 255)
            {
                throw new ArgumentOutOfRangeException("baseCommandNumber",
                    String.Format("Base command number {0} is outside the expected range", baseCommandNumber));
            }
            // Runs before any field is set, so an invalid channel count fails construction itself
            // rather than a later enumeration.
            interpreter.ThrowIfNumberOfActiveChannelsIsInvalid();

            this.baseCommandNumber = baseCommandNumber;
            CasFactory = new EzairoCasSubmitCommandFactory(baseCommandNumber);
            FftBins = fftBins;
            ActionParams = actionParams;
            Interpreter = interpreter;
            OverrideWapNoiseThresholdChannels = overrideWapNoiseThresholdChannels;
            // Deferred: SelectMany and the iterator methods run only when Commands is enumerated.
            // Interpreter and factory calls, and any exceptions they throw, happen at that point,
            // and each new enumeration builds fresh command objects.
            Commands = CreateCommandsSequences().SelectMany(x => x);
        }

        public IEnumerable<EzairoCasSubmitCommand> Commands { get; private set; }

        /// <summary>
        /// Yields one sub-sequence per command kind in a fixed order, and that order becomes the
        /// order of Commands; comfort comes before audibility here even though the methods are
        /// declared the other way round.
        /// </summary>
        private IEnumerable<IEnumerable<EzairoCasSubmitCommand>> CreateCommandsSequences()
        {
            yield return CreateMolsCommand();
            yield return CreateComfsCommand();
            yield return CreateAudsCommand();
            yield return CreateMaxGainsCommand();
            yield return CreateParametersCommand();
            yield return CreateMinGainsCommand();
            yield return CreateNumberOfBinsInMultiBinChannelsCommand();
            yield return CreateAdaptiveCommands();
        }

        private IEnumerable<EzairoCasSubmitCommand> CreateMolsCommand()
        {
            // Always yields exactly one command; the trailing arguments are fixed to false, zero
            // and an empty point array.
            yield return ChanneliseIfSupported(CasFactory.CreateSubmitMolCommand(FftBins.SampleRateHz, FftBins.NumberOfBins,
                Interpreter.GetMolPoints_dBSPL(), ActionParams.Scheme2OutputCal(false), false, 0m, new Point2D[0]));
        }

        /// <summary>
        /// Every factory-built command in this class passes through here. With channels it is first
        /// wrapped in EzairoCasSubmitInChannelsDecorator with the bin count and active channel
        /// start bins. In both cases the adapter then turns the decimal words into rounded
        /// submitted values.
        /// </summary>
        private EzairoCasSubmitCommand ChanneliseIfSupported(EzairoCasSubmitUnroundedCommand c)
        {
            return new EzairoCasSubmitCommandUnroundedAdapter(
                Interpreter.HasChannels ? new EzairoCasSubmitInChannelsDecorator(c, FftBins.NumberOfBins, Interpreter.GetActiveChannelStartBins()) : c);
        }

        private IEnumerable<EzairoCasSubmitCommand> CreateAudsCommand()
        {
            yield return ChanneliseIfSupported(CasFactory.CreateSubmitAudCommand(FftBins.SampleRateHz, FftBins.NumberOfBins,
                Interpreter.GetAudPoints_dBSPL(), ActionParams.Scheme2OutputCal(false)));
        }

        private IEnumerable<EzairoCasSubmitCommand> CreateComfsCommand()
        {
            yield return ChanneliseIfSupported(CasFactory.CreateSubmitComfCommand(FftBins.SampleRateHz,
                FftBins.NumberOfBins, Interpreter.GetComfPoints_dBSPL(), ActionParams.Scheme2OutputCal(false)));
        }

        private IEnumerable<EzairoCasSubmitCommand> CreateMaxGainsCommand()
        {
            // Max gain needs both front input and output calibration plus the per-bin gain
            // adjusts; like MOL it passes fixed false, zero and an empty point array.
            yield return ChanneliseIfSupported(CasFactory.CreateSubmitMaxGainCommand(FftBins.SampleRateHz,
                FftBins.NumberOfBins, Interpreter.GetMaxGainPoints_dB(), ActionParams.Scheme2FrontInputCal(false),
                ActionParams.Scheme2OutputCal(false), ActionParams.GetGainAdjusts(), false, 0m, new Point2D[0]));
        }

        private IEnumerable<EzairoCasSubmitCommand> CreateParametersCommand()
        {
            // Built directly rather than through the factory, and not passed through the rounding
            // adapter. Required settings go through Num and Bool to the interpreter's non-optional
            // getters. Min gain, adaptive, SNR threshold and adaption time may come back null.
            yield return new EzairoCasSubmitParametersCommand(
                baseCasCommandNumber: baseCommandNumber,
                sampleRateHz: FftBins.SampleRateHz,
                numberOfFftBins: FftBins.NumberOfBins,
                fixedGainEnabled: Bool(CasPropertyItemIds.FixedGainEnabled),
                molsEnabled: Bool(CasPropertyItemIds.MolsEnabled),
                comfortPercentile: Num(CasPropertyItemIds.ComfortPercentile),
                comfortSlewRate_dB_per_s: Num(CasPropertyItemIds.ComfortSlewRate_dB_per_s),
                audibilityPercentile: Num(CasPropertyItemIds.AudibilityPercentile),
                audibilitySlewRate_dB_per_s: Num(CasPropertyItemIds.AudibilitySlewRate_dB_per_s),
                gainSlewDown_dB_per_s: Num(CasPropertyItemIds.GainSlewDown_dB_per_s),
                gainSlewUp_dB_per_s: Num(CasPropertyItemIds.GainSlewUp_dB_per_s),
                loudDetectEnabled: Bool(CasPropertyItemIds.LoudDetectEnabled),
                loudDetectThresholdPercentOfChannels: Num(CasPropertyItemIds.LoudDetectThresholdPercentOfChannels),
                loudDetectSlewDown_dB_per_s: Num(CasPropertyItemIds.LoudDetectSlewDown_dB_per_s),
                loudDetectSlewUp_dB_per_s: Num(CasPropertyItemIds.LoudDetectSlewUp_dB_per_s),
                minGainEnabled: OptBool(CasPropertyItemIds.MinGainEnabled),
                adaptiveEnabled: OptBool(CasPropertyItemIds.AdaptiveEnabled),
                snrThreshold_dB: OptNum(CasPropertyItemIds.SnrThreshold_dB),
                adaptionTime_s: OptNum(CasPropertyItemIds.AdaptionTime_s),
                channelStartFftBins: GetActiveChannelStartBinsOrNull()
            );
        }
        private decimal Num(string propertyItemId)
        {
            return Interpreter.GetDecimal(propertyItemId);
        }

        private decimal? OptNum(string propertyItemId)
        {
            return Interpreter.GetOptionalDecimal(propertyItemId);
        }

        private bool Bool(string propertyItemId)
        {
            return Interpreter.GetBool(propertyItemId);
        }

        private bool? OptBool(string propertyItemId)
        {
            return Interpreter.GetOptionalBool(propertyItemId);
        }

        /// <summary>
        /// Returns null rather than an empty sequence when there are no channels, so the parameters
        /// command receives null for channelStartFftBins.
        /// </summary>
        private IEnumerable<int> GetActiveChannelStartBinsOrNull()
        {
            if (!Interpreter.HasChannels)
            {
                return null;
            }
            return Interpreter.GetActiveChannelStartBins();
        }

        /// <summary>
        /// Yields nothing when min gain points are absent or min gains are disabled. The null check
        /// runs first, so missing points yield nothing whatever the flag says. The max gain curve
        /// is read as well because the factory takes both curves.
        /// </summary>
        private IEnumerable<EzairoCasSubmitCommand> CreateMinGainsCommand()
        {
            var minGainPoints_dB = Interpreter.GetMinGainPointsOrNull_dB();

            if (minGainPoints_dB == null)
            {
                yield break;
            }

            if (!Interpreter.MinGainsEnabled)
            {
                yield break;
            }

            var maxGainPoints_dB = Interpreter.GetMaxGainPoints_dB();

            yield return ChanneliseIfSupported(CasFactory.CreateSubmitMinGainCommand(FftBins.SampleRateHz,
                FftBins.NumberOfBins, maxGainPoints_dB, minGainPoints_dB, ActionParams.Scheme2FrontInputCal(false),
                ActionParams.Scheme2OutputCal(false), ActionParams.GetGainAdjusts()));
        }

        /// <summary>
        /// Only emitted when the interpreter has channels; it receives the same active start bins
        /// that the channel decorator uses.
        /// </summary>
        private IEnumerable<EzairoCasSubmitCommand> CreateNumberOfBinsInMultiBinChannelsCommand()
        {
            if (!Interpreter.HasChannels)
            {
                yield break;
            }

            yield return new EzairoCasSubmitNumberOfBinsInMultiBinChannelsCommand(baseCommandNumber,
                FftBins.NumberOfBins, Interpreter.GetActiveChannelStartBins());
        }

        /// <summary>
        /// When adaptive processing is disabled, neither delta nor WAP threshold commands are
        /// produced. Otherwise delta commands come first, followed by at most one threshold
        /// command.
        /// </summary>
        private IEnumerable<EzairoCasSubmitCommand> CreateAdaptiveCommands()
        {
            if (!Interpreter.AdaptiveEnabled)
            {
                return Enumerable.Empty<EzairoCasSubmitCommand>();
            }
            return CreateDeltasCommands().Concat(CreateWapNoiseLevelThresholdsCommand());
        }

        private IEnumerable<EzairoCasSubmitCommand> CreateDeltasCommands()
        {
            // Maps each delta property id to the factory method that builds its unrounded command;
            // all four share the (sample rate, bin count, points) signature, so one lambda below
            // can call any of them.
            var deltaProperties = new Dictionary<string, Func<decimal /* sampleRateHz */ ,
                    int /* numberOfFftBins */,
                    IEnumerable<Point2D> /* deltaPoints_dB */,
                    EzairoCasSubmitUnroundedCommand>>
            {
                {
                    CasPropertyItemIds.MaximumOutputLimitDeltas_dB,
                    CasFactory.CreateSubmitMolDeltasCommand
                },
                {
                    CasPropertyItemIds.ComfortTargetDeltas_dB,
                    CasFactory.CreateSubmitComfDeltasCommand
                },
                {
                    CasPropertyItemIds.AudibilityTargetDeltas_dB,
                    CasFactory.CreateSubmitAudDeltasCommand
                },
                {
                    CasPropertyItemIds.MaximumGainDeltas_dB,
                    CasFactory.CreateSubmitMaxGainDeltasCommand
                }
            };

            // Properties whose points the interpreter returns as null are skipped, so this yields
            // between zero and four commands; with only comfort and max gain deltas set it yields
            // two. The query is deferred, so GetPointsOrNull runs only when the result is
            // enumerated.
            var deltaPropertyCommands = deltaProperties.Select(kv => new
            {
                kv,
                points = Interpreter.GetPointsOrNull(kv.Key)
            }).Where(a => a.points != null).Select(a => ChanneliseIfSupported(a.kv.Value(FftBins.SampleRateHz, FftBins.NumberOfBins, a.points)));
            return deltaPropertyCommands;
        }

        private IEnumerable<EzairoCasSubmitCommand> CreateWapNoiseLevelThresholdsCommand()
        {
            // A null result means no thresholds are configured, and no command is emitted.
            var thresholds = Interpreter.GetWapNoiseThresholdsByChannelEndFrequencyHzOrNull_dBSPL();
            if (thresholds == null)
            {
                yield break;
            }

            // With the override flag, the start bins come from a fixed table keyed on bin count,
            // and the interpreter's channels are ignored. Otherwise the active channel start bins
            // are used, or null when there are no channels.
            var channelStartBins = OverrideWapNoiseThresholdChannels ? GetOverrideWapNoiseThresholdChannelStartBins() : GetChannelStartBins();

            yield return new EzairoCasSubmitWapNoiseLevelThresholdsCommand(
                baseCommandNumber, FftBins.SampleRateHz, FftBins.NumberOfBins, thresholds,
                ActionParams.Scheme2FrontInputCal(false), ActionParams.GetGainAdjusts(), channelStartBins);
        }

        /// <summary>
        /// Supports only 64 or 128 bins, each with a table of ten ascending start bins beginning at
        /// 0. Any other count throws InvalidOperationException, which surfaces while Commands is
        /// enumerated, not in the constructor.
        /// </summary>
        private IEnumerable<int> GetOverrideWapNoiseThresholdChannelStartBins()
        {
            if (FftBins.NumberOfBins == 64)
            {
                return new[] { 0, 2, 4, 6, 8, 15, 23, 31, 39, 47 };
            }
            if (FftBins.NumberOfBins == 128)
            {
                return new[] { 0, 4, 8, 12, 16, 30, 46, 62, 78, 94 };
            }
            throw new InvalidOperationException(
                "Cannot provide override channel start bins for WAP Noise Thresholds. Unsupported number of FFT bins");
        }

        /// <summary>
        /// Gives the same result as GetActiveChannelStartBinsOrNull: null without channels,
        /// otherwise the interpreter's active start bins.
        /// </summary>
        private IEnumerable<int> GetChannelStartBins()
        {
            if (!Interpreter.HasChannels)
            {
                return null;
            }

            return Interpreter.GetActiveChannelStartBins();
        }
    }
}
