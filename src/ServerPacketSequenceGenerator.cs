/*
 * Produces a rolling byte sequence identifier between 1 and 254 for packets: a basis, drawn at
 * random or given, plus the count of packets sent since the last reset, wrapped into that range.
 * Callers read CurrentPacketIdentifier, advance with MoveNext after a send, and may read
 * PreviousPacketIdentifier, which stays null until the first MoveNext after a reset.
 */
using System;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Provides unique 8-bit sequence numbers for 64-byte packet transmission purposes
    /// </summary>
    internal class ServerPacketSequenceGenerator
    {
        private const int BytesInAField = 8;

        private static readonly int lowestValidIdentifier = 1;
        /// <summary>
        /// With 8 bits this is 254, so 0 and 255 are never produced and validPacketSequenceLength
        /// is 254.
        /// </summary>
        private static readonly int highestValidIdentifier = (1 << BytesInAField) - 2;
        private static readonly int validPacketSequenceLength = highestValidIdentifier - lowestValidIdentifier + 1;

        private readonly Random random;

        private int packetsSentSinceResync;
        private int resyncBasis;

        public ServerPacketSequenceGenerator()
            : this(new Random())
        {
        }

        internal ServerPacketSequenceGenerator(Random r)
        {
            this.random = r;
            this.Reset();
        }

        internal ServerPacketSequenceGenerator(int initialSequence)
            : this(initialSequence, new Random())
        {
        }

        internal ServerPacketSequenceGenerator(int initialSequence, Random r)
        {
            this.random = r;
            this.Reset(initialSequence);
        }

        internal static int GenerateBasis(Random r)
        {
            // Random.Next excludes its upper bound, hence the +1 so that 254 can be drawn.
            return r.Next(lowestValidIdentifier, highestValidIdentifier + 1);
        }

        private int GetValidResyncBasis()
        {
            if (!IsValidIdentifier(resyncBasis))
            {
                throw new InvalidOperationException("The generator has not been synchronised");
            }
            return resyncBasis;
        }

        public void Reset()
        {
            this.resyncBasis = GenerateBasis(this.random);
            this.packetsSentSinceResync = 0;
        }

        internal void Reset(int basis)
        {
            if (!IsValidIdentifier(basis))
            {
		throw new ArgumentOutOfRangeException("basis");
	    }
            this.resyncBasis = basis;
            this.packetsSentSinceResync = 0;
        }

        public void MoveNext()
        {
            // Called only for its check: throws if the basis is out of range, before the count
            // changes.
            this.GetValidResyncBasis();
            ++packetsSentSinceResync;
        }

        private static byte GetIdentifier(int basis, int count)
        {
            // Offsets count from the basis and wraps within 1..254. Example: basis 250 with count
            // 6 gives 1 + (255 % 254) = 2, after 254 then 1.
            return (byte) (lowestValidIdentifier + ((basis + count - lowestValidIdentifier) % validPacketSequenceLength));
        }

        public byte CurrentPacketIdentifier { get { return GetIdentifier(this.GetValidResyncBasis(), packetsSentSinceResync); } }

        public byte? PreviousPacketIdentifier
        {
            get
            {
                byte? value = null;
                // Null right after a reset, since no packet has been sent from this basis yet.
                if (packetsSentSinceResync > 0)
                {
                    value = GetIdentifier(this.GetValidResyncBasis(), packetsSentSinceResync - 1);
                }

                return value;
            }
        }

        private static bool IsValidIdentifier(int identifier)
        {
            return identifier >= lowestValidIdentifier && identifier <= highestValidIdentifier;
        }
    }
}
