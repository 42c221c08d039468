using System;

namespace TorreVik.Eulear.EulearApi
{
    internal abstract class FittingLoader
    {
        protected FittingLoader(GlobalProgramDataReader globalProgramDataReader)
        {
            GlobalProgramDataReader = globalProgramDataReader;
        }

        public GlobalProgramDataReader GlobalProgramDataReader { get; private set; }

        protected abstract int GenerateLoadFittingCommand(ProgramInfo programInfo);

        public virtual void LoadFitting(ProgramInfo programInfo, EulearActionParams eulearActionParams)
        {
            // A disabled (cleared) program is refused before anything is sent.
            ThrowIfProgramNotEnabled(programInfo, eulearActionParams);
            var loadFittingCommand = GenerateLoadFittingCommand(programInfo);
            // The load command carries no values. History is updated only if SendData returns
            // without throwing.
            eulearActionParams.ConnectionAgent.SendData(loadFittingCommand, new long[0]);
            eulearActionParams.CommandHistories.ProgramHistoryCopyEepromToRamFor(programInfo.Index);
        }

        private void ThrowIfProgramNotEnabled(ProgramInfo programInfo, EulearActionParams eulearActionParams)
        {
            // Global program data is read from the device on every load, before the load command
            // is sent.
            var dspGlobalData = GlobalProgramDataReader.ReadGlobalProgramData(eulearActionParams.ConnectionAgent);
            if (!dspGlobalData.IsValidProgramIndex(programInfo.Index))
            {
                throw new InvalidOperationException("Cannot read disabled program");
            }
        }
    }
}
