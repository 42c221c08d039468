/*
 * Abstract base for moving fixed-size packets to and from a device: subclasses implement opening,
 * closing, sending and a ranged read, while the packet length is set at construction and exposed
 * to callers.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// A ServerPacketTransport provides transport of device-sized packets between a device and its surrounding world.
    /// </summary>
    public abstract class ServerPacketTransport
    {
        protected ServerPacketTransport(int packetPayloadLength)
        {
            this.PacketPayloadLength = packetPayloadLength;
        }

        public int PacketPayloadLength { get; }

        public abstract void Open();

        public abstract void Close();

        public abstract Task SendPacketsAsync(IReadOnlyList<IReadOnlyList<byte>> packets, CancellationToken cancellationToken);

        /// <summary>
        /// Reads the first packetCount packets by delegating to the ranged overload with nothing
        /// skipped.
        /// </summary>
        public Task<IReadOnlyList<IReadOnlyList<byte>>> ReadPacketsAsync(int packetCount, CancellationToken cancellationToken)
        {
            return this.ReadPacketsAsync(0, packetCount, cancellationToken);
        }

        public abstract Task<IReadOnlyList<IReadOnlyList<byte>>> ReadPacketsAsync(int skip, int take, CancellationToken cancellationToken);
    }
}
