/*
 * States a packet server can be in, from incomplete transmission through command execution to
 * ready, error or desynchronised.
 */
namespace TorreVik.Eulear.EulearApi
{
    internal enum PacketServerState
    {
        IncompleteTransmission,
        ExecutingCommand,
        ReadyForNextCommand,
        ErrorExecutingCommand,
        Desynchronised
    }
}
