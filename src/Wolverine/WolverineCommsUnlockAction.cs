/*
 * Unlocks device communications in one send-then-check exchange. The unlock code comes from the
 * base CommsUnlockAction and is padded to twelve 20-bit words. Those words are packed to bytes and
 * sent as command 0x4A. The response is then read back, and the base failure exception is thrown
 * if it shows no unlock. On success no property items are returned.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
  internal class WolverineCommsUnlockAction : CommsUnlockAction   
  {
    private const int wolverineCommsUnlockCommand = 0x4A;
    private const int wolverineCommsFormResponseSize = 0x015e;

    public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
    {
      var commsUnlockCode = GetCommsUnlockCode(eulearActionParams);

      var dataSentInUnlockCommsCommand = SendUnlockCommsCommandAndReturnDataSent(eulearActionParams, commsUnlockCode);
      ThrowIfUnlockCommsFailed(eulearActionParams, dataSentInUnlockCommsCommand);

      return new PropertyItem[]{};
    }

    private static ICollection<long> SendUnlockCommsCommandAndReturnDataSent(EulearActionParams eulearActionParams, long commsUnlockCode)
    {
      // ToList fixes the packed bytes once, because the same list is sent and its Count then sets
      // the size of the response read.
      var dataToSend = CreateDataToSend(commsUnlockCode).ToList();
      eulearActionParams.ConnectionAgent.SendData(wolverineCommsUnlockCommand, dataToSend); 
      return dataToSend;
    }

    private static IEnumerable<long> CreateDataToSend(long commsUnlockCode)
    {
      // The single code becomes the first of twelve words and the remaining eleven are zero, so
      // the packed block always has the same length.
      var dataAsWords = new[] { commsUnlockCode }.PadOrTruncate(12, 0);
      return Word20BitToBytes.Pack(dataAsWords);
    }

    private static void ThrowIfUnlockCommsFailed(EulearActionParams eulearActionParams, ICollection<long> dataSentInUnlockCommsCommand)
    {
      var responseDataForCheck = eulearActionParams.ConnectionAgent.ReadData(wolverineCommsFormResponseSize,
                                                                             dataSentInUnlockCommsCommand.Count);

      // The first three response values are ignored. If every later value is zero, or there are no
      // later values (All is true on an empty sequence), the unlock counts as failed.
      bool didUnlockFail = responseDataForCheck.Skip(3).All(x => x == 0);
      if (didUnlockFail)
      {
        ThrowCommsUnlockFailException(eulearActionParams);
      }
    }
  }
}
