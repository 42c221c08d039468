/*
 * Implements Connection for an Ezairo device over a Transport, using a request-then-poll exchange.
 * SendData writes an encoded command, then polls until a valid one-word frame arrives whose bit 23
 * is clear. ReadData sends the command, then a read request, then polls for the reply words.
 * Polling retries every 60 ms and logs transport errors as warnings until CommandAckTimeoutms has
 * passed. A first reply word of 0x7FFFFF raises DspCommunicationsException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    public class EzairoConnection : Connection
    {
        public const int DefaultCommandAckTimeoutms = 3000;

        public EzairoConnection(Transport transport)
            : this(transport, new TimeServices(), CreateDefaultLogger())
        {
        }

        internal EzairoConnection(Transport transport, TimeServices timeServices, Logger logger)
        {
            Transport = transport;
            TimeServices = timeServices;
            Logger = logger;
            CommandAckTimeoutms = DefaultCommandAckTimeoutms;
        }

        private Transport Transport { get; set; }
        private TimeServices TimeServices { get; set; }
        private Logger Logger { get; set; }

        /// <summary>
        /// This value is read each time a wait starts, so a change takes effect from the next
        /// command.
        /// </summary>
        public int CommandAckTimeoutms { get; set; }

        private static Logger CreateDefaultLogger()
        {
            return new TraceSourceLogger("TorreVik.Eulear.EulearApi.EzairoConnection");
        }

        public override void Open()
        {
            Transport.Open();
        }

        public override void SendData(long commandId, IEnumerable<long> values)
        {
            LogSendDataCall(commandId, values);
            var data = EzairoCommsFormatter.Encode(commandId, values);
            Transport.SendData(data);
            WaitCommandComplete();
        }

        /// <summary>
        /// numDataWords counts the words after the leading command-result word. Example: 2 requests
        /// 3 words, waits for 3*3+1 = 10 bytes and returns the last 2 words. A negative value such
        /// as -2 requests 2 words and returns all of them, including the first.
        /// </summary>
        public override IEnumerable<long> ReadData(long commandId, int numDataWords)
        {
            LogReadDataBeginCall(commandId, numDataWords);
            // The command is sent with no data, and its completion is awaited before the read
            // request goes out.
            SendData(commandId, new List<long>());

            var numBytesToRead = numDataWords + 1;
            var shouldDiscardCommandResult = false;
            if (numDataWords < 0)
            {
                shouldDiscardCommandResult = true;
                numBytesToRead = numDataWords * -1;
            }

            Transport.SendData(GenerateReadRequest(numBytesToRead));

            var numBytes = numBytesToRead * 3 + 1;
            var result = WaitForValidRead(numBytes);
            LogReadDataEndCall(result);

            if (!shouldDiscardCommandResult)
            {
                return result.Skip(1);
            }
            return result;
        }

        public override void Close()
        {
            Transport.Close();
        }

        /// <summary>
        /// The first byte is 0x80 combined with the word count minus one, and the second byte is
        /// its bitwise complement. Example: 3 words gives 0x82, then 0x7D.
        /// </summary>
        private static IEnumerable<byte> GenerateReadRequest(int numWords)
        {
            var request = (byte)(0x80 | (numWords - 1));
            return new List<byte> { request, (byte)(request ^ 0xff) };
        }

        private static bool CompletedBitCleared(long commandWord)
        {
            return (commandWord & 0x800000) == 0;
        }

        /// <summary>
        /// Four bytes is one word plus the checksum, which is the command's status word.
        /// </summary>
        private void WaitCommandComplete()
        {
            WaitForValidRead(4);
        }

        private IEnumerable<long> WaitForValidRead(int numBytesToRead)
        {
            var result = WaitForValidReadThrowIfTimeOut(numBytesToRead);
            ThrowIfCommandResultNotInterpretedbyDsp(result.First());
            return result;
        }

        /// <summary>
        /// Each of these counts as not ready and is retried: a null receive, a frame that Decode
        /// rejects, or a first word with bit 23 set. The deadline is fixed once at entry. It is
        /// checked after each failed attempt, before the 60 ms sleep.
        /// </summary>
        private IEnumerable<long> WaitForValidReadThrowIfTimeOut(int numBytesToRead)
        {
            var readDelayTime = TimeSpan.FromMilliseconds(60);
            var commandTimeout = TimeSpan.FromMilliseconds(CommandAckTimeoutms);
            var lastTimeAllowed = TimeServices.Now + commandTimeout;
            while (true)
            {
                try
                {
                    var data = Transport.ReceiveData(numBytesToRead);
                    if (data != null)
                    {
                        var words = EzairoCommsFormatter.Decode(data).ToList();
                        if (words.Any() && CompletedBitCleared(words.First()))
                        {
                            return words;
                        }
                    }
                }
                catch (TransportException e)
                {
                    Logger.LogEvent(LogEventType.Warning, () => $"WaitForValidReadThrowIfTimeOut exception: {e.Message}");
                }
                TimeServices.ThrowIfNowTimedOut(lastTimeAllowed, "Waiting for response ");
                TimeServices.Sleep(readDelayTime);
            }
        }

        private static void ThrowIfCommandResultNotInterpretedbyDsp(long commandResult)
        {
            if (commandResult == 0x7fffff)
            {
                throw new DspCommunicationsException("Dsp could not interpret command");
            }
        }

        /// <summary>
        /// The message is built inside a lambda, so the string is formatted only if the logger
        /// evaluates it. Each word is printed as six hex digits.
        /// </summary>
        private void LogSendDataCall(long commandId, IEnumerable<long> values)
        {
            Logger.LogEvent(LogEventType.Verbose, () =>
                $"EzairoConnection send {string.Join(",", (new[] {commandId}).Concat(values).Select(x => string.Format("0x{0:X6}", x)))}");
        }

        private void LogReadDataBeginCall(long commandId, int numWords)
        {
            Logger.LogEvent(LogEventType.Verbose, () => $"EzairoConnection reading 0x{commandId:X6} {numWords} words");
        }

        private void LogReadDataEndCall(IEnumerable<long> readData)
        {
            Logger.LogEvent(LogEventType.Verbose, () => $"EzairoConnection read {string.Join(",", readData.Select(x => string.Format("0x{0:X6}", x)))}");
        }
    }
}
