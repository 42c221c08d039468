/*
 * Reads the usage-logging block from the device and writes the decoded values into the
 * usage-logging properties under the device's logging modules. It reads a fixed address for a word
 * count derived from the program count, and Word20BitToBytes unpacks the raw words into values.
 * Value 0 is the enabled flag. Values 1 and 3 onward are counts scaled by the logging period into
 * minutes, and value 2 is the activation count. If logging is disabled, only the flag is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.UsageLogging
{
	internal class WolverineUsageLoggingReadAction : EulearAction
	{
		public WolverineUsageLoggingReadAction(int numPrograms, int loggingPeriodMinutes)
		{
			NumPrograms = numPrograms;
			LoggingPeriodMinutes = loggingPeriodMinutes;
		}

		public int NumPrograms { get; private set; }
		public int LoggingPeriodMinutes { get; private set; }

		public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			//1 word for enabled
			//1 word for total time
			//1 word for activation count
			//1 word for each program time

			int numWordsToRead = (int) Math.Ceiling((3 + NumPrograms)/2.0*5);

			IEnumerable<long> readValues = eulearActionParams.ConnectionAgent.ReadData(0x04BF, numWordsToRead);	//1215 = 0x04BF

			// The usage-logging group must already exist under LoggingModules, as built by the
			// module definition. The indexer chain reaches it by identifier.
			var usageLoggingModule = eulearActionParams.DeviceToActOn.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.LoggingModules][PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.UsageLoggingModule];
			SetIntoProperties(usageLoggingModule, readValues);

			return EmptyActionResult;
		}

		public override PropertyGroup CreateActionDefinition()
		{
			return new PropertyGroup(PropertyItemIds.UsageLogging.UsageLoggingReadActionIds.Action);
		}

		public override bool IsPublic()
		{
			return true;
		}

		public override IEnumerable<string> GetTags()
		{
			return StandardTags.EmptyTags;
		}

		private void SetIntoProperties(PropertyItem usageLoggingModule, IEnumerable<long> readValues)
		{
			var data = Word20BitToBytes.Unpack(readValues).ToList();

			var isEnabled = usageLoggingModule[PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.Enabled];
			var totalTime_mins = usageLoggingModule[PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.TotalTime_mins];
			var activationCount = usageLoggingModule[PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.ActivationCount];
			var programTimes = usageLoggingModule[PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.ProgramTimes_mins];

			// The enabled flag is any nonzero first value.
			isEnabled.SetBool(data[0]!=0);
			if (!isEnabled.AsBool())
			{
				//save time and don't bother reading the rest, could be filled with 0xFF's.
				return;
			}
			// The stored count is multiplied by the logging period. For example, 30 periods of 10
			// minutes gives 300. The activation count on the next line is stored unscaled.
			totalTime_mins.SetDecimal(data[1] * LoggingPeriodMinutes);
			activationCount.SetDecimal(data[2]);
			// Program i reads data[3 + i] and writes item "i". With a disabled flag this loop
			// never runs, and the earlier values stay untouched.
			for (int programIndex = 0; programIndex < NumPrograms; programIndex++)
			{
				programTimes[programIndex.ToString()].SetDecimal(data[3 + programIndex] * LoggingPeriodMinutes);
			}
		}
	}
}
