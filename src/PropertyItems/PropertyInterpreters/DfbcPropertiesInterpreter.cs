/*
 * Exposes settings of the DFBC or FBC module found in a program property group, looking first
 * under the DFBC module id and falling back to the FBC module id. Whichever group is found is read
 * with the DFBC item ids for the enabled flag, the mode and the two adaptation exponents, and
 * IsFbc records which module was found. Bulk delay comes instead from an optional calibration
 * group, through one of two nested wrappers chosen by calibration scheme, because each scheme
 * stores it as a different item type. Without a calibration group the bulk delay accessors throw.
 */
using System;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters
{
    internal class DfbcPropertiesInterpreter
    {
        internal DfbcPropertiesInterpreter(PropertyGroup programPropertyGroup, PropertyGroup calibrationPropertyGroup = null,
                                            CalibrationScheme calibrationScheme = CalibrationScheme.Scheme1)
        {
            // Choose between FBC & DFBC programPropertyGroup value
            PropertyItem dfbcPropertyGroup = programPropertyGroup[PropertyItemIds.DFBC.DfbcPropertyItemIds.DfbcModule];
            if (dfbcPropertyGroup.IsNull())
            {
                dfbcPropertyGroup = programPropertyGroup[PropertyItemIds.FBC.FbcPropertyItemIds.FbcModule];
            }
            // True when the group found carries the FBC module identifier.
            IsFbc = dfbcPropertyGroup.Identifier == PropertyItemIds.FBC.FbcPropertyItemIds.FbcModule;
            // The FBC group is read with the DFBC ids too, so both module kinds must use the same
            // child identifiers for these items.
            EnabledPropertyItem = dfbcPropertyGroup[PropertyItemIds.DFBC.DfbcPropertyItemIds.Enabled];
            ModePropertyItem = dfbcPropertyGroup[PropertyItemIds.DFBC.DfbcPropertyItemIds.Mode];
            FastModeAdaptationItem = dfbcPropertyGroup[PropertyItemIds.DFBC.DfbcPropertyItemIds.FastModeAdaptationExponentLimit];
            SlowModeAdaptationItem = dfbcPropertyGroup[PropertyItemIds.DFBC.DfbcPropertyItemIds.SlowModeAdaptationExponent];

            // Bulk Delay comes from calibration and can vary by scheme
            if (calibrationPropertyGroup != null)
            {
                // Scheme1 selects the collection wrapper; every other scheme value falls through
                // to the Scheme2 wrapper over a single numeric item.
                switch (calibrationScheme)
                {
                    case CalibrationScheme.Scheme1:
                        WrappedBulkDelayPropertyItem = new BulkDelayPropertyItemWrapperScheme1(
                                                                                calibrationPropertyGroup);
                        break;
                    default:
                        WrappedBulkDelayPropertyItem = new BulkDelayPropertyItemWrapperScheme2(
                                                                                calibrationPropertyGroup);
                        break;
                }
            }

        }

        private PropertyItem EnabledPropertyItem { get; set; }
        private PropertyItem ModePropertyItem { get; set; }
        private PropertyItem FastModeAdaptationItem { get; set; }
        internal decimal FastModeSpeedExponent
        {
            // Unlike GetFastAndSlowSpeedExponents, these accessors do not check that the item
            // exists.
            get { return FastModeAdaptationItem.GetDecimal(); }
            set { FastModeAdaptationItem.SetDecimal(value); }
        }
        private PropertyItem SlowModeAdaptationItem { get; set; }
        internal decimal SlowModeSpeedExponent
        {
            get { return SlowModeAdaptationItem.GetDecimal(); }
            set { SlowModeAdaptationItem.SetDecimal(value); }
        }

        internal Tuple<decimal, decimal> GetFastAndSlowSpeedExponents()
        {
            // Returns null rather than a pair when either exponent item is absent, so a module
            // without them is distinguishable from one holding zero values.
            if (FastModeAdaptationItem.IsNull() || SlowModeAdaptationItem.IsNull())
            {
                return null;
            }
            return Tuple.Create(FastModeSpeedExponent, SlowModeSpeedExponent);
        }

        // CalibrationProperyGroup.Id == 9 used to hold BulkDelay
        private BulkDelayPropertyItemWrapper WrappedBulkDelayPropertyItem { get; set; }

        #region BulkDelayPropertyItemWrapper Nested Classes

        private abstract class BulkDelayPropertyItemWrapper
        {
            public abstract int BulkDelay { get; set; }
        }

        private class BulkDelayPropertyItemWrapperScheme1 : BulkDelayPropertyItemWrapper
        {
            public BulkDelayPropertyItemWrapperScheme1(PropertyItem calibrationPropertyGroup) 
            {
                // The key is the enum member's name from ToString, and the bulk delay is the first
                // value of the numeric collection.
                PropertyItem = calibrationPropertyGroup[CalibrationIdsScheme1.CalibrationIdFbcBulkDelay.ToString()].AsNumericCollection();
            }

            private NumericCollectionPropertyItem PropertyItem { get; set; }

            public override int BulkDelay
            {
                get
                {
                    // The cast to int truncates any fractional part of the stored value; Scheme2
                    // does the same.
                    return (int) PropertyItem.Values[0];
                }
                set
                {
                    PropertyItem.Values[0] = value;
                }
            }
        }

        private class BulkDelayPropertyItemWrapperScheme2 : BulkDelayPropertyItemWrapper
        {
            public BulkDelayPropertyItemWrapperScheme2(PropertyItem calibrationPropertyGroup)
            {
                PropertyItem = calibrationPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.FbcBulkDelay_us]
                                     .AsNumeric();
            }

            private NumericPropertyItem PropertyItem { get; set; }

            public override int BulkDelay
            {
                get
                {
                    return (int)PropertyItem.Value;
                }
                set
                {
                    PropertyItem.Value = value;
                }
            }
        }
        #endregion

        #region Public properties + methods

        /// <summary>
        /// Set once in the constructor from the identifier of the module group that was found.
        /// </summary>
        public bool IsFbc { get; private set; }

        public bool Enabled 
        {
            // Enabled has no existence check, unlike Mode.
            get { return EnabledPropertyItem.AsBool(); }
            set { EnabledPropertyItem.SetBool(value); }
        }

        public DfbcModeChoice Mode 
        {
            // With no mode item, the getter returns null, while the setter and RotateModeBy below
            // silently do nothing.
            get { return ModePropertyItem.IsNull() ? null : (DfbcModeChoice) ModePropertyItem.AsChoice().Value; }
            set
            {
                if (ModePropertyItem.IsNotNull())
                {
                    ModePropertyItem.AsChoice().Value = value;
                }
            }
        }

        public void RotateModeBy(int delta) {
            if (ModePropertyItem.IsNotNull()) {
                ModePropertyItem.AsChoice().RotateBy(delta);
            }
        }

        public int BulkDelay
        {
            get
            {
                // Both accessors check first, so a missing calibration group gives a clear
                // InvalidOperationException instead of a null reference failure on the wrapper.
                ThrowIfBulkDelayCannotBeAccessed();
                return WrappedBulkDelayPropertyItem.BulkDelay;
            }
            set
            {
                ThrowIfBulkDelayCannotBeAccessed();
                WrappedBulkDelayPropertyItem.BulkDelay = value;
            }
        }

        private void ThrowIfBulkDelayCannotBeAccessed()
        {
            if (WrappedBulkDelayPropertyItem == null)
            {
                throw new InvalidOperationException("BulkDelay cannot be accessed as calibration group was not provided");
            }
        }

        #endregion

    }

}
