/*
 * Defines the contract for a submit command: a numeric command id plus the sequence of long values
 * to send.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
    internal abstract class EzairoCasSubmitCommand
    {
        public abstract int GetCommandId();
        public abstract IEnumerable<long> CreateDataToSubmit();
    }
}
