using System;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// A fixed-point format for DSP words. A signed type has a sign bit, integerBits and
    /// fractionalBits, so S7F16 = (true, 7, 16) is a 24-bit two's-complement word; an unsigned
    /// type has integerBits + fractionalBits bits. A word's value is the word read as an integer
    /// divided by 2^fractionalBits.
    /// </summary>
    public class FixedPointType
    {
        public FixedPointType(bool isSigned, int integerBits, int fractionalBits)
        {
            IsSigned = isSigned;
            IntegerBits = integerBits;
            FractionalBits = fractionalBits;
        }

        /// <summary>
        /// Signed 20-bit integer words, as used by Wolverine.
        /// </summary>
        public static FixedPointType S19F0 { get; } = new FixedPointType(true, 19, 0);

        /// <summary>
        /// Signed 24-bit integer words, as used by Ezairo.
        /// </summary>
        public static FixedPointType S23F0 { get; } = new FixedPointType(true, 23, 0);

        private bool IsSigned { get; }
        private int IntegerBits { get; }
        private int FractionalBits { get; }

        private int WordBits
        {
            get { return (IsSigned ? 1 : 0) + IntegerBits + FractionalBits; }
        }

        private long WordMask
        {
            get { return (1L << WordBits) - 1; }
        }

        private long MinimumWord
        {
            get { return IsSigned ? -(1L << (WordBits - 1)) : 0; }
        }

        private long MaximumWord
        {
            get { return IsSigned ? (1L << (WordBits - 1)) - 1 : WordMask; }
        }

        private decimal Scale
        {
            get { return 1L << FractionalBits; }
        }

        /// <summary>
        /// Reads the low word-width bits of value as a word of this type; bits above the word are
        /// ignored. For S19F0, 0xFFFFF gives -1; for (true, 7, 16), 0x018000 gives 1.5.
        /// </summary>
        public decimal FixedPointToDecimal(long value)
        {
            long word = value & WordMask;
            if (IsSigned && word > MaximumWord)
            {
                word -= 1L << WordBits;
            }
            return word / Scale;
        }

        /// <summary>
        /// The word for value: value * 2^fractionalBits rounded half away from zero, masked to
        /// the word width so a negative value gives its two's-complement word (S19F0: -1 gives
        /// 0xFFFFF). A value outside the type's range wraps; see DecimalToFixedPointClipped.
        /// </summary>
        public long DecimalToFixedPoint(decimal value)
        {
            return CommonMath.StandardRound(value * Scale) & WordMask;
        }

        /// <summary>
        /// As DecimalToFixedPoint, but a value outside the type's range gives the nearest end of
        /// the range instead of wrapping: for (true, 0, 23), 1.0 gives 0x7FFFFF and -1.5 gives
        /// 0x800000.
        /// </summary>
        public long DecimalToFixedPointClipped(decimal value)
        {
            decimal scaled = CommonMath.StandardRound(value * Scale, 0);
            return (long)CommonMath.ClipToLimits(scaled, MinimumWord, MaximumWord) & WordMask;
        }
    }
}
