using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Eulear action that reads a program from the device and populates program ram history with it
    /// </summary>
    internal class ReadProgramAndPopulateProgramRamHistoryAction : EulearAction
    {
        /// <summary>
        /// Wireless programs will include programs 0 to 4. In Non-wireless the last program is taken up the RemoteControlProgram.
        /// So given a MaximumNumberOfPrograms of 10, you would expect programs 0-5 to be Non-Wireless or 0-4 to be wireless.
        /// </summary>
        public ReadProgramAndPopulateProgramRamHistoryAction(
            int maxNumberOfPrograms,
            bool isRestrictedWriteProgram)
        {
            this.MaxNumberOfPrograms = maxNumberOfPrograms;
            this.IsRestrictedWriteProgram = isRestrictedWriteProgram;
        }

        public int MaxNumberOfPrograms { get; private set; }

        public bool IsRestrictedWriteProgram { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Restricted mode refuses a write to a cleared program, which would make the second
            // half of this action fail after the device read already happened, so the whole action
            // is refused up front.
            if (this.IsRestrictedWriteProgram)
            {
                var thisActionName = PropertyItemIds.Framework.ReadProgramAndPopulateProgramRamHistoryActionIds.Action;
                throw new InvalidOperationException("Cannot use " + thisActionName + " when WriteProgram is in restricted mode");
            }

            // CreateProgramInfo bounds the requested index by MaxNumberOfPrograms, so the same
            // index is used for both the read and the RAM write.
            var programInfo = eulearActionParams.CreateProgramInfo(PropertyItemIds.Framework.ReadProgramAndPopulateProgramRamHistoryActionIds.ProgramIndexToRead, MaxNumberOfPrograms);
            var programNumber = programInfo.Index;

            // The read runs before the RAM write so that the write picks up the program just read
            // from the device; reversing them would copy stale data into RAM history.
            ExecuteReadProgramAction(eulearActionParams, programNumber);
            ExecuteWriteProgramToRamAction(eulearActionParams, programNumber);

            return EulearAction.EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var properties = new PropertyItem[]
            {
                new NumericPropertyItem(PropertyItemIds.Framework.ReadProgramAndPopulateProgramRamHistoryActionIds.ProgramIndexToRead)
            };

            var actionDefinition = new PropertyGroup(PropertyItemIds.Framework.ReadProgramAndPopulateProgramRamHistoryActionIds.Action, properties);
            return actionDefinition;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// We call read directly here rather than over NOAH, because we are well and truly in the bowels of NOAH at this point.
        /// We interfere with the fitting history at our peril...
        /// 
        /// We have taken care to ensure that the code paths that write to history are only executed directly as the result of an
        /// interaction with the API. Furthermore we explicitly test for a user in the middle of some other operation on the fitting history with IsValidToEditHistory.
        /// </summary>
        private static void ExecuteReadProgramAction(EulearActionParams eulearActionParams, int programIndex)
        {
            var readProgramAction = eulearActionParams.ActionStore.GetEulearActionByName(PropertyItemIds.Framework.ReadProgramActionIds.Action);
            var readProgramActionDefinition = readProgramAction.CreateActionDefinition();
            readProgramActionDefinition[PropertyItemIds.Framework.ReadProgramActionIds.ProgramIndexToRead].SetDecimal(programIndex);

            // The property item on which the Action operates also needs to be changed. Otherwise the new action (WriteProgram with a different program number)
            // won't operate on the correct propertyItem.
            var newParams = eulearActionParams.CopyWithNewPropertyToActOn(readProgramActionDefinition);

            readProgramAction.DoAction(newParams);
        }

        private static void ExecuteWriteProgramToRamAction(EulearActionParams eulearActionParams, int programIndex)
        {
            var writeProgramToRamAction = eulearActionParams.ActionStore.GetEulearActionByName(PropertyItemIds.Framework.WriteProgramToRamActionIds.Action);
            var writeProgramActionDefinition = writeProgramToRamAction.CreateActionDefinition();
            writeProgramActionDefinition[PropertyItemIds.Framework.WriteProgramToRamActionIds.ProgramIndexToWrite].SetDecimal(programIndex);

            // We never want to send commands to device when calling WriteProgramToRamAction, so we set that here
            // so it does not send history over NOAH. Otherwise, the history would be redundant, and we would cause the device to end up in a wrong state
            var newConnectionAgent = new DefaultConnectionAgent(new DummyConnection());
            // Both copies are needed: the new property item selects the program index, and the new
            // connection agent keeps the write off the real device.
            var newParams = eulearActionParams
                .CopyWithNewPropertyToActOn(writeProgramActionDefinition)
                .CopyWithNewConnectionAgent(newConnectionAgent);

            writeProgramToRamAction.DoAction(newParams);
        }

        private class DummyConnection : Connection
        {
            public DummyConnection()
            {
                this.Logger = CreateDefaultLogger();
            }

            private Logger Logger { get; set; }

            public override void Open()
            {
                // no-op
            }

            public override void SendData(long commandId, IEnumerable<long> values)
            {
                // Each word is formatted as six hex digits, matching the 24-bit word size used by
                // the packet protocol.
                this.Logger.LogEvent(LogEventType.Verbose, () =>
                    String.Format(
                        "DummyConnection send {0}",
                        string.Join(",", Enumerable.Concat(new[] { commandId }, values).Select(x => string.Format("0x{0:X6}", x)))));
            }

            public override IEnumerable<long> ReadData(long commandId, int numValues)
            {
                throw new InvalidOperationException("DummyConnection does not support ReadData");
            }

            public override void Close()
            {
                // no-op
            }

            private static Logger CreateDefaultLogger()
            {
                return new TraceSourceLogger("TorreVik.Eulear.EulearApi.DummyConnection");
            }
        }
    }
}
