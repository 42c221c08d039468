/*
 * Holds a firmware description: module infos keyed by module number, counts, the sample rate and
 * an optional time-domain filter bank given as frequency boundaries. Callers look modules up by
 * number and variant, build FftBins from the sample rate and bin count, and map a frequency to a
 * filter bank channel.
 */
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
    internal class FirmwareInfo
    {
        public FirmwareInfo(IEnumerable<FirmwareModuleInfo> moduleInfos, int firmwareVersion, int manufacturerId, int numPrograms, int sampleRateHz, int numFftBins, int loggingPeriodMinutes, int numMdaBlocks, int numFittingTableBlocks, int numCalBlocks)
            : this(moduleInfos, firmwareVersion, manufacturerId, numPrograms, sampleRateHz, numFftBins, loggingPeriodMinutes, numMdaBlocks, numFittingTableBlocks, numCalBlocks, null)
        {
        }

        public FirmwareInfo(IEnumerable<FirmwareModuleInfo> moduleInfos, int firmwareVersion, int manufacturerId, int numPrograms, int sampleRateHz, int numFftBins, int loggingPeriodMinutes, int numMdaBlocks, int numFittingTableBlocks, int numCalBlocks, IList<int> timeDomainFilterBankDefinition)
        {
            // ToDictionary throws ArgumentNullException for a null sequence, and ArgumentException
            // when two modules share a module number.
            ModuleInfoDictionary = moduleInfos.ToDictionary(x => x.ModuleIdentifier.ModuleNumber);
            FirmwareVersion = firmwareVersion;
            ManufacturerId = manufacturerId;
            NumPrograms = numPrograms;
            SampleRateHz = sampleRateHz;
            NumberOfFftBins = numFftBins;
            LoggingPeriodMinutes = loggingPeriodMinutes;
            NumMdaBlocks = numMdaBlocks;
            NumFittingTableBlocks = numFittingTableBlocks;
            NumCalBlocks = numCalBlocks;
            // ReadOnlyCollection wraps the caller's list rather than copying it, so later changes
            // to that list show through. Null means the firmware has no filter bank.
            TimeDomainFilterBankDefinition = timeDomainFilterBankDefinition == null ? null : new ReadOnlyCollection<int>(timeDomainFilterBankDefinition);
        }

        public Dictionary<int, FirmwareModuleInfo> ModuleInfoDictionary { get; private set; }

        public int FirmwareVersion { get; private set; }

        public int ManufacturerId { get; private set; }

        public int NumPrograms { get; private set; }

        public int SampleRateHz { get; private set; }

        public int NumberOfFftBins { get; private set; }

        public int LoggingPeriodMinutes { get; private set; }

        public int NumMdaBlocks { get; private set; }

        public int NumFittingTableBlocks { get; private set; }

        public int NumCalBlocks { get; private set; }

        /// <summary>
        /// Returns null both when the module number is absent and when it is present with a
        /// different variant.
        /// </summary>
        public FirmwareModuleInfo GetModuleInfoIfExistsFor(int moduleNumber, int variant)
        {
            var programInfo = GetModuleInfoIfExistsFor(moduleNumber);

            if (programInfo != null && programInfo.ModuleIdentifier.Variant != variant)
            {
                programInfo = null;
            }

            return programInfo;
        }

        public FirmwareModuleInfo GetModuleInfoIfExistsFor(int moduleNumber)
        {
            if (ModuleInfoDictionary.ContainsKey(moduleNumber))
            {
                return ModuleInfoDictionary[moduleNumber];
            }

            return null;
        }

        public FftBins CreateFftBins()
        {
            return new FftBins(SampleRateHz, NumberOfFftBins);
        }

        public IReadOnlyList<int> TimeDomainFilterBankDefinition { get; }

        public int TimeDomainFilterBankChannelCount
        {
            get
            {
                if (this.TimeDomainFilterBankDefinition != null)
                {
                    // N boundaries split the range into N+1 channels, so {500, 1000} gives 3.
                    return (this.TimeDomainFilterBankDefinition.Count()) + 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int GetTimeDomainFilterBankChannelIndexForFrequency(int frequency)
        {
            if (this.TimeDomainFilterBankDefinition == null)
            {
                throw new InvalidOperationException("No time domain filter bank is available in this firmware");
            }
            if (frequency < 0)
            {
                throw new ArgumentException("Frequency must be a positive integer");
            }
            // Counts the boundaries below the frequency, which assumes the boundaries ascend. With
            // {500, 1000}, 400 and 500 give 0, 750 gives 1, and 2000 gives 2. A frequency of 0 is
            // accepted.
            return this.TimeDomainFilterBankDefinition.TakeWhile(f => f < frequency).Count();
        }

    }
}
