/*
 * Turns every property in the calibration group into a calibration item, encodes the items with
 * EzairoCalibrationTableFormatter.Encode, and writes the resulting words from position 0 through
 * the common calibration block reader/writer. Each property is matched to a descriptor by its
 * identifier and converted through a DataType-keyed table. Evenly spaced point lists become a
 * spacing followed by scaled amplitudes, and numbers become one scaled, truncated integer. The
 * encoded size is checked against MaxNumCalBlocks before anything is written.
 * GetCalItemFromPropertyItem is protected so derived actions can reuse the conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.Calibration
{
    /// <summary>
    /// An action to write Calibration to an Ezairo program.
    /// Currently only supports EvenlySpacedPointsPropertyItem and NumberPropertyItem PropertyItems.
    /// </summary>
    internal class EzairoWriteCalibrationAction : EulearAction
    {
        /// <summary>
        /// Constructs an <see cref="EzairoWriteCalibrationAction"/> given the number of blocks required to write
        /// and calibration property item descriptors from which previous values will be encoded.
        /// </summary>
        /// <param name="maxNumCalBlocks">The maximum number of blocks that can be written</param>
        /// <param name="calibrationPropertyItemDescriptors">Descriptors of all calibration PropertyItems that can be encoded</param>
        public EzairoWriteCalibrationAction(int maxNumCalBlocks, IEnumerable<CalibrationScheme2PropertyItemDescriptor> calibrationPropertyItemDescriptors)
        {
            MaxNumCalBlocks = maxNumCalBlocks;
            CalibrationPropertyItemDescriptors = calibrationPropertyItemDescriptors;
        }

        public int MaxNumCalBlocks { get; private set; }
        public IEnumerable<CalibrationScheme2PropertyItemDescriptor> CalibrationPropertyItemDescriptors { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Words are generated and size-checked before the writer is created, so an oversized
            // or unconvertible table fails without any write.
            var submitWords = GenerateSubmitWords(eulearActionParams);
            EzairoCalibrationCommon.CreateBlockReaderWriter(eulearActionParams).Write(0, submitWords);
            return EulearAction.EmptyActionResult;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.Framework.WriteCalibrationActionIds.Action);
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <inheritdoc />
        public override bool IsPublic()
        {
            return true;
        }

        private IEnumerable<long> GenerateSubmitWords(EulearActionParams eulearActionParams)
        {
            var calibrationGroup = eulearActionParams.GetCalibrationPropertyGroup();
            // Select is lazy, so conversion errors surface inside Encode. Any property without a
            // descriptor or converter aborts the whole write.
            var calibrationScheme2Items = calibrationGroup.Select(GetCalItemFromPropertyItem);

            var buffer = EzairoCalibrationTableFormatter.Encode(calibrationScheme2Items).ToArray();
            // The word count is converted to blocks so it can be compared with MaxNumCalBlocks.
            // Exceeding the limit throws and nothing is written.
            var numberOfBlocksRequired = EzairoCommonMethods.CalcNumberOfBlocksNeededForNumberOfWords(buffer.Length);
            if (numberOfBlocksRequired > MaxNumCalBlocks)
            {
                throw new InvalidOperationException(String.Format("Could not Write Calibration. Calibration data requires {0} blocks, exceeding maximum of {1}", numberOfBlocksRequired, MaxNumCalBlocks));
            }
            return buffer;
        }

        /// <summary>
        /// Given a calibration PropertyItem, deduces its format from <see cref="CalibrationPropertyItemDescriptors"/> and converts it. 
        /// </summary>
        protected CalibrationScheme2Item GetCalItemFromPropertyItem(PropertyItem calProperty)
        {
            // The first descriptor whose PropertyItemId equals the property's Identifier is used,
            // so duplicate IDs in the descriptor list resolve to the earliest one.
            var descriptor = CalibrationPropertyItemDescriptors.FirstOrDefault(x => x.PropertyItemId.Equals(calProperty.Identifier));
            if (descriptor == null)
            {
                throw new InvalidOperationException(String.Format("Could not Write Calibration. No Matching CalibrationId for Calibration Property '{0}'", calProperty.Identifier));
            }
            if (!PropertyToCalItemConverters.ContainsKey(descriptor.DataType))
            {
                throw new InvalidOperationException(String.Format("Could not Write Calibration. No PropertyItem converter for DataType '{0}' used by {1}", descriptor.DataType, calProperty.Identifier));
            }
            return PropertyToCalItemConverters[descriptor.DataType](calProperty, descriptor);
        }

        private static bool AreAllEvenlySpaced(PointCollection pointCollection)
        {
            var spacings = new List<decimal>();
            // Collects the X difference between each pair of neighbouring points: with points at
            // 0, 250 and 500 both spacings are 250, and the result is true. At least two points
            // are needed because spacings[0] is read, and the caller checks this first.
            for (var i = 1; i < pointCollection.Count; i++)
            {
                spacings.Add(pointCollection[i].X - pointCollection[i - 1].X);
            }
            var firstSpacing = spacings[0];
            return spacings.All(x => x == firstSpacing);
        }

        private static CalibrationScheme2Item CreateCalibrationScheme2Item(CalibrationScheme2PropertyItemDescriptor descriptor, IEnumerable<decimal> values)
        {
            return new CalibrationScheme2Item(descriptor.CalibrationId, descriptor.FormatSpecifier, values);
        }

        private static CalibrationScheme2Item PointsPropertyItemToEvenlySpacedCalItem(PropertyItem calProperty, CalibrationScheme2PropertyItemDescriptor descriptor)
        {
            var firstItem = new List<decimal>();
            var pointCollection = calProperty.AsPoints().Value;
            // Checks run in this order: at least two points, then a first X of 0, then equal
            // spacing. The first failure throws.
            if (pointCollection.Count < 2)
            {
                throw new InvalidOperationException(String.Format("Could not Write Calibration. At least 2 Points are needed for Calibration Property '{0}'", calProperty.Identifier));
            }
            if (pointCollection[0].X != Decimal.Zero)
            {
                throw new InvalidOperationException(String.Format("Could not Write Calibration. Frequency of first Point for Calibration Property '{0}' must be 0", calProperty.Identifier));
            }
            if (!AreAllEvenlySpaced(pointCollection))
            {
                throw new InvalidOperationException(String.Format("Could not Write Calibration. Calibration Property '{0}' does not contain evenly spaced frequencies", calProperty.Identifier));
            }
            // The output is the spacing followed by every Y times the multiplier, which the
            // reader's setter reverses. Points (0, 1) and (250, 2) with a multiplier of 10 give
            // 250, 10, 20. The spacing itself is not scaled.
            var spacing = pointCollection[1].X - pointCollection[0].X;
            var values = pointCollection.Select(p => p.Y * descriptor.PropertyItemToCalValuesMultiplier);

            firstItem.Add(spacing);
            firstItem.AddRange(values);

            return CreateCalibrationScheme2Item(descriptor, firstItem);
        }

        private static CalibrationScheme2Item NumericPropertyItemTo16BitValueCalItem(PropertyItem calProperty, CalibrationScheme2PropertyItemDescriptor descriptor)
        {
            // The cast truncates toward zero: 1.239 with a multiplier of 100 gives 123.9, stored
            // as 123. A product outside the int range throws OverflowException.
            var itemAsInt = (int)(calProperty.GetDecimal() * descriptor.PropertyItemToCalValuesMultiplier);
            var values = new[] { (decimal)itemAsInt };
            return CreateCalibrationScheme2Item(descriptor, values);
        }

        /// <summary>
        /// Keyed by format-specifier constants and looked up with the descriptor's DataType.
        /// GetCalItemFromPropertyItem checks that the key exists before calling.
        /// </summary>
        readonly static Dictionary<int, Func<PropertyItem, CalibrationScheme2PropertyItemDescriptor, CalibrationScheme2Item>> PropertyToCalItemConverters = new Dictionary<int, Func<PropertyItem, CalibrationScheme2PropertyItemDescriptor, CalibrationScheme2Item>>
        {
            { EzairoCalibrationTableFormatter.FormatSpecifierEvenlySpacedPoints , PointsPropertyItemToEvenlySpacedCalItem },
            { EzairoCalibrationTableFormatter.FormatSpecifier16BitValue, NumericPropertyItemTo16BitValueCalItem },
        };
    }
}
