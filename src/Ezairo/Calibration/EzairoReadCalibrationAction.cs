/*
 * Reads the calibration table from the device, decodes it into calibration items, and copies each
 * item's values into the matching property of the calibration property group. ReadCalibration
 * takes the block count from the first word, reads the rest, and passes all words to
 * EzairoCalibrationTableFormatter.Decode. UpdateCalibrationPropertiesFromCalItems then resolves
 * each item's descriptor by calibration ID and applies a setter chosen by DataType. Items with no
 * property in the group are built fresh and collected. DoAction returns them, or throws listing
 * them unless the ReturnUnrecognisedCalibrationItems flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.Calibration
{
    /// <summary>
    /// An action to read Calibration from an Ezairo program. 
    /// The Ezairo program is expected to respond with calibration items corresponding to <see cref="CalibrationScheme2PropertyItemDescriptor"/>.
    /// </summary>
    internal class EzairoReadCalibrationAction : EulearAction
    {
        /// <summary>
        /// Keyed by calibration ID. It is used to interpret every decoded item, including IDs not
        /// listed in AvailableScheme2CalIds.
        /// </summary>
        private readonly IDictionary<int, CalibrationScheme2PropertyItemDescriptor> AllScheme2Descriptors;
        /// <summary>
        /// IDs exposed through CalibrationPropertyItemDescriptors; each one must be a key of
        /// AllScheme2Descriptors.
        /// </summary>
        private readonly IEnumerable<int> AvailableScheme2CalIds;

        /// <summary>
        /// Constructs an <see cref="EzairoReadCalibrationAction"/> with config that describes how to read the calibration.
        /// </summary>
        /// <param name="maxNumCalBlocks">The maximum numer of blocks that can be read.</param>
        /// <param name="allScheme2Descriptors">Defiitions of how to read every supported calibration item.</param>
        /// <param name="availableScheme2CalIds">The entires from <see cref="AllScheme2Descriptors"/> that are supported for reading.</param>
        public EzairoReadCalibrationAction(
            int maxNumCalBlocks,
            IDictionary<int, CalibrationScheme2PropertyItemDescriptor> allScheme2Descriptors,
            IEnumerable<int> availableScheme2CalIds)
        {
            MaxNumCalBlocks = maxNumCalBlocks;
            AllScheme2Descriptors = allScheme2Descriptors;
            AvailableScheme2CalIds = availableScheme2CalIds;
        }

        public int MaxNumCalBlocks { get; private set; }


        /// <summary>
        /// The calibration items that are defined and available to the action.
        /// </summary>
        public IEnumerable<CalibrationScheme2PropertyItemDescriptor> CalibrationPropertyItemDescriptors
        {
            get
            {
                // The lookup is lazy: each ID is resolved when the sequence is enumerated, and an
                // ID missing from the dictionary throws KeyNotFoundException at that point.
                return AvailableScheme2CalIds.Select(id => AllScheme2Descriptors[id]);
            }
        }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var calibrationScheme2Items = EzairoCalibrationTableFormatter.Decode(ReadCalibration(eulearActionParams));
            var calibrationPropertyItems = UpdateCalibrationPropertiesFromCalItems(eulearActionParams.GetCalibrationPropertyGroup(), calibrationScheme2Items);
            // An empty list means every item mapped to an existing property, so nothing is
            // reported. A null flag counts as false.
            if (calibrationPropertyItems.Any() && !eulearActionParams.PropertyToActOn[PropertyItemIds.Framework.ReadCalibrationActionIds.ReturnUnrecognisedCalibrationItems].AsBoolOrFalseIfNull())
            {
                var unrecognisedPropertyItemIdString = ReportUnavailablePropertyIds(calibrationPropertyItems);
                throw new InvalidOperationException("Could not read calibration. The following unsupported calibration item IDs were found: " + unrecognisedPropertyItemIdString);
            }
            return calibrationPropertyItems;
        }

        private static string ReportUnavailablePropertyIds(IList<PropertyItem> unavailableProperties)
        {
            // More than six items are cut to the first five plus an ellipsis, so seven items show
            // five. Six or fewer are all listed. Items are joined through their ToString.
            var overflow = unavailableProperties.Count > 6;
            string idString;
            var separator = ", ";
            if (overflow)
            {
                idString = string.Join(separator, unavailableProperties.Take(5)) + "…";
            }
            else
            {
                idString = string.Join(", ", unavailableProperties);
            }

            return idString;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(
                PropertyItemIds.Framework.ReadCalibrationActionIds.Action,
                new[]
                {
                    PropertyItems.PropertyItemFactories.StandardPropertyItemFactories.CreateBooleanItem(PropertyItemIds.Framework.ReadCalibrationActionIds.ReturnUnrecognisedCalibrationItems, false),
                });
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

        private IEnumerable<long> ReadCalibration(EulearActionParams eulearActionParams)
        {
            var readerWriter = EzairoCalibrationCommon.CreateBlockReaderWriter(eulearActionParams);
            var firstWord = readerWriter.Read(0, 1).ToArray();
            // Only the low 8 bits of the first word hold the block count. The whole first word is
            // still kept as the start of the data passed to Decode.
            var calBlockCount = (int)(firstWord[0] & 0xFF);
            if (calBlockCount > MaxNumCalBlocks)
            {
                throw new InvalidOperationException(String.Format("Invalid Calibration data. Block count of '{0}' exceeds maximum of {1}", calBlockCount, MaxNumCalBlocks));
            }

            var result = new List<long>();
            result.AddRange(firstWord);
            // Reads calBlockCount - 1 more starting at position 1, after the word already read.
            var readRest = readerWriter.Read(1, calBlockCount - 1);
            result.AddRange(readRest);
            return result;
        }

        private IList<PropertyItem> UpdateCalibrationPropertiesFromCalItems(PropertyGroup calibrationGroup, IEnumerable<CalibrationScheme2Item> calItems)
        {
            var unrecognisedPropertyItems = new List<PropertyItem>();
            foreach (var calItem in calItems)
            {
                // Throws for an unknown ID, a format mismatch or a missing setter, so one bad item
                // aborts the read. Items earlier in the sequence have already been applied by
                // then.
                var correspondingDescriptor = FindCalibrationItemDescriptorForCalId(calItem);
                var calibrationProperty = calibrationGroup[correspondingDescriptor.PropertyItemId];
                // When the group's property for this ID is null, a new item is created from the
                // DataType factory and collected. It is returned to the caller but not added to
                // the group.
                if (calibrationProperty.IsNull())
                {
                    Func<string, PropertyItem> factory;
                    if (!PropertyItemFactories.TryGetValue(correspondingDescriptor.DataType, out factory))
                    {
                        throw new InvalidOperationException(string.Format("Unable to read calibration: could not parse unrecognised calibration item {0} with format {1}", correspondingDescriptor.CalibrationId, correspondingDescriptor.FormatSpecifier));
                    }

                    calibrationProperty = factory(correspondingDescriptor.PropertyItemId);
                    unrecognisedPropertyItems.Add(calibrationProperty);
                }
                // Indexing cannot miss here, because FindCalibrationItemDescriptorForCalId already
                // checked that a setter exists for this DataType.
                PropertyItemSetters[correspondingDescriptor.DataType](calItem.Values, correspondingDescriptor, calibrationProperty);
            }

            return unrecognisedPropertyItems;
        }


        private CalibrationScheme2PropertyItemDescriptor FindCalibrationItemDescriptorForCalId(CalibrationScheme2Item calItem)
        {
            CalibrationScheme2PropertyItemDescriptor correspondingDescriptor;
            if (!AllScheme2Descriptors.TryGetValue(calItem.CalibrationId, out correspondingDescriptor))
            {
                throw new InvalidOperationException(string.Format("Could not read calibration: unrecognised CalibrationId '{0}' could not be interpreted", calItem.CalibrationId));
            }
            // The format in the data must match the descriptor exactly. An item stored in another
            // format is rejected, not converted.
            if (correspondingDescriptor.FormatSpecifier != calItem.FormatSpecifier)
            {
                throw new InvalidOperationException(String.Format("Could not Read Calibration. FormatSpecifier '{0}' does not match expected FormatSpecifier '{1}' for CalibrationId '{2}'", calItem.FormatSpecifier, correspondingDescriptor.FormatSpecifier, calItem.CalibrationId));
            }
            if (!PropertyItemSetters.ContainsKey(correspondingDescriptor.DataType))
            {
                throw new InvalidOperationException(String.Format("Could not Read Calibration. No PropertySetter for DataType '{0}'", correspondingDescriptor.DataType));
            }
            return correspondingDescriptor;
        }

        private static void SetPointsPropertyItemFromEvenlySpacedCalItemValues(IEnumerable<decimal> values, CalibrationScheme2PropertyItemDescriptor descriptor, PropertyItem calProperty)
        {
            // The first value is the frequency spacing and the rest are amplitudes. Point i gets X
            // = spacing * i and Y = amplitude / multiplier, so values 250, 10, 20 with a
            // multiplier of 10 give points (0, 1) and (250, 2). Existing points are cleared first.
            var firstFrequency = values.First();
            var amplitudes = values.Skip(1);

            var pointsPropertyItem = calProperty.AsPoints().Value;
            pointsPropertyItem.Clear();

            // A multiplier of zero makes this decimal division throw DivideByZeroException.
            var unitMultiplier = 1 / descriptor.PropertyItemToCalValuesMultiplier;

            var index = 0;
            foreach (var value in amplitudes)
            {
                pointsPropertyItem.Add(new Point2D(firstFrequency * index, value * unitMultiplier));
                index++;
            }
        }

        private static void SetNumericPropertyItemFrom16BitValueCalItemValues(IEnumerable<decimal> values, CalibrationScheme2PropertyItemDescriptor descriptor, PropertyItem calProperty)
        {
            // Only the first value is used. For a stored 300 and a multiplier of 100, the property
            // becomes 3.
            var value = values.First() / descriptor.PropertyItemToCalValuesMultiplier;
            calProperty.SetDecimal(value);
        }

        /// <summary>
        /// Keyed by the formatter's format-specifier constants but looked up with the descriptor's
        /// DataType. A DataType must therefore equal one of these constants to be readable.
        /// </summary>
        private static readonly Dictionary<int, Action<IEnumerable<decimal>, CalibrationScheme2PropertyItemDescriptor, PropertyItem>> PropertyItemSetters = new Dictionary<int, Action<IEnumerable<decimal>, CalibrationScheme2PropertyItemDescriptor, PropertyItem>>
        {
                { EzairoCalibrationTableFormatter.FormatSpecifierEvenlySpacedPoints, SetPointsPropertyItemFromEvenlySpacedCalItemValues },
                { EzairoCalibrationTableFormatter.FormatSpecifier16BitValue, SetNumericPropertyItemFrom16BitValueCalItemValues },
         };

        /// <summary>
        /// Builds an empty property of the right kind for an ID that has no property in the group.
        /// It uses the same keys as PropertyItemSetters.
        /// </summary>
        private static readonly Dictionary<int, Func<string, PropertyItem>> PropertyItemFactories = new Dictionary<int, Func<string, PropertyItem>>
        {
            { EzairoCalibrationTableFormatter.FormatSpecifierEvenlySpacedPoints, s => new PointsPropertyItem(s, Enumerable.Empty<Point2D>()) },
            { EzairoCalibrationTableFormatter.FormatSpecifier16BitValue, s => new NumericPropertyItem(s) },
        };
    }
}
