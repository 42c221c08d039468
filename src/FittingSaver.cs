/*
 * Sends a derived class's save command with no values, then records its effect in the program's
 * EEPROM history. The history is cleared for a disabled program and otherwise copied from RAM.
 */
using TorreVik.Eulear.EulearApi.History;

namespace TorreVik.Eulear.EulearApi
{
    internal abstract class FittingSaver
    {
        protected abstract int GenerateSaveFittingCommand(ProgramInfo programInfo);

        public virtual void SaveFitting(ProgramInfo programInfo, EulearActionParams eulearActionParams)
        {
            var saveFittingCommand = GenerateSaveFittingCommand(programInfo);

            // The history is updated only after the send returns without throwing, so a failed
            // save leaves it unchanged.
            eulearActionParams.ConnectionAgent.SendData(saveFittingCommand, new long[0]);

            if (!programInfo.IsEnabled)
            {
                // There is no lastWritten EEPROM fitting for disabled programs, and any
                // subsequent read data will fail
                eulearActionParams.CommandHistories[CommandHistoryIds.ProgramEEPROM(programInfo.Index)].Clear();
            }
            else
            {
                eulearActionParams.CommandHistories.ProgramHistoryCopyRamToEepromFor(programInfo.Index);
            }
        }
    }
}
