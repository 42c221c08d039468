/*
 * Holds a mutable list of bytes under an identifier; each constructor fills a new per-instance
 * Collection, and Clone builds a new item from the current bytes, so the copy has its own list
 * object.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public class BytesPropertyItem : PropertyItem
    {
        public BytesPropertyItem(string identifier) : this(identifier, Enumerable.Empty<byte>())
        {
        }

        /// <summary>
        /// Readonly reference created per instance; its contents change only through Values.
        /// </summary>
        private readonly Collection<byte> values = new Collection<byte>();

        public BytesPropertyItem(string identifier, IEnumerable<byte> initialValues)
            : base(identifier)
        {
            Values.AddRange(initialValues);
        }
        
        public Collection<byte> Values
        {
            get { return values; }
        }

        public override PropertyItem Clone()
        {
            return new BytesPropertyItem(Identifier, Values);
        }
    }
}
