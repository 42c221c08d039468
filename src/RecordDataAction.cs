using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Base class for record modules. Records are created automatically to capture and save a PropertyItem's
    /// state together with a value in the FittingTable. For instance, records allow saving the state of the
    /// InputModule, even if the level of other modules is 0.
    /// </summary>
    internal abstract class RecordDataAction : EulearAction
    {
        public abstract FittingTableItem GetFittingTableItem(PropertyItem program);

        public abstract void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program);

        /// <summary>
        /// Always throws; callers must go through GetFittingTableItem and SetFromFittingTable
        /// instead.
        /// </summary>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Record modules are handled through GetFittingTableItem and SetFromFittingTable, not as regular actions.
            throw new InvalidOperationException("Invalid operation. RecordDataAction should not be invoked as regular action");
        }

        #region Accessors

        /// <summary>
        /// Not public: record actions are created automatically by module definitions and are found
        /// by the RecordDataAction tag, not listed to API users.
        /// </summary>
        public override bool IsPublic()
        {
            return false;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.RecordDataAction };
        }

        #endregion
    }
}
