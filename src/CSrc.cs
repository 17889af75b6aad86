#region ================================================================================================================
#endregion

namespace StateEngineCrank
{
    /// <summary>Utility methods used for writing code into the auto-genrated files.</summary>
    internal class CSrc
    {
        #region Utility Methods -------------------------------------------------------------------
        /// <summary>The facing length of inline comments in source code.</summary>
        public const int COL_COMMENT = 52;

        /// <summary>Prefix for logging initial transisitions.</summary>
        public const string STR_LOG_INIT = "LOG_ADD_{0}(TRACE_STATE, (EVENT_NONE << 8) + {1});";

        /// <summary>Prefix for logging transition messages.</summary>
        public const string STR_LOG_MESSAGE = "LOG_ADD_{0}(TRACE_STATE, ({1} << 8) + {2});";

        /// <summary>Prefix for logging terminal transisitions.</summary>
        public const string STR_LOG_TERM = "LOG_ADD_{0}(TRACE_STATE, ({1} << 8) + STATE_{2}_NONE);";

        /// <summary>Returns a string composed of four "space" characters times the number of levels.</summary>
        public static string Indent(int indent_levels = 1)
        {
            // Four spaces per level; a level of 0 gives an empty string.
            return new string(' ', 4 * indent_levels);
        }
        #endregion
    }
}
