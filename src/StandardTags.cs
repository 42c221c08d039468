/*
 * Holds the fixed tag strings used to label modules and actions, plus a shared empty tag list for
 * actions that carry no tags.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    internal static class StandardTags
    {
        /// <summary>
        /// One shared zero-length array, so every caller that returns it gets the same instance and
        /// nothing is allocated.
        /// </summary>
        public static readonly IEnumerable<string> EmptyTags = new string[0];

        public static readonly string ProgramModule = "programModule";

        public static readonly string GlobalModule = "globalModule";

        public static readonly string LoggingModule = "loggingModule";

        public static readonly string TopLevelModule = "topLevelModule";

        public static readonly string InputModule = "inputModule";

        public static readonly string RecordDataAction = "recordDataAction";

        public static readonly string AfterSetRecordDataAction = "afterSetRecordDataAction";

        public static readonly string ProgramModuleSubmitAction = "programModuleSubmitAction";

        public static readonly string GainAdjustAction = "gainAdjust";

        public static readonly string InputModeNameIdAction = "inputModeNameIdAction";
    }
}
