using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// This class is responsible for sending and reading commands from the Wolverine/Voyageur hardware.
    /// </summary>
    public class WolverineConnection : Connection
    {
        #region Constants

        /// <summary>
        /// Wolverine/Voyageur Note: You are required to send 32 bytes of data, even though you may not be using all
        /// 32 bytes to send your command.  You are required to pad any unused bytes with 0x00.
        /// </summary> 
        private const int FixedBlockSize = 32;
        #endregion

        /// <summary>
        /// Uses a trace-source logger named after this class.
        /// </summary>
        public WolverineConnection(Transport transport, WolverineProtocol protocol)
            : this(transport, protocol, CreateDefaultLogger())
        {
        }

        internal WolverineConnection(Transport transport, WolverineProtocol protocol, Logger logger)
        {
            Transport = transport;
            Protocol = protocol;
            Logger = logger;
        }

        #region Private Properties
        private Transport Transport { get; set; }

        private WolverineProtocol Protocol { get; set; }

        private Logger Logger { get; set; }
        #endregion

        #region Private Methods
        private static Logger CreateDefaultLogger()
        {
            return new TraceSourceLogger("TorreVik.Eulear.EulearApi.WolverineConnection");
        }
        #endregion

        #region Connection Members

        /// <summary>
        /// Opens the transport for communication to the Wolverine/Voyageur controller.
        /// </summary>
        public override void Open()
        {
            Transport.Open();
        }

        /// <summary>
        /// Sends the specified values in the specified command to the Wolverine/Voyageur controller.
        /// </summary>
        /// <param name="commandId">The ID of the command to send to the controller.</param>
        /// <param name="values">
        /// The values in the command.
        /// If more than <see cref="FixedBlockSize"/> elements are given, an exception is thrown.
        /// If at least one but less than <see cref="FixedBlockSize"/> elements are given, the remainder is padded with zeros.
        /// </param>
        public override void SendData(long commandId, IEnumerable<long> values)
        {
            // Materialises the values once so the log, the count check and the padding all see the
            // same items.
            var valuesAsList = values as IList<long> ?? values.ToList();
            LogSendDataCall(commandId, valuesAsList);
            // Logging happens before the check, so an oversized request is still recorded before
            // it throws.
            ThrowIfNumSendOrReadValuesIsIllegal(valuesAsList.Count);

            // An empty list stays empty so a bare command is sent with no data block; any
            // non-empty list becomes exactly 32 values, zero-filled.
            var valuesMatchingBlockSize = valuesAsList.Any() ?
                valuesAsList.PadOrTruncate(FixedBlockSize, 0L) : valuesAsList;

            Protocol.SendData(Transport, commandId, valuesMatchingBlockSize);
        }

        private static void ThrowIfNumSendOrReadValuesIsIllegal(int numValues)
        {
            // Exactly 32 values is allowed; only more than 32 is rejected. Negative counts are not
            // rejected here.
            if (numValues > FixedBlockSize)
            {
                throw new InvalidOperationException(
                    string.Format("Cannot send or read more than {0} bytes on Wolverine/Voyageur. {1} was requested.",
                                  FixedBlockSize, numValues));
            }
        }

        /// <summary>
        /// Sends a retrieval command down to the Wolverine/Voyageur controller to retrieve the specified data,
        /// and then does a blocking read of the requested data.
        /// </summary>
        /// <param name="commandId">The ID of the command to send to the controller.</param>
        /// <param name="numValues">
        /// The number of values to expect the controller to send back.
        /// Cannot be greater than <see cref="FixedBlockSize"/>.
        /// </param>
        /// <returns>
        /// A collection of values retrieved from the controller.
        /// </returns>
        public override IEnumerable<long> ReadData(long commandId, int numValues)
        {
            LogReadDataBeginCall(commandId, numValues);
            ThrowIfNumSendOrReadValuesIsIllegal(numValues);

            // The retrieval request is a command with no data, so it goes out without the padded
            // block.
            SendData(commandId, new List<long>());
            // The full 32-value block is always read, whatever numValues is, and only the first
            // numValues are returned.
            var readData = Protocol.ReadData(Transport, commandId, FixedBlockSize).ToList();

            LogReadDataEndCall(readData);
            // A numValues of zero or less returns an empty sequence after the full read.
            return readData.Take(numValues);
        }

        /// <summary>
        /// Closes the connection to the Wolverine/Voyageur controller.
        /// </summary>
        public override void Close()
        {
            Transport.Close();
        }
        #endregion

        #region Logging Methods

        private void LogSendDataCall(long commandId, IEnumerable<long> values)
        {
            // The message is built lazily, so formatting costs nothing unless verbose logging is
            // consumed.
            Logger.LogEvent(LogEventType.Verbose,
                            () =>
                            string.Format("WolverineConnection send 0x{0:X5}:{1}",
                                          commandId,
                                          string.Join(",", values.Select(x => string.Format("0x{0:X2}", x)))));
        }

        private void LogReadDataBeginCall(long commandId, int numBytes)
        {
            Logger.LogEvent(LogEventType.Verbose,
                            () => string.Format("WolverineConnection reading 0x{0:X5} {1} bytes", commandId, numBytes));
        }

        private void LogReadDataEndCall(IEnumerable<long> readData)
        {
            Logger.LogEvent(LogEventType.Verbose,
                () => string.Format("WolverineConnection read {0}", string.Join(",", readData.Select(x => string.Format("0x{0:X2}", x)))));
        }
        #endregion
    }
}
