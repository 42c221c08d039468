/*
 * Encodes a string property as UTF-8 into a fixed 15-byte buffer, packs it three bytes per word
 * into five words, and writes them from offset 0 with the WriteAdvertisingData subcommand.
 * CreateActionDefinition declares the single string item that DoAction later reads back by the
 * same ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Ezairo.BleUtilities
{
    internal class AdvertisingNameWriteAction : BleUtilitiesAction
    {
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(
                PropertyItemIds.BleUtilities.WriteBleAdvertisingDataActionIds.Action,
                new[]
                {
                    new StringPropertyItem(PropertyItemIds.BleUtilities.WriteBleAdvertisingDataActionIds.AdvertisingDataToWrite),
                }
                );
        }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var wordCount = 5;
            // Five words of three bytes each give the 15-byte buffer that the error messages refer
            // to.
            var byteBufferCount = wordCount * bytesPerWord;
            var encoding = Encoding.UTF8;
            var maxCharCount = encoding.GetMaxCharCount(byteBufferCount);

            // Packs bytes little-endian within each word: the byte at position i goes to bit 8 *
            // (i % 3), so bytes 0x41, 0x42, 0x43 become 0x434241. A 15-byte buffer yields five
            // words.
            IEnumerable<long> AsWords(byte[] bytes)
            {
                return bytes
                    .Select((e, i) => new { Element = e, Index = i })
                    .GroupBy(t => t.Index / bytesPerWord)
                    .Select(wordBytes =>
                        wordBytes.Aggregate(0L, (prev, tuple) => (tuple.Element << (8 * (tuple.Index % bytesPerWord))) + prev));
            }

            var stringPropertyItem = eulearActionParams.PropertyToActOn[PropertyItemIds.BleUtilities.WriteBleAdvertisingDataActionIds.AdvertisingDataToWrite].AsString();
            var buffer = new byte[byteBufferCount];
            // Leading and trailing NUL characters are removed first. The buffer is zero-filled, so
            // bytes past the encoded text stay 0.
            var trimmedString = stringPropertyItem.Value.Trim('\0');
            // The character count is only a coarse check, because text with fewer characters can
            // still need more than 15 bytes. GetBytes reports that case below by throwing
            // ArgumentException.
            if (trimmedString.Length > maxCharCount)
            {
                throw new System.InvalidOperationException("Specified advertsing data cannot be represented by 15 bytes in UTF-8");
            }
            try
            {
                encoding.GetBytes(trimmedString, 0, trimmedString.Length, buffer, 0);
            }
            catch (System.ArgumentException)
            {
                throw new System.InvalidOperationException("Specified advertsing data cannot be represented by 15 bytes in UTF-8");
            }
            CreateBlockWriter(eulearActionParams, Subcommand.WriteAdvertisingData).Write(0, AsWords(buffer));
            return EulearAction.EmptyActionResult;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private const int bytesPerWord = 3;
        private const int bitsPerByte = 8;
    }
}
