/*
 * Public actions that enable or disable the ProgramRAM command history. Each wraps a
 * SimpleCommandAction built from a command id, an action id and a callback that changes that
 * history. The base constructor is private, so the nested Enable and Disable types, created
 * through their Create methods, are the only instances. KeylockAction forwards DoAction and the
 * action definition to the wrapped action.
 */
using System.Collections.Generic;

using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    class KeylockAction : EulearAction
    {
        internal class Enable : KeylockAction
        {
            public static Enable Create(int commandId)
            {
                // Enable only sets IsEnabled. Entries already held in the ProgramRAM history are
                // kept.
                return new Enable(new SimpleCommandAction(
                    commandId,
                    KeylockActionIds.Enable.Action,
                    eulearActionParams => eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM].IsEnabled = true));
            }

            private Enable(SimpleCommandAction simpleCommandAction) : base(simpleCommandAction)
            {
            }
        }

        internal class Disable : KeylockAction
        {
            public static Disable Create(int commandId)
            {
                return new Disable(new SimpleCommandAction(
                    commandId,
                    KeylockActionIds.Disable.Action,
                    eulearActionParams =>
                    {
                        // Disabling also clears the ProgramRAM history. A later Enable therefore
                        // does not bring back entries recorded before the disable.
                        eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM].IsEnabled = false;
                        eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM].Clear();
                    }));
            }

            private Disable(SimpleCommandAction simpleCommandAction) : base(simpleCommandAction)
            {
            }
        }

        /// <summary>
        /// Private, so only the nested Enable and Disable types can derive from KeylockAction and
        /// create one.
        /// </summary>
        private KeylockAction(SimpleCommandAction simpleCommandAction)
        {
            SimpleCommandAction = simpleCommandAction;
        }

        /// <summary>
        /// Read-only view of the wrapped action's command id, so callers can see which command this
        /// instance was built with.
        /// </summary>
        public int CommandId
        {
            get { return SimpleCommandAction.CommandId; }
        }

        private SimpleCommandAction SimpleCommandAction { get; set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            return SimpleCommandAction.DoAction(eulearActionParams);
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return SimpleCommandAction.CreateActionDefinition();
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
