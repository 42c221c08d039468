/*
 * Works out the FFT bin count from the variant field of the firmware's module infos. Module 2
 * takes precedence. Module 12 is used only if module 2 is absent. If neither is present, or the
 * code in the variant is unsupported, an InvalidOperationException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineNumFftBinsCalculator
    {
        public WolverineNumFftBinsCalculator(IEnumerable<FirmwareModuleInfo> moduleInfos)
        {
            ModuleInfos = moduleInfos;
        }

        private IEnumerable<FirmwareModuleInfo> ModuleInfos { get; set; }

        public int GetNumFftBins()
        {
            FirmwareModuleInfo adroModuleInfoIfExists = GetFirmwareModuleInfoIfExistsFor(2);
            if (adroModuleInfoIfExists != null)
            {
                return GetNumFftBinsFromAdroModuleInfo(adroModuleInfoIfExists);
            }

            FirmwareModuleInfo wdrcModuleInfoIfExists = GetFirmwareModuleInfoIfExistsFor(12);
            if (wdrcModuleInfoIfExists != null)
            {
                return GetNumFftBinsFromWdrcModuleInfo(wdrcModuleInfoIfExists);
            }
            throw new InvalidOperationException(
                "Cannot get number of fft bins. Did not encounter any ModuleInfo " +
                "which is known to define the number of fft bins");
        }

        private FirmwareModuleInfo GetFirmwareModuleInfoIfExistsFor(int moduleNumber)
        {
            // Only the first module info with the given number is used.
            return ModuleInfos.FirstOrDefault(x => x.ModuleIdentifier.ModuleNumber == moduleNumber);
        }

        private static int GetNumFftBinsFromAdroModuleInfo(FirmwareModuleInfo adroModuleInfo)
        {
            // Only the low three bits are read, and bit 2 does not change the result. Example:
            // variant 6 gives 32 bins. Codes 0 and 4 throw.
            int nFFTCode = (adroModuleInfo.ModuleIdentifier.Variant & 0b111);
            switch (nFFTCode)
            {
                case 1:
                case 5:
                    return 16;
                case 2:
                case 6:
                    return 32;
                case 3:
                case 7:
                    return 64;
            }
            throw new InvalidOperationException(
                "Cannot get num fft bins from ADRO ModuleInfo. Fft bins code '" +
                nFFTCode + "' unsupported");
        }

        private static int GetNumFftBinsFromWdrcModuleInfo(FirmwareModuleInfo wdrcModuleInfo)
        {
            // Only the low two bits are read. Code 3 throws.
            int maskingReliefCode = (wdrcModuleInfo.ModuleIdentifier.Variant & 0b11);
            switch (maskingReliefCode)
            {
                case 0:
                    return 16;
                case 1:
                    return 32;
                case 2:
                    return 64;
            }
            throw new InvalidOperationException(
                "Cannot get num fft bins from WDRC ModuleInfo. Fft bins code '" +
                maskingReliefCode + "' unsupported");
        }
    }
}
