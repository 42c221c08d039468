/*
 * Sends the BLE RequestNotification subcommand with an empty payload. This overload of SendData
 * takes no command history argument, and the action returns no properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.BleUtilities
{
	class RequestNotificationAction : BleUtilitiesAction
	{
		public override PropertyItems.PropertyGroup CreateActionDefinition()
		{
			return new PropertyItems.PropertyGroup(PropertyItems.PropertyItemIds.BleUtilities.RequestNotificationActionIds.Action);
		}

		public override IEnumerable<PropertyItems.PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			var connectionagent = eulearActionParams.ConnectionAgent;

			// Empty payload; the command id alone carries the request.
			connectionagent.SendData(GetCommand(Subcommand.RequestNotification), Enumerable.Empty<long>());

			return EmptyActionResult;
		}

		public override IEnumerable<string> GetTags()
		{
			return StandardTags.EmptyTags;
		}

		public override bool IsPublic()
		{
			return true;
		}
	}
}
