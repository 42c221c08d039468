/*
 * Forwards sends and reads to a Connection with verbose logging, and adds caching driven by a
 * CommandHistory. A history-aware send is skipped when the history shows the same command and
 * values were already sent. A history-aware read returns the stored data when its count matches
 * the request. On any connection failure the whole history is cleared before the exception is
 * rethrown, and each successful transfer is recorded so that later calls can reuse it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi
{
  internal class DefaultConnectionAgent : ConnectionAgent
  {
    public DefaultConnectionAgent(Connection connection)
    {
      Connection = connection;
      Logger = new TraceSourceLogger(typeof(DefaultConnectionAgent).FullName);
    }

    private Logger Logger { get; set; }

    private Connection Connection { get; set; }

    public override void SendData(Int64 commandId, IEnumerable<Int64> values)
    {
      Logger.LogEvent(LogEventType.Verbose, () => "SendData: " + GetCommandIdAndDataLogMessage(commandId, values));
      Connection.SendData(commandId, values);
    }

    private static string GetCommandIdAndDataLogMessage(Int64 commandId, IEnumerable<Int64> values)
    {
      // The X8 format pads to at least eight hex digits, so 255 logs as 0x000000FF, while a
      // negative value prints all sixteen digits.
      return "0x" + commandId.ToString("X8") + ": " + values.ToCommaString(l => "0x" + l.ToString("X8"));
    }

    public override void SendData(Int64 commandId, IEnumerable<Int64> values, CommandHistory commandHistory)
    {
      // Materialising the values once means the history check, the send and the history update all
      // see the same values, even when the input is a lazy sequence.
      var valuesList = values as IList<long> ?? values.ToList();
      if (commandHistory.IsAlreadySent(commandId, valuesList))
      {
        Logger.LogEvent(LogEventType.Verbose, () => "SendData: " + GetFoundInHistoryCommandIdAndDataLogMessage(commandId, valuesList, commandHistory));
        return;
      }

      try
      {
        SendData(commandId, valuesList);
      }
      catch
      {
        // Any failure discards the whole history, not just this command's entry, before the
        // original exception propagates unchanged.
        commandHistory.Clear();
        throw;
      }

      commandHistory.Set(commandId, valuesList);
    }

    private static string GetFoundInHistoryCommandIdAndDataLogMessage(Int64 commandId, IEnumerable<Int64> values, CommandHistory commandHistory)
    {
      return GetCommandIdAndDataLogMessage(commandId, values) + ": Found in CommandHistory(" + commandHistory.Id + ")";
    }

    public override IEnumerable<Int64> ReadData(Int64 commandId, Int32 numValues)
    {
      var retval = Connection.ReadData(commandId, numValues).ToList();
      Logger.LogEvent(LogEventType.Verbose, () => "ReadData: " + GetCommandIdAndDataLogMessage(commandId, retval));
      return retval;
    }

    public override IEnumerable<Int64> ReadData(Int64 commandId, Int32 numValues, CommandHistory commandHistory)
    {
      var cachedData = commandHistory.DataFor(commandId).ToList();
      // Only an exact count match is a hit: if 4 values are cached and 8 are requested, the
      // connection is read, and its 8 values replace the cached entry.
      if (cachedData.Count == numValues)
      {
        Logger.LogEvent(LogEventType.Verbose, () => "ReadData: " + GetFoundInHistoryCommandIdAndDataLogMessage(commandId, cachedData, commandHistory));
        return cachedData;
      }

      List<Int64> newData;
      try
      {
        newData = ReadData(commandId, numValues).ToList();
      }
      catch (Exception)
      {
        commandHistory.Clear();
        throw;
      }

      commandHistory.Set(commandId, newData);
      return newData;
    }
  }
}
