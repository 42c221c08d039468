/*
 * Builds the default property tree for a CAS module: a named group whose children are
 * default-valued numeric, boolean and point-list items, with optional sections switched on or off
 * by the constructor flags. CreateProperties joins seven sections in a fixed order: options word
 * 1, calibration, the mandatory items, loud detect, min gains, WAP, and channels. Point lists are
 * keyed either by the audiological frequencies for the sample rate of the supplied FFT bins, or by
 * that bin layout's own centre or end frequencies. The channels section holds one group per bin.
 * All state is set in the constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    internal class CasPropertyItemFactory
    {
        /// <summary>
        /// Default slew rates in dB per second. The gain pair uses equal up and down values, and so
        /// does the loud-detect pair.
        /// </summary>
        private const decimal DefaultGainSlewDown = 3M;
        private const decimal DefaultGainSlewUp = 3M;
        private const decimal DefaultLoudDetectSlewDown = 0.375M;
        private const decimal DefaultLoudDetectSlewUp = 0.375M;

        public CasPropertyItemFactory(
            FftBins fftBins,
            bool createOptionsWord1PropertiesOnCas,
            bool createCalibrationPropertiesOnCas,
            bool hasMinGains,
            bool hasLoudDetect,
            bool hasWap,
            bool hasChannels,
            bool hasWapNoiseLevelThresholds)
        {
            FftBins = fftBins;
            // The frequency list is built once here with ToList. Every targets item built later
            // therefore shares the same x values, and the sample-rate lookup is not repeated for
            // each item.
            TargetFrequencies = StandardConstants.CreateAudiologicalFrequenciesLessThanNyquist(FftBins.SampleRateHz).ToList();
            CreateOptionsWord1PropertiesOnCas = createOptionsWord1PropertiesOnCas;
            CreateCalibrationPropertiesOnCas = createCalibrationPropertiesOnCas;
            HasMinGains = hasMinGains;
            HasLoudDetect = hasLoudDetect;
            HasWap = hasWap;
            HasChannels = hasChannels;
            HasWapNoiseLevelThresholds = hasWapNoiseLevelThresholds;
        }

        private IList<decimal> TargetFrequencies { get; set; }

        /// <summary>
        /// Defaults to every bin being active. For example, 32 bins give 32 active channels and a
        /// Channels group of 32 entries.
        /// </summary>
        private int DefaultNumberOfActiveChannels
        {
            get { return MaxNumberOfActiveChannels; }
        }

        private int MaxNumberOfActiveChannels
        {
            get { return FftBins.NumberOfBins; }
        }

        private FftBins FftBins { get; set; }

        private bool CreateOptionsWord1PropertiesOnCas { get; set; }
        private bool CreateCalibrationPropertiesOnCas { get; set; }
        private bool HasMinGains { get; set; }
        private bool HasLoudDetect { get; set; }
        private bool HasWap { get; set; }
        private bool HasChannels { get; set; }
        private bool HasWapNoiseLevelThresholds { get; set; }

        public PropertyGroup CreateProperties(string moduleName)
        {
            return new PropertyGroup(moduleName, CreateChildProperties());
        }

        private IEnumerable<PropertyItem> CreateChildProperties()
        {
            // Flattens the sections into one sequence. The sections are iterator methods, so each
            // enumeration of the result builds new item instances.
            return CreateChildPropertiesGrouped().SelectMany(x => x);
        }

        /// <summary>
        /// The yield order fixes the order of children in the module group. Sections whose flag is
        /// off yield empty sequences, so the remaining sections keep this relative order.
        /// </summary>
        private IEnumerable<IEnumerable<PropertyItem>> CreateChildPropertiesGrouped()
        {
            yield return CreateOptionsWord1PropertyItems();
            yield return CreateCalibrationPropertyItems();
            yield return CreateMandatoryCasProperties();
            yield return CreateLoudDetectPropertyItems();
            yield return CreateMinGainsPropertyItems();
            yield return CreateWapPropertyItems();
            yield return CreateChannelsPropertyItems();
        }

        /// <summary>
        /// These items are produced whatever the flags are. Percentiles and slew rates are single
        /// numbers, while targets, maximum gains and output limits are flat curves over the target
        /// frequencies.
        /// </summary>
        private IEnumerable<PropertyItem> CreateMandatoryCasProperties()
        {
            yield return Numeric(CasPropertyItemIds.AudibilityPercentile, 30);
            yield return Numeric(CasPropertyItemIds.AudibilitySlewRate_dB_per_s, 20);
            yield return Targets(CasPropertyItemIds.AudibilityTargets_dBSPL, 60);
            yield return Numeric(CasPropertyItemIds.ComfortPercentile, 90);
            yield return Numeric(CasPropertyItemIds.ComfortSlewRate_dB_per_s, 20);
            yield return Targets(CasPropertyItemIds.ComfortTargets_dBSPL, 80);
            yield return Numeric(CasPropertyItemIds.GainSlewDown_dB_per_s, DefaultGainSlewDown);
            yield return Numeric(CasPropertyItemIds.GainSlewUp_dB_per_s, DefaultGainSlewUp);
            yield return Targets(CasPropertyItemIds.MaximumGains_dB, 30);
            yield return Targets(CasPropertyItemIds.MaximumOutputLimits_dBSPL, 100);
        }

        private static NumericPropertyItem Numeric(string id, decimal defaultValue)
        {
            return new NumericPropertyItem(id) { Value = defaultValue };
        }

        /// <summary>
        /// Produces one point per target frequency, all at the same y value. For example,
        /// Targets(MaximumGains_dB, 30) gives the point (f, 30) for each f in TargetFrequencies.
        /// </summary>
        private PointsPropertyItem Targets(string identifier, decimal defaultValue)
        {
            return new PointsPropertyItem(identifier, TargetFrequencies.Select(f => new Point2D(f, defaultValue)));
        }

        private IEnumerable<PropertyItem> CreateOptionsWord1PropertyItems()
        {
            // Breaking before the first yield gives an empty section, which adds nothing to the
            // flattened sequence.
            if (!CreateOptionsWord1PropertiesOnCas)
                yield break;

            yield return Boolean(CasPropertyItemIds.MolsEnabled, true);
            yield return Boolean(CasPropertyItemIds.FixedGainEnabled, false);
        }

        private IEnumerable<PropertyItem> CreateCalibrationPropertyItems()
        {
            if (!CreateCalibrationPropertiesOnCas)
                yield break;

            yield return Boolean(CasPropertyItemIds.FlatGainEnabled, false);
            yield return Boolean(CasPropertyItemIds.FlatMolEnabled, false);
            yield return Offsets(CasPropertyItemIds.FlatGainOffsets_dB);
            yield return Numeric(CasPropertyItemIds.FlatGainReferenceFrequency_Hz, 1000);
            yield return Offsets(CasPropertyItemIds.FlatMolOffsets_dB);
            yield return Numeric(CasPropertyItemIds.FlatMolReferenceFrequency_Hz, 1000);
        }

        private static ChoicePropertyItem Boolean(string id, bool defaultValue)
        {
            return StandardPropertyItemFactories.CreateBooleanItem(id, defaultValue);
        }

        private PointsPropertyItem Offsets(string identifier)
        {
            return new PointsPropertyItem(identifier, CreateFlatOffsetPoints());
        }

        /// <summary>
        /// Offsets are keyed by FFT bin centre frequencies rather than the audiological target
        /// frequencies, and each offset starts at 0 dB.
        /// </summary>
        private IEnumerable<Point2D> CreateFlatOffsetPoints()
        {
            return FftBins.GetBinCentreFrequenciesHz().Select(f => new Point2D(f, 0));
        }

        private IEnumerable<PropertyItem> CreateMinGainsPropertyItems()
        {
            if (!HasMinGains)
                yield break;

            yield return Boolean(CasPropertyItemIds.MinGainEnabled, false);
            yield return Targets(CasPropertyItemIds.MinGains_dB, 6);
        }

        private IEnumerable<PropertyItem> CreateWapPropertyItems()
        {
            if (!HasWap)
                yield break;

            yield return Boolean(CasPropertyItemIds.AdaptiveEnabled, false);
            yield return Numeric(CasPropertyItemIds.AdaptionTime_s, 7);
            yield return Targets(CasPropertyItemIds.AudibilityTargetDeltas_dB, 0);
            yield return Targets(CasPropertyItemIds.ComfortTargetDeltas_dB, 0);
            yield return Targets(CasPropertyItemIds.MaximumGainDeltas_dB, 0);
            yield return Targets(CasPropertyItemIds.MaximumOutputLimitDeltas_dB, 0);
            yield return Numeric(CasPropertyItemIds.SnrThreshold_dB, 0);

            // This is only reached when HasWap is true, so HasWapNoiseLevelThresholds has no
            // effect on its own.
            if (HasWapNoiseLevelThresholds)
                yield return new PointsPropertyItem(CasPropertyItemIds.WapNoiseLevelThresholdsByChannelEndFrequencyHz_dBSPL, CreateDefaultWapNoiseLevelThresholdsByEndFreqs());
        }

        /// <summary>
        /// The default thresholds are written for a 16000 Hz, 64-bin layout and are converted onto
        /// this factory's bins, so the stored points follow the actual bin layout.
        /// </summary>
        private IEnumerable<Point2D> CreateDefaultWapNoiseLevelThresholdsByEndFreqs()
        {
            var wapNoiseLevelThresholdsFor64Channels = new[]
            {
                36M, 36M, 36M, 35M, 31M, 30M, 28M, 25M, 24M, 21M,
                16M, 16M, 16M, 15M, 15M, 15M, 15M, 15M, 15M, 15M, 15M,
                14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M,
                14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M,
                14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M,
                14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M, 14M,
                14M, 14M, 14M
            };

            // These source end frequencies are paired by position with the table values in the
            // remap call below.
            var respectiveSourceBinEndFrequenciesHz = new FftBins(16000M, 64).GetBinEndFrequenciesHz();
            var targetBinEndFrequenciesHz = FftBins.GetBinEndFrequenciesHz();

            // ChannelRemapper maps the source curve onto the target end frequencies. Each remapped
            // value is rounded with CommonMath.StandardRound and cast back to decimal.
            var wapNoiseLevelThresholdsRemapped = ChannelRemapper
                .RemapDecibelPowersForEndFrequencies(respectiveSourceBinEndFrequenciesHz.ZipToPointsWith(wapNoiseLevelThresholdsFor64Channels), targetBinEndFrequenciesHz)
                .Select(t => (decimal)CommonMath.StandardRound(t));

            // Pairs each rounded threshold with the target bin end frequency at the same position,
            // which gives the x values of the stored points.
            return targetBinEndFrequenciesHz.ZipToPointsWith(wapNoiseLevelThresholdsRemapped);
        }

        private IEnumerable<PropertyItem> CreateLoudDetectPropertyItems()
        {
            if (!HasLoudDetect)
                yield break;

            yield return Boolean(CasPropertyItemIds.LoudDetectEnabled, false);
            yield return Numeric(CasPropertyItemIds.LoudDetectThresholdPercentOfChannels, 25);
            yield return Numeric(CasPropertyItemIds.LoudDetectSlewDown_dB_per_s, DefaultLoudDetectSlewDown);
            yield return Numeric(CasPropertyItemIds.LoudDetectSlewUp_dB_per_s, DefaultLoudDetectSlewUp);
        }

        private IEnumerable<PropertyItem> CreateChannelsPropertyItems()
        {
            if (!HasChannels)
                yield break;

            // Uses the same bin count as the number of channel groups built next.
            yield return Numeric(CasPropertyItemIds.NumberOfActiveChannels, DefaultNumberOfActiveChannels);
            yield return CreateChannelsItem();
        }

        private PropertyGroup CreateChannelsItem()
        {
            // Builds one group per bin index, from 0 to NumberOfBins - 1. A bin count of zero
            // gives an empty Channels group, and a negative count makes Enumerable.Range throw
            // ArgumentOutOfRangeException.
            var channelItems = Enumerable.Range(0, MaxNumberOfActiveChannels).Select(CreateChannel).Cast<PropertyItem>().ToList();
            return new PropertyGroup(CasPropertyItemIds.Channels, channelItems);
        }

        private static PropertyGroup CreateChannel(int channelIndex)
        {
            // The group id is the index formatted with the invariant culture, such as "0" or "1",
            // so it does not depend on the machine's regional settings.
            return new PropertyGroup(channelIndex.ToString(CultureInfo.InvariantCulture), CreatePropertyItemsForChannel(channelIndex));
        }

        private static IEnumerable<PropertyItem> CreatePropertyItemsForChannel(int channelIndex)
        {
            // By default each channel starts at the bin with its own index, so channel 5 starts at
            // bin 5.
            var startBinOfChannel = channelIndex;
            yield return Numeric(CasPropertyItemIds.StartBin, startBinOfChannel);
        }
    }
}
