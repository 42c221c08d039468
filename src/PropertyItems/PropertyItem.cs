using System;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public abstract class PropertyItem
    {
        /// <summary>
        /// The character to separate levels of identifiers when using a hierarchical identifier. E.g. "ADRO.Crossover.LowPassCorner_Hz".
        /// </summary>
        public static readonly char IdentifierDelimeter = '.';
        
        /// <summary>
        /// A single shared instance lets callers compare with Null by reference.
        /// </summary>
        private static readonly PropertyItem NullPropertyItemInstance = new NullPropertyItem("null");

        public abstract PropertyItem Clone();

        protected PropertyItem(string identifier)
        {
            // Identifiers may not contain the delimiter, so every path segment maps to exactly one
            // level.
            ValidateIdentifier(identifier);
            Identifier = identifier;
        }

        public string Identifier { get; private set; }

        public static PropertyItem Null
        {
            get { return NullPropertyItemInstance; }
        }

        /// <summary>
        /// Index the a child from the collection of child <see cref="PropertyItem"/>s in this property group using a hierarchical identifier.
        /// E.g. obj["ADRO.Crossover.LowPassCorner_Hz"]. If the identifier path does not exist it will return <see cref="NullPropertyItem"/>.
        /// <exception cref="ArgumentException">Thrown if the identifier is empty or its structure is malformed.</exception>
        /// </summary>
        public PropertyItem this[string identifier] 
        {
            get
            {
                ThrowIfIdentifierNullOrEmpty(identifier);
                // An empty segment, from a leading, trailing or doubled delimiter, is rejected
                // rather than skipped.
                var identifiers = identifier.Split(IdentifierDelimeter);
                if (identifiers.Any(string.IsNullOrEmpty))
                {
                    throw new ArgumentException(String.Format("Invalid Identifier '{0}'. Identifier paths must be at least 1 character long", identifier));
                }

                // The walk starts at this item, so a path is relative and never includes this
                // item's own identifier.
                PropertyItem currentPropertyItem = this;
                foreach (var id in identifiers)
                {
                    // Once a segment is missing, Null returns itself for every later segment, so
                    // the result is Null.
                    currentPropertyItem = currentPropertyItem.GetChildPropertyItemByIdentifier(id);
                }
                return currentPropertyItem;
            }
        }

        public bool HasChildPropertyItem(string childIdentifier)
        {
            // Reference comparison with the shared Null instance.
            return this[childIdentifier] != Null;
        }

        public override string ToString()
        {
            return Identifier;
        }

        /// <summary>
        /// Leaf items have no children, so any path below a leaf resolves to Null.
        /// </summary>
        protected virtual PropertyItem GetChildPropertyItemByIdentifier(string identifier)
        {
            return Null;
        }

        private static void ValidateIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException("String Identifier must be at least 1 character long");
            }
            if (identifier.IndexOf(PropertyItem.IdentifierDelimeter) >= 0)
            {
                throw new ArgumentException("String Identifier cannot contain the character '" + IdentifierDelimeter + "'");
            }
        }

        private static void ThrowIfIdentifierNullOrEmpty(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException("String Identifier must be at least 1 character long");
            }
        }

        /// <summary>
        /// Used for safe drilled traversal of the PropertyGroup hierarchy. If a child PropertyGroup doesn't exist null is not returned. Instead returns the NullPropertyGroup.
        /// </summary>
        private class NullPropertyItem : PropertyItem
        {
            public NullPropertyItem(string identifier):base(identifier)
            {
            }

            /// <summary>
            /// A NullPropertyGroup really has no clone.
            /// </summary>
            /// <returns>Instance this was called on.</returns>
            public override PropertyItem Clone()
            {
                // Returning itself keeps Null a single instance, so reference checks against Null
                // still hold after cloning.
                return this;
            }

            protected override PropertyItem GetChildPropertyItemByIdentifier(string identifier)
            {
                return this;
            }
        }
    }
}
