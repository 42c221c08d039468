/*
 * Mutable builder for FirmwareInfo. Callers add module infos and set the counts one at a time.
 * CreateFirmwareInfo then passes all current values to the FirmwareInfo constructor.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    class MutableFirmwareInfo
    {
        /// <summary>
        /// Exposed only as ICollection, so callers can add or remove modules but cannot replace the
        /// list itself.
        /// </summary>
        private readonly List<FirmwareModuleInfo> moduleInfos = new List<FirmwareModuleInfo>();

        public ICollection<FirmwareModuleInfo> ModuleInfos
        {
            get { return moduleInfos; }
        }

        public int FirmwareVersion { get; set; }

        public int ManufacturerId { get; set; }

        public int NumPrograms { get; set; }

        public int SampleRate { get; set; }

        public int NumFftBins { get; set; }

        public int LoggingPeriodMinutes { get; set; }

        public int NumMdaBlocks { get; set; }

        public int NumFittingTableBlocks { get; set; }

        public int NumCalBlocks { get; set; }

        public IList<int> TimeDomainFilterBankDefinition { get; set; }

        public FirmwareInfo CreateFirmwareInfo()
        {
            // The live module list is passed in. TimeDomainFilterBankDefinition is still null if
            // it was never set.
            return new FirmwareInfo(ModuleInfos, FirmwareVersion, ManufacturerId, NumPrograms, SampleRate, NumFftBins, LoggingPeriodMinutes, NumMdaBlocks, NumFittingTableBlocks, NumCalBlocks, TimeDomainFilterBankDefinition);
        }
    }
}
