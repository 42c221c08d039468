/*
 * Runs a command-and-acknowledge exchange over a packet transport. Each command is split into
 * packets and sent. After a fixed delay one response packet is read, and the device is then polled
 * until it reports it is ready for the next command. A read sends a command with no values and
 * then collects response packets, reusing the packet from the last one-packet read as the start of
 * the data. The sequence generator tags writes with current and previous identifiers: it advances
 * after each finished transmission and is reset when the device reports desynchronisation.
 * Timeouts from Timings become cancellation tokens, which surface as TimeoutException.
 */
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TorreVik.Eulear.EulearApi
{
    public sealed class EzairoServerPacketConnection : Connection
    {
        /// <summary>
        /// Wraps the caller's transport. It retries on TransportException and caches the latest
        /// read that started at packet 0, which ReadDataAsync reuses.
        /// </summary>
        private readonly BufferedPacketTransport transport;
        /// <summary>
        /// Supplies the current and previous identifiers passed to every write, reset and state
        /// check.
        /// </summary>
        private readonly ServerPacketSequenceGenerator sequence;
        private readonly ServerPacketInterpreter packetInterpreter;

        private readonly Logger logger;

        /// <summary>
        /// Timings for this connection
        /// </summary>
        private EzairoServerPacketTimings timings = EzairoServerPacketTimings.Default;

        /// <summary>
        /// Set once the first resync succeeds. Nothing in this class clears it, so the initial
        /// resync loop runs only before an instance's first send, whatever Close and Open do.
        /// </summary>
        private bool hasConnectionTransmitted;

        public EzairoServerPacketConnection(ServerPacketTransport transport) : this(transport, new ServerPacketSequenceGenerator(), CreateDefaultLogger())
        {
        }

        internal EzairoServerPacketConnection(ServerPacketTransport transport, ServerPacketSequenceGenerator sequence) : this(transport, sequence, CreateDefaultLogger())
        {
        }

        internal EzairoServerPacketConnection(ServerPacketTransport transport, ServerPacketSequenceGenerator sequence, Logger logger)
        {
            // The logger is not checked here, but the BufferedPacketTransport constructor rejects
            // a null logger with ArgumentNullException.
            this.transport = new BufferedPacketTransport(transport ?? throw new ArgumentNullException(nameof(transport)), logger);
            this.sequence = sequence ?? throw new ArgumentNullException(nameof(sequence));
            // Must follow the transport assignment, because the interpreter is sized from the
            // wrapped transport's payload length.
            this.packetInterpreter = new ServerPacketInterpreter(this.transport.PacketPayloadLength);
            this.logger = logger;
        }

        private static Logger CreateDefaultLogger()
        {
            return new TraceSourceLogger($"{nameof(TorreVik)}.{nameof(Eulear)}.{nameof(EulearApi)}.{nameof(EzairoServerPacketConnection)}");
        }

        public EzairoServerPacketTimings Timings
        {
            get { return this.timings; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // WriteDataAsync waits AcknowledgementDelay inside the transmission timeout before
                // reading the reply, so the timeout must be longer. With a 300 ms delay, a 300 ms
                // timeout is rejected and the default 600 ms passes.
                if (!value.IsTransmissionAcknowledgementPossible)
                {
                    throw new ArgumentException("The provided timings are not valid for sending commands");
                }

                this.timings = value;
            }
        }

        public override void Close()
        {
            this.transport.Close();
        }

        public override void Open()
        {
            this.transport.Open();
        }
        
        public override IEnumerable<long> ReadData(long commandId, int numValues)
        {
            try
            {
                // Blocks on the async read and rethrows the first inner exception, so callers see
                // the TimeoutException or protocol exception rather than an AggregateException.
                return this.ReadDataAsync(commandId, numValues).Result;
            }
            catch (AggregateException aex)
            {
                throw aex.InnerException;
            }
        }

        public async Task<IEnumerable<long>> ReadDataAsync(long commandId, int numValues)
        {
            logger.LogEvent(LogEventType.Verbose, () =>
            {
                return $"Reading 0x{commandId:X6} {numValues} words";
            });

            // A negative count sets the isCommandRequested flag for the interpreter, and -1 -
            // numValues recovers the value count. So -3 gives 2 values with the flag set, -1 gives
            // none, and 5 gives 5 without it.
            bool isCommandRequested = numValues < 0;
            int dataValuesRequested = numValues < 0 ? -1 - numValues : numValues;

            // We have to transmit it, but there is no point doing this asynchronously as we are waiting anyway to start reading
            await this.SendDataAsync(commandId, Enumerable.Empty<long>());

            int packetsToRead = this.packetInterpreter.GetRequiredReadCount(dataValuesRequested);
            
            // This timeout starts only after SendDataAsync has returned ReadyForNextCommand, so it
            // bounds the collection of response packets alone.
            using (var readTimeoutCancellationSource = new CancellationTokenSource(Timings.ReadExtraDataTimeout))
            {
                // The last one-packet read made during the send is still cached. If 3 packets are
                // needed, it serves as the first and only 2 more are fetched.
                var readData = await this.transport.ReadFromBufferAsync(packetsToRead, readTimeoutCancellationSource.Token);

                logger.LogEvent(LogEventType.Verbose, () => 
                {
                    return $"Read 0x{commandId:X6} {numValues} words";
                });

                return packetInterpreter.ReadDataFromPackets(readData, isCommandRequested, dataValuesRequested);
            }            
        }

        public override void SendData(long commandId, IEnumerable<long> values)
        {
            try
            {
                // Same blocking wrapper as ReadData: a failure is rethrown as its first inner
                // exception.
                this.SendDataAsync(commandId, values).Wait();
            }
            catch (AggregateException aex)
            {
                throw aex.InnerException;
            }
        }

        /// <summary>
        /// Converts cancellation into TimeoutException. Its cache holds the latest read that
        /// started at packet 0, and any send or offset read discards it.
        /// </summary>
        private class BufferedPacketTransport
        {
            private readonly ServerPacketTransport inner;
            private readonly Logger logger;

            private IReadOnlyList<IReadOnlyList<byte>> lastReadPackets;

            public BufferedPacketTransport(ServerPacketTransport inner, Logger logger)
            {
                this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
                this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            }

            public void Open()
            {
                inner.Open();
            }

            public void Close()
            {
                inner.Close();
            }

            public int PacketPayloadLength => this.inner.PacketPayloadLength;

            public async Task SendPacketsAsync(IReadOnlyList<IReadOnlyList<byte>> packets, CancellationToken token)
            {
                // Packets read before this send belong to an earlier exchange, so the cache is
                // dropped even if the send then fails.
                this.lastReadPackets = null;
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        await inner.SendPacketsAsync(packets, token);
                        return;
                    }
                    catch (TransportException ex)
                    {
                        logger.LogEvent(LogEventType.Warning, () => { return "Exception while writing: " + ex.Message; });
                        continue;
                    }
                    catch (TaskCanceledException tce)
                    {
                        throw new TimeoutException("Could not transmit command within timeout", tce);
                    }
                }

                throw new TimeoutException("Could not transmit command within allowed timeout");
            }

            public async Task<IReadOnlyList<IReadOnlyList<byte>>> ReadFromBufferAsync(int packetCount, CancellationToken token)
            {
                // The cache is taken and cleared together, so a buffered result is served at most
                // once.
                var buffer = this.lastReadPackets;
                this.lastReadPackets = null;

                if (buffer == null)
                {
                    // If there is no buffer, read data as usual
                    return await ReadPacketsAsync(0, packetCount, token);
                }

                var buffCount = buffer.Count;
                var allowedCount = packetCount - buffCount;

                // The whole buffer is returned even when it holds more packets than requested, for
                // example one cached packet for a request of zero.
                if (allowedCount <= 0)
                {
                    // We have enough data, return it
                    return buffer;
                }

                // Skipping buffCount packets fetches only the packets not yet held. Because skip
                // is non-zero, the cache stays empty afterwards.
                var extraData = await this.ReadPacketsAsync(buffCount, allowedCount, token);

                // This used to use the sequence, but it was fragile because the same sequence can be repeated in ReadDataAsync.
                // We take the count of the buffer instead as there is no caveat to that
                return buffer.Concat(extraData).ToArray();
            }

            /// <summary>
            /// Always starts at packet 0, so its result becomes the cache that the next
            /// ReadFromBufferAsync can reuse.
            /// </summary>
            public Task<IReadOnlyList<IReadOnlyList<byte>>> ReadPacketsAsync(int packetCount, CancellationToken token)
            {
                return ReadPacketsAsync(0, packetCount, token);
            }

            /// <summary>
            /// Same retry and timeout rule as SendPacketsAsync. On success the cache is set to the
            /// data when skip is 0, and cleared otherwise.
            /// </summary>
            private async Task<IReadOnlyList<IReadOnlyList<byte>>> ReadPacketsAsync(int skip, int take, CancellationToken token)
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var data = await this.inner.ReadPacketsAsync(skip, take, token);
                        if (skip == 0)
                        {
                            // If this is a normal read of n packets, save the results for later
                            this.lastReadPackets = data;
                        }
                        else
                        {
                            this.lastReadPackets = null;
                        }
                        return data;
                    }
                    catch (TransportException ex)
                    {
                        logger.LogEvent(LogEventType.Warning, () => { return "Exception while writing: " + ex.Message; });
                        continue;
                    }
                    catch (TaskCanceledException tce)
                    {
                        throw new TimeoutException("Could not transmit command within timeout", tce);
                    }
                }
                throw new TimeoutException("Could not read response within allowed timeout");
            }
        }        

        /// <summary>
        /// Resyncs with no count limit until ReadyForNextCommand. The loop otherwise ends only when
        /// the token expires and a transport call throws TimeoutException.
        /// </summary>
        internal async Task EnsureSynchronised(CancellationToken token)
        {
            if (!this.hasConnectionTransmitted)
            {
                while ((await this.DoResyncAsync(token)) != PacketServerState.ReadyForNextCommand)
                {
                }
                this.hasConnectionTransmitted = true;
            }
        }

        /// <summary>
        /// Works in two timed phases. Within CommandTransmissionTimeout it synchronises and writes,
        /// recovering from desync by resetting and resyncing. Within CommandExecuteTimeout it polls
        /// while the device is executing, then maps the final state to a return or an exception.
        /// </summary>
        public async Task SendDataAsync(long commandId, IEnumerable<long> values)
        {
            logger.LogEvent(LogEventType.Verbose, () =>
            {
                return $"Sending 0x{commandId:X6} {String.Join(",", values.Select(v => $"0x{v:X6}"))} words";
            });
            
            // Starting as IncompleteTransmission makes the loop write at least once.
            var sendState = PacketServerState.IncompleteTransmission;

            using (var writeTimeoutCancellationSource = new CancellationTokenSource(Timings.CommandTransmissionTimeout))
            {
                await EnsureSynchronised(writeTimeoutCancellationSource.Token);

                while (sendState == PacketServerState.IncompleteTransmission)
                {
                    sendState = await WriteDataAsync(commandId, values, this.sequence.CurrentPacketIdentifier, this.sequence.PreviousPacketIdentifier, writeTimeoutCancellationSource.Token);

                    // A resync result other than Desynchronised sends the command again. A
                    // Desynchronised result repeats reset and resync until the token expires and a
                    // transport call throws TimeoutException.
                    while (sendState == PacketServerState.Desynchronised)
                    {
                        // Let the library sort out the desync itself
                        this.sequence.Reset();
                        if ((await DoResyncAsync(writeTimeoutCancellationSource.Token)) != PacketServerState.Desynchronised)
                        {
                            // We'll move back this back to re-try sending the command. If when we've resynced we're desynchronised again, then
                            // we won't bother trying to send but still throw nicely
                            sendState = PacketServerState.IncompleteTransmission;
                        }
                    }
                }
            }

            try
            {

                // Wait for command to do its thing ...

                using (var writeTimeoutCancellationSource = new CancellationTokenSource(Timings.CommandExecuteTimeout))
                {
                    // Each poll reads one packet. With the default 300 ms timeout and 30 ms delay,
                    // that allows about ten polls before a read is cancelled.
                    while (sendState == PacketServerState.ExecutingCommand)
                    {
                        sendState = await PollForCommandCompletionAsync(this.sequence.CurrentPacketIdentifier, this.sequence.PreviousPacketIdentifier, writeTimeoutCancellationSource.Token);
                    }
                }

                switch (sendState)
                {
                    case PacketServerState.ErrorExecutingCommand:
                        throw new DspCommunicationsException("Dsp could not interpret command");

                    // Only polling can produce this state here, because the transmission loops
                    // exit only on other states.
                    case PacketServerState.Desynchronised:
                        throw new CommunicationsDesyncException("Desync occured while waiting for command to complete");

                    case PacketServerState.ReadyForNextCommand:
                        return;

                    default:
                        throw new InvalidOperationException("An unexpected response state occured while waiting for the command to complete");
                }
            }
            finally
            {
                // The sequence advances for every call that got past transmission, even a failed
                // one. A timeout during transmission leaves it unchanged.
                this.sequence.MoveNext();
            }
        }
        
        /// <summary>
        /// Sends the packets tagged with the identifier and waits AcknowledgementDelay, which the
        /// token does not shorten. It then reads exactly one packet (Single throws otherwise) and
        /// lets the interpreter derive the state.
        /// </summary>
        private async Task<PacketServerState> WriteDataAsync(long commandId, IEnumerable<long> values, byte sequence, byte? previousSequence, CancellationToken cancellationToken)
        {
            var packetsTransmitted = this.packetInterpreter.CreatePackets(sequence: sequence, commandId: commandId, values: values);

            await this.transport.SendPacketsAsync(packetsTransmitted, cancellationToken);

            // Wait for acknowledgement period ...
            await Task.Delay(this.Timings.AcknowledgementDelay);

            // The dsp should respond now with the "sequence number" and acknowledgement bits high
            var response = (await this.transport.ReadPacketsAsync(1, cancellationToken)).Single();

            return this.packetInterpreter.CheckState(sequence, previousSequence, response);
        }

        /// <summary>
        /// Sends one reset packet tagged with the current identifier and checks the reply like a
        /// write. Only ReadyForNextCommand advances the sequence.
        /// </summary>
        private async Task<PacketServerState> DoResyncAsync(CancellationToken token)
        {
            // To sync, we need to send the reset packets
            await this.transport.SendPacketsAsync(new[] { this.packetInterpreter.CreateResetPacket(this.sequence.CurrentPacketIdentifier) }, token);

            // Wait for acknowledgement period ...
            await Task.Delay(this.Timings.AcknowledgementDelay);

            // The dsp should respond now with the "sequence number" and acknowledgement bits high
            var response = (await this.transport.ReadPacketsAsync(1, token)).Single();

            var result = this.packetInterpreter.CheckState(this.sequence.CurrentPacketIdentifier, this.sequence.PreviousPacketIdentifier, response);
            if (result == PacketServerState.ReadyForNextCommand)
            {
                // We use the sequence generator to move to the next. Since we are resyncing, ignore the previous write (that's why we don't just use Next())
                this.sequence.MoveNext();
            }
            return result;
        }

        private async Task<PacketServerState> PollForCommandCompletionAsync(byte sequence, byte? previousSequence, CancellationToken token)
        {
            // The delay starts before the read, so read time counts toward the interval: with 30
            // ms and a 10 ms read, the poll waits about 20 ms more.
            var pollTimeout = Task.Delay(this.Timings.PollingDelay);

            // Check for completion by reading the front panel register
            var response = (await this.transport.ReadPacketsAsync(1, token)).Single();

            var checkState = this.packetInterpreter.CheckState(sequence, previousSequence, response);
            if (checkState == PacketServerState.ExecutingCommand)
            {
                await pollTimeout;
            }

            return checkState;
        }
    }
}
