/*
 * Describes what a CAS firmware module supports, one subclass per known module number plus a null
 * variant. KnownSupportInfoImplementations maps a module number to a constructor. Each constructor
 * checks that the module's number matches its own and throws if not. The capability flags are
 * derived from the module's variant bits and version, or are fixed for Amplifier3. The null
 * variant reports no supported version and throws from every other member, so callers should check
 * IsAnyVersionSupported first.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    internal abstract class EzairoCasSupportInfo
    {
        public abstract bool IsAnyVersionSupported { get; }
        public abstract bool IsMinGainsSupported { get; }
        public abstract bool IsWapSupported { get; }
        public abstract bool IsChannelsSupported { get; }
        public abstract bool IsSnrEstimationSupported { get; }

        public abstract bool ShouldOverrideWapNoiseThresholdChannels { get; }
        public abstract int RecordId { get; }

        public abstract string ExpectedModuleName { get; }

        public abstract int BaseCommandNumber { get; }

        protected EzairoCasSupportInfo(FirmwareModuleInfo casModuleInfo)
        {
            if (casModuleInfo == null)
            {
                throw new ArgumentNullException("casModuleInfo");
            }

            CasModuleInfo = casModuleInfo;
            // ModuleNumber is read here so that subclass constructors can compare it against their
            // expected number as soon as the base constructor returns.
            ModuleNumber = casModuleInfo?.ModuleIdentifier.ModuleNumber ?? -1;
        }

        /// <summary>
        /// Reached only by the nested NullCasSupportInfo through its implicit constructor. It
        /// leaves CasModuleInfo null and ModuleNumber 0.
        /// </summary>
        private EzairoCasSupportInfo() { }

        protected FirmwareModuleInfo CasModuleInfo { get; }

        public int ModuleNumber { get; }

        public static EzairoCasSupportInfo NullSupportInfo { get; } = new NullCasSupportInfo();

        /// <summary>
        /// Keyed by each subclass's ExpectedModuleNumber: 0b010 (2) for Adro and 0b1000_00000011
        /// (0x803) for Amplifier3. A lookup yields a factory that still validates the module it
        /// receives.
        /// </summary>
        public static Dictionary<int, Func<FirmwareModuleInfo, EzairoCasSupportInfo>>
            KnownSupportInfoImplementations
        {
            get;
        } = new Dictionary<int, Func<FirmwareModuleInfo, EzairoCasSupportInfo>>
        {
            {AdroSupportInfo.ExpectedModuleNumber, m => new AdroSupportInfo(m)},
            {Amplifier3SupportInfo.ExpectedModuleNumber, m => new Amplifier3SupportInfo(m)}
        };

        private class AdroSupportInfo : EzairoCasSupportInfo
        {
            public AdroSupportInfo(FirmwareModuleInfo casModuleInfo) : base(casModuleInfo)
            {
                // This guards against a module being passed to the wrong constructor; the message
                // formats the number as three hex digits, so module 2 prints as 0x002.
                if (ModuleNumber != ExpectedModuleNumber)
                {
                    throw new InvalidOperationException(
                        $"AdroSupportInfo was initialised with an unexpected firmware module (number 0x{ModuleNumber:X3})");
                }
            }

            public static int ExpectedModuleNumber => 0b010;

            /// <summary>
            /// Requires a variant from 0 to 3 together with one of the three version checks below;
            /// a variant of 4 is rejected even at a listed version.
            /// </summary>
            public override bool IsAnyVersionSupported => CasModuleInfo != null && CasModuleInfo.ModuleIdentifier.Variant >= 000
                                                          && CasModuleInfo.ModuleIdentifier.Variant <= 0b11
                                                          && (IsVersion111 || IsVersion132 || IsVersion142);

            /// <summary>
            /// Bit 0 of the variant turns on min gains, and bit 1 turns on WAP and channels
            /// together; for example, variant 3 enables both, while variant 2 enables only WAP and
            /// channels.
            /// </summary>
            public override bool IsMinGainsSupported => CasModuleInfo != null && CommonMath.BitsAreSet(CasModuleInfo.ModuleIdentifier.Variant, 0b0001);

            private bool HasWapAndChannels =>
                CasModuleInfo != null && CommonMath.BitsAreSet(CasModuleInfo.ModuleIdentifier.Variant, 0b0010);

            public override bool IsChannelsSupported => HasWapAndChannels;

            public override bool IsWapSupported => HasWapAndChannels;

            public override bool ShouldOverrideWapNoiseThresholdChannels => CasModuleInfo != null && IsVersion132;

            public override bool IsSnrEstimationSupported => IsVersion142;

            /// <summary>
            /// No null check is needed here, because the base constructor has already thrown on a
            /// null module.
            /// </summary>
            private bool IsVersion111 => CasModuleInfo.ModuleVersion.IsWithin(1, 1);

            private bool IsVersion132 => CasModuleInfo.ModuleVersion.IsWithin(3, 2);

            private bool IsVersion142 => CasModuleInfo.ModuleVersion.IsWithin(4, 2);
            public override int RecordId => 1;

            public override string ExpectedModuleName => CasPropertyItemIds.AdroModule;
            /// <summary>
            /// A base of 0 means the factory's shifted base is also 0, so the command ids are used
            /// unchanged, such as 0x800002 for Mol.
            /// </summary>
            public override int BaseCommandNumber => 0x0;
        }

        private class Amplifier3SupportInfo : EzairoCasSupportInfo
        {
            public Amplifier3SupportInfo(FirmwareModuleInfo casModuleInfo) : base(casModuleInfo)
            {
                if (ModuleNumber != ExpectedModuleNumber)
                {
                    throw new InvalidOperationException(
                        $"{nameof(Amplifier3SupportInfo)} was initialised with an unexpected firmware module (number 0x{ModuleNumber:X3})");
                }
            }
            /// <summary>
            /// Shifted by 4, this gives 0x830, which puts the command ids at offsets such as
            /// 0x800832 for Mol.
            /// </summary>
            public override int BaseCommandNumber => 0x83;

            public override string ExpectedModuleName => CasPropertyItemIds.Amplifier3Module;

            public static int ExpectedModuleNumber => 0b1000_00000011;

            /// <summary>
            /// Only variant 0 counts as supported; the feature flags below are fixed to true no
            /// matter what the variant or version is.
            /// </summary>
            public override bool IsAnyVersionSupported
                => CasModuleInfo?.ModuleIdentifier.Variant == 0;

            public override bool IsChannelsSupported => true;

            public override bool IsMinGainsSupported => true;

            public override bool IsSnrEstimationSupported => true;

            public override bool IsWapSupported => true;

            public override int RecordId => 1;

            public override bool ShouldOverrideWapNoiseThresholdChannels => true;
        }

        /// <summary>
        /// Returned as the shared NullSupportInfo. IsAnyVersionSupported is the only member that
        /// returns a value, and every other override throws NotSupportedException.
        /// </summary>
        private class NullCasSupportInfo : EzairoCasSupportInfo
        {
            public override bool IsAnyVersionSupported => false;

            public override bool IsChannelsSupported => throw new NotSupportedException();

            public override bool IsMinGainsSupported => throw new NotSupportedException();

            public override bool IsSnrEstimationSupported => throw new NotSupportedException();

            public override bool IsWapSupported => throw new NotSupportedException();

            public override bool ShouldOverrideWapNoiseThresholdChannels => throw new NotSupportedException();

            public override int RecordId => throw new NotSupportedException();

            public override string ExpectedModuleName => throw new NotSupportedException();

            public override int BaseCommandNumber => throw new NotSupportedException();
        }
    }
}
