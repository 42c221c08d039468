/*
 * Wraps one command id as a public action with no parameters: running it sends the command with no
 * data words over the connection agent, then runs a callback with the same parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Eulear action that simply executes a fixed command with no further arguments
    /// </summary>
    internal class SimpleCommandAction : EulearAction
    {
        /// <summary>
        /// Passes a do-nothing callback, so DoAction only sends the command.
        /// </summary>
        public SimpleCommandAction(int commandId, string actionName) : this(commandId, actionName, _ => { }) { }

        public SimpleCommandAction(int commandId, string actionName, Action<EulearActionParams> postSendAction)
        {
            this.CommandId = commandId;
            this.ActionName = actionName;
            this.PostSendAction = postSendAction;
        }

        public int CommandId { get; private set; }

        public string ActionName { get; private set; }

        private Action<EulearActionParams> PostSendAction { get; set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            eulearActionParams.ConnectionAgent.SendData(this.CommandId, Enumerable.Empty<long>());
            // Runs only after SendData returns; an exception from the send skips it.
            this.PostSendAction(eulearActionParams);
            return Enumerable.Empty<PropertyItem>();
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // An empty group named after the action, as there is nothing to set.
            return new PropertyGroup(this.ActionName);
        }

        public override bool IsPublic()
        {
            return true;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }
    }
}
