using System;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Specifies the timeouts and delays used by <see cref="EzairoServerPacketConnection"/>.
    /// Timeouts must be greater than zero and delays must be non-negative; none may exceed <see cref="MaximumAllowableTimeSpan"/>.
    /// 
    /// This class is read-only and immutable
    /// </summary>
    public sealed class EzairoServerPacketTimings
    {
        /// <summary>
        /// Int32.MaxValue milliseconds, the longest span that Task.Delay and
        /// CancellationTokenSource accept.
        /// </summary>
        public static readonly TimeSpan MaximumAllowableTimeSpan = TimeSpan.FromMilliseconds(2147483647.0);

        /// <summary>
        /// Execution and extra-read timeouts of 300 ms give a worst case of 600 + 300 + 300 = 1200
        /// ms per command.
        /// </summary>
        public static EzairoServerPacketTimings Default { get; } = new EzairoServerPacketTimings(
                    commandTransmissionTimeout: TimeSpan.FromMilliseconds(600),
                    commandExecuteTimeout: TimeSpan.FromMilliseconds(300),
                    readExtraDataTimeout: TimeSpan.FromMilliseconds(300),
                    acknolwedgementDelay: TimeSpan.FromMilliseconds(300),
                    pollingDelay: TimeSpan.FromMilliseconds(30)
        );

        public EzairoServerPacketTimings(TimeSpan commandTransmissionTimeout, TimeSpan commandExecuteTimeout, TimeSpan readExtraDataTimeout, TimeSpan acknolwedgementDelay, TimeSpan pollingDelay)
        {
            this.CommandTransmissionTimeout = EnsureValidTimeout(commandTransmissionTimeout, nameof(commandTransmissionTimeout));
            this.CommandExecuteTimeout = EnsureValidTimeout(commandExecuteTimeout, nameof(commandExecuteTimeout));
            this.ReadExtraDataTimeout = EnsureValidTimeout(readExtraDataTimeout, nameof(readExtraDataTimeout));
            this.AcknowledgementDelay = EnsureNotNegative(acknolwedgementDelay, nameof(acknolwedgementDelay));
            this.PollingDelay = EnsureNotNegative(pollingDelay, nameof(pollingDelay));
        }

        /// <summary>
        /// Timeouts must be positive, because a zero span would cancel the token at once.
        /// </summary>
        private static TimeSpan EnsureValidTimeout(TimeSpan input, string parameterName)
        {
            if (input <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(parameterName, "Time span must be greater than zero");
            }
            if (input > MaximumAllowableTimeSpan)
            {
                throw new ArgumentOutOfRangeException(parameterName, "Time span must be shorter than Int32.MaxValue milliseconds");
            }
            return input;
        }
        
        /// <summary>
        /// Delays may be zero, which means no wait.
        /// </summary>
        private static TimeSpan EnsureNotNegative(TimeSpan input, string parameterName)
        {
            if(input < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(parameterName, "Time span must be non-negative");
            }
            if (input > MaximumAllowableTimeSpan)
            {
                throw new ArgumentOutOfRangeException(parameterName, "Time span must be shorter than Int32.MaxValue milliseconds");
            }
            return input;
        }

        /// <summary>
        /// Specifies how long to wait while trying to write a non-zero packet command
        /// </summary>
        public TimeSpan CommandTransmissionTimeout { get; }

        /// <summary>
        /// Specifies how long to wait while polling a non-zero packet that is known to execute a command.
        /// </summary>
        public TimeSpan CommandExecuteTimeout { get; }

        /// <summary>
        /// Specifies how long to wait while trying to read a non-zero number of words
        /// </summary>
        public TimeSpan ReadExtraDataTimeout { get; }

        /// <summary>
        /// How long to wait to check if the command succeeded before reading the 'acknowledgement' bit
        /// </summary>
        public TimeSpan AcknowledgementDelay { get; }

        /// <summary>
        /// How long to wait to check the DSP's register to see if a command completed
        /// </summary>
        public TimeSpan PollingDelay { get; }

        /// <summary>
        /// Acknowledgement is read only after the delay, and this must happen inside the
        /// transmission timeout. The defaults give 600 &gt; 300.
        /// </summary>
        public bool IsTransmissionAcknowledgementPossible
        {
            get { return this.CommandTransmissionTimeout > this.AcknowledgementDelay; }
        }

        /// <summary>
        /// Defaults give ceil(300 / 30) = 10 polls. A zero polling delay divides by zero, and the
        /// cast of the resulting value is undefined.
        /// </summary>
        public int TheoreticalMaximumExecutionPollings
        {
            get { return (int)Math.Ceiling((double)this.CommandExecuteTimeout.Ticks / this.PollingDelay.Ticks); }
        }

        /// <summary>
        /// Sum of the three timeouts; the delays that fall inside them add nothing.
        /// </summary>
        public TimeSpan GreatestAllowableCommandDuration
        {
            get { return this.CommandTransmissionTimeout + this.CommandExecuteTimeout + this.ReadExtraDataTimeout; }
        }
    }
}
