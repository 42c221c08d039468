using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

namespace DORRAVEL.Eulear.PropertyItems
{
    /// <summary>
    /// A property item that holds its value as text together with its full dotted identifier, so it
    /// can be compared, sent and written back.
    /// </summary>
    public sealed class SerialisedPropertyItem : PropertyItem, IEquatable<SerialisedPropertyItem>
    {
        public SerialisedPropertyItem(string qualifiedIdentifier, string serialisedValue)
            :base(qualifiedIdentifier.Split('.').Last())
        {
            QualifiedIdentifier = qualifiedIdentifier;
            SerialisedValue = serialisedValue;
        }
        /// <summary>
        ///     The fully-qualified identifier of the property represented by this item,
        ///     with individual segments separated by '.' characters.
        /// </summary>
        public string QualifiedIdentifier { get; }
        /// <summary>
        ///     The string representation of the value contained by this item
        /// </summary>
        public string SerialisedValue { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerialisedPropertyItem);
        }

        public override int GetHashCode()
        {
            // Equality uses the qualified identifier and the value, so the hash is built from the
            // same two fields.
            return QualifiedIdentifier.GetHashCode() * 229 ^ SerialisedValue.GetHashCode();
        }

        public bool Equals(SerialisedPropertyItem other)
        {
            return (other != null) && (QualifiedIdentifier == other.QualifiedIdentifier) && (SerialisedValue == other.SerialisedValue);
        }

        public override PropertyItem Clone()
        {
            return new SerialisedPropertyItem(QualifiedIdentifier, SerialisedValue);
        }

        /// <summary>
        ///     Serialise the specified value to a serialised string which can be deserialised back to
        ///     a copy of the original value
        /// </summary>
        /// <param name="value">The value to serialise, must not be a property group</param>
        /// <returns>The resulting serialised property item</returns>
        public static SerialisedPropertyItem Serialise(string identifierPrefix, PropertyItem value)
        {
            if(value is PropertyGroup)
            {
                throw new ArgumentException("Cannot serialise PropertyGroup. Serialise its children instead.");
            }

            // A prefix that already ends in '.' is not given a second separator, so "A." and "A"
            // both give "A.X".
            var identifier = string.IsNullOrEmpty(identifierPrefix) ? value.Identifier
                                : identifierPrefix + (identifierPrefix.EndsWith(".") ? "" : ".") + value.Identifier;

            return new SerialisedPropertyItem(identifier, value.ValueAsString());
        }
        
        /// <summary>
        ///     Copies the serialised value of this item to the specified target property item
        /// </summary>
        public void WriteValueToTarget(PropertyItem target)
        {
            WriteValueToTarget(target, SerialisedValue);
        }
        
        /// <summary>
        ///     Copies the serialised value of this item to the specified target property item, optionally
        ///     allowing collections to change length when deserialising values in the array
        /// </summary>
        public void WriteValueToTarget(PropertyItem target, bool allowChangingCollectionSize)
        {
            WriteValueToTarget(target, SerialisedValue, allowChangingCollectionSize);
        }
        /// <summary>
        ///     Updates the specified target property item with the specified serialised value field
        /// </summary>
        /// <param name="target">The target to deserialise to</param>
        /// <param name="serialisedValue">A serialised value which can be deserialised to recreate this value</param>
        public static void WriteValueToTarget(PropertyItem target, string serialisedValue)
        {
            WriteValueToTarget(target, serialisedValue, false);
        }

        /// <summary>
        ///     Updates the specified target property item with the specified serialised value field,
        ///     optionally allowing collections to change length when deserialising values in the array
        /// </summary>
        /// <param name="target">The target to deserialise to</param>
        /// <param name="serialisedValue">A serialised value which can be deserialised to recreate this value</param>
        /// <param name="allowChangingCollectionSize">Whether or not to allow changing the size of collections
        ///  when deserialising</param>
        public static void WriteValueToTarget(PropertyItem target, string serialisedValue, bool allowChangingCollectionSize)
        {
            if(target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if(serialisedValue == null)
            {
                throw new ArgumentNullException(nameof(serialisedValue));
            }

            try
            {
                // Collection types come first; any other target falls through to the scalar
                // handling in the default branch.
                switch(target)
                {
                    case PointsPropertyItem _:
                        SetValueToCollection(serialisedValue, pointString =>
                        {
                            // Split into at most two parts on the first space, matching the "X Y"
                            // form ValueAsString writes.
                            var xy = pointString.Split(new[] { ' ' }, 2);
                            return new Point2D(decimal.Parse(xy[0]), decimal.Parse(xy[1]));
                        }, target.AsPoints().Value, allowChangingCollectionSize);
                        break;

                    case NumericCollectionPropertyItem _:
                        SetValueToCollection(serialisedValue, decimal.Parse, target.AsNumericCollection().Values, allowChangingCollectionSize);
                        break;

                    case BytesPropertyItem _:
                        SetValueToCollection(serialisedValue, byte.Parse, target.AsBytes().Values, allowChangingCollectionSize);
                        break;

                    default:
                    {
                        // StringPropertyItems get special treatment because they may represent an empty value
                        if(target is StringPropertyItem stringItem)
                        {
                            // Strings and versions are set before the empty check, so an empty
                            // text sets an empty string, while new Version("") throws and is
                            // wrapped below.
                            stringItem.Value = serialisedValue;
                            return;
                        }

                        if(target is VersionPropertyItem versionItem)
                        {
                            versionItem.Value = new Version(serialisedValue);
                            return;
                        }

                        if(string.IsNullOrEmpty(serialisedValue))
                        {
                            throw new ArgumentException($"{nameof(serialisedValue)} parameter may not be empty");
                        }

                        if(target is NumericPropertyItem)
                        {
                            target.SetDecimal(decimal.Parse(serialisedValue));
                        }
                        else if(target is ChoicePropertyItem)
                        {
                            target.SetByChoice(new Choice(serialisedValue));
                        }
                        else
                        {
                            throw new InvalidOperationException($"Can't copy serialised value {serialisedValue} to target {target.Identifier}");
                        }
                    }
                    break;
                }
            }
            catch (ArgumentException e)
            {
                throw new InvalidOperationException($"Could not deserialise value into target property \"{target.Identifier}\"", e);
            }
        }

        private static void SetValueToCollection<TCollection>(string serialisedValue, Func<string, TCollection> projection, IList<TCollection> target, bool allowChangingCollectionSize)
        {
            // Splitting an empty string gives one empty element, so an empty value fails to parse
            // instead of giving an empty collection.
            var values = serialisedValue.Split(',').Select(projection).ToList();
            
            SetCollection(values, target, allowChangingCollectionSize);
        }

        private static void SetCollection<TCollection>(IList<TCollection> source, IList<TCollection> target, bool allowChangingCollectionSize)
        {
            // Unless resizing is allowed, the element count must stay the same, so a 3-element
            // target rejects "1,2".
            if(!allowChangingCollectionSize && source.Count != target.Count)
            {
                throw new ArgumentException("Deserialised collection length did not match the source collection length");
            }

            // The target list is emptied and refilled in place, not replaced, and only after every
            // element has parsed.
            target.Clear();
            target.AddRange(source);
        }
    }
}
