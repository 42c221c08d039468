using System;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using Xunit;

namespace TorreVik.Eulear.Tests
{
    /// <summary>
    /// Device-wide data: global and logging module data (job 10), calibration (job 11), MDA (job 12).
    /// </summary>
    public class DeviceDataJobTests
    {
        /// <summary>
        /// Both MDA tests expect the area to start with these bytes and then a zero.
        /// </summary>
        private const string SerialBytes = "83,78,48,48,52,50"; // "SN0042", the MDA bytes in ezairo-1.txt and wolverine-1.txt

        /// <summary>
        /// Stores the words of each command sent since mark whose id is writeBase in its low bits under the id the read
        /// asks for, which on both platforms is the write id plus 0x10 (calibration 0x..41 / 0x3C, MDA 0x..100 / 0x0E).
        /// </summary>
        private static void CopyWritesToReads(Session session, int mark, long writeBase, long lowBitsMask)
        {
            // Only commands with words count, so bare commands with the same low bits are skipped;
            // with mask 0xFFF and base 0x041, an id such as 0x800041 matches because 0x800041 &
            // 0xFFF is 0x041.
            foreach (var command in session.SentFrom(mark).Where(c => (c.CommandId & lowBitsMask) == writeBase && c.Words.Count > 0))
            {
                // Adding 0x10 to the whole id keeps the high bits, so 0x800041 is stored as
                // 0x800051 and a Wolverine 0x3C write as 0x4C.
                session.Stand.Send(command.CommandId + 0x10, command.Words);
            }
        }

        /// <summary>
        /// Each row gives the platform's load-global, save-global, load-logging and save-logging
        /// ids.
        /// </summary>
        [Theory]
        [InlineData("ezairo-1.txt", "ezairo", 0x8000A1, 0x800091, 0x8000C1, 0x8000B1)]
        [InlineData("wolverine-1.txt", "wolverine-sda", 0xBC, 0xCC, 0xAC, 0x9C)]
        public void GlobalAndLoggingModuleDataActionsSendLoadAndSaveCommands(string file, string connection,
            long loadGlobal, long saveGlobal, long loadLogging, long saveLogging)
        {
            using var session = new Session(file, connection);
            // The mark is taken before the four actions so SentFrom returns only what they send.
            var mark = session.Stand.Received.Count;
            session.Run("ReadGlobalModuleDataAction");
            session.Run("WriteGlobalModuleDataAction");
            session.Run("ReadLoggingAndGlobalModuleDataAction");
            session.Run("WriteLoggingAndGlobalModuleDataAction");
            // The combined read loads global before logging, while the combined write saves
            // logging before global, so the two pairs come in opposite orders.
            Assert.Equal(new[] { loadGlobal, saveGlobal, loadGlobal, loadLogging, saveLogging, saveGlobal },
                session.SentFrom(mark).Select(c => c.CommandId));
        }

        [Fact]
        public void GlobalModuleValuesSavedAndThenLoadedAreWhatTheModuleReadsBack()
        {
            using var session = new Session("ezairo-1.txt");
            session.Set("GlobalModules.StandbyModule.Enabled", "Boolean.True");
            session.Set("GlobalModules.StandbyModule.TimeThreshold_s", "2.5");
            session.Run("StandbyWriteAction");
            session.Run("WriteGlobalModuleDataAction");
            // At this point the module holds 4 while the saved global data still holds the 2.5
            // written before it.
            session.Set("GlobalModules.StandbyModule.TimeThreshold_s", "4");
            session.Run("StandbyWriteAction");

            // The expected 2.5 shows the global load puts the saved value back in the module
            // before StandbyReadAction reads it.
            session.Run("ReadGlobalModuleDataAction");
            session.Run("StandbyReadAction");
            Assert.Equal("2.5", session["GlobalModules.StandbyModule.TimeThreshold_s"].ValueAsString());
        }

        /// <summary>
        /// Ezairo names the calibration field; Wolverine addresses it by index, with an 8-bit mask
        /// on the low id bits.
        /// </summary>
        [Theory]
        [InlineData("ezairo-1.txt", "CalibrationModule.MicDelay_us", "30", 0x041, 0xFFF)]
        [InlineData("wolverine-1.txt", "CalibrationModule.4", "16", 0x3C, 0xFF)]
        public void CalibrationWrittenIsReadBackEqual(string file, string path, string value, long writeBase, long lowBitsMask)
        {
            using var session = new Session(file);
            session.Run("ReadCalibrationAction");
            // The old value is kept so it can be restored before the read-back, leaving the read
            // as the only way the written value returns.
            var before = session[path].ValueAsString();
            session.Set(path, value);
            // The mark comes after Set and before the write, so only the write's commands are
            // copied.
            var mark = session.Stand.Received.Count;
            session.Run("WriteCalibrationAction");

            CopyWritesToReads(session, mark, writeBase, lowBitsMask);
            session.Set(path, before);
            session.Run("ClearHistoryAction");
            session.Run("ReadCalibrationAction");
            Assert.Equal(value, session[path].ValueAsString());
        }

        [Fact]
        public void CalibrationWritesRefuseValuesTheTableCannotHoldAndWriteOutputBinsWhereTheFirmwareHasThem()
        {
            using (var session = new Session("wolverine-1.txt"))
            {
                session.Run("ReadCalibrationAction");
                session.Set("CalibrationModule.1", "200" + string.Concat(Enumerable.Repeat(",0", 63)));
                var mark = session.Stand.Received.Count;
                Assert.Throws<InvalidOperationException>(() => session.Run("WriteCalibrationAction"));
                Assert.Empty(session.SentFrom(mark));
            }
            using (var session = new Session("ezairo-3.txt"))
            {
                session.Run("ReadCalibrationAction");
                // The read puts the 16 points 500 Hz apart; one moved point breaks the even spacing the table needs.
                session.Set("CalibrationModule.Output_dB", session["CalibrationModule.Output_dB"].ValueAsString().Replace(",7500 ", ",7600 "));
                Assert.Throws<InvalidOperationException>(() => session.Run("WriteCalibrationAction"));
            }
            using (var session = new Session("ezairo-1.txt"))
            {
                session.Run("ReadCalibrationAction");
                var mark = session.Stand.Received.Count;
                session.Run("WriteCalibrationAction");
                // Output 112, 112, 113 dB in the first three output bins.
                Assert.Equal(0x707071, session.SentFrom(mark).Single(c => c.CommandId == 0x8000E1).Words[0]);
            }
        }

        [Fact]
        public void MdaReadsTheAreaAndOneSectionButNoSectionPastTheArea()
        {
            using var session = new Session("ezairo-1.txt");
            session.Run("MdaReadAction");
            Assert.StartsWith(SerialBytes + ",0,", session["MdaModule.MdaData"].ValueAsString());

            // The section index is an action property, written straight to its target rather than
            // through Set.
            var sectionIndex = session.Device.Actions["MdaGetSectionAction.SectionToGetIndex"];
            SerialisedPropertyItem.WriteValueToTarget(sectionIndex, "0");
            // Section 0 holds 48 bytes: the six serial bytes and 42 zeros.
            Assert.Equal(SerialBytes + string.Concat(Enumerable.Repeat(",0", 42)), session.Run("MdaGetSectionAction")["MdaSection"]);

            SerialisedPropertyItem.WriteValueToTarget(sectionIndex, "8"); // ezairo-1 has 8 MDA blocks, 0 to 7
            var mark = session.Stand.Received.Count;
            // The index check throws before any command, which the empty SentFrom confirms.
            Assert.Throws<InvalidOperationException>(() => session.Run("MdaGetSectionAction"));
            Assert.Empty(session.SentFrom(mark));
        }

        [Theory]
        [InlineData("ezairo-1.txt", 0x100, 0xFFF, 384)]
        [InlineData("wolverine-1.txt", 0x0E, 0xFF, 256)]
        public void MdaWrittenIsReadBackEqual(string file, long writeBase, long lowBitsMask, int length)
        {
            using var session = new Session(file);
            session.Run("MdaReadAction");
            Assert.StartsWith(SerialBytes + ",0,", session["MdaModule.MdaData"].ValueAsString());
            // Pattern 1, 8, 15, ... wrapping at 256, e.g. i = 37 gives 260 % 256 = 4, so every
            // value fits a byte and neighbours differ; 384 bytes on Ezairo, 256 on Wolverine.
            var bytes = string.Join(",", Enumerable.Range(0, length).Select(i => (i * 7 + 1) % 256));
            session.Set("MdaModule.MdaData", bytes);
            var mark = session.Stand.Received.Count;
            session.Run("MdaWriteAction");

            CopyWritesToReads(session, mark, writeBase, lowBitsMask);
            session.Run("ClearHistoryAction");
            session.Run("MdaReadAction");
            Assert.Equal(bytes, session["MdaModule.MdaData"].ValueAsString());
        }
    }
}
