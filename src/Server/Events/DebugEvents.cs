using System;
using System.Collections.Generic;
using static Server.GlobalVariables;

namespace Server.Events
{
    /// <summary>
    /// Result of reading a debug file: the series of the "100 " parameter rows (undefined), the
    /// standard rows with their time stamps, the rows without and with a time stamp, and the
    /// window around the automatic stop (zero when none was asked for).
    /// </summary>
    public class DebugFileAnalizeEvent : BaseEventArgs
    {
        public List<DebugFileDataType> Undefined_debug_file_data { get; set; }
        public List<DateTimeStringPair> Standard_debug_file_data { get; set; }
        public List<string> Fixed_debugs { get; set; }
        public List<string> Unfixed_debugs { get; set; }
        public TimeSpan auto_stop_time_span { get; set; }
    }

    /// <summary>
    /// Which parts of the debug window are shown, and the debug options.
    /// </summary>
    public class DebugWindowConfigurationEvent : BaseEventArgs
    {
        public bool Show_params { get; set; }
        public bool Show_raw_data { get; set; }
        public bool Show_selection { get; set; }
        public bool Show_graph { get; set; }
        public bool Enable_excel_file { get; set; }
        public bool Debug_auto_start { get; set; }
        public bool Robot_sleep_mode { get; set; }

        public DebugWindowConfigurationEvent(bool show_params, bool show_raw_data, bool show_selection, bool show_graph, bool enable_excel_file, bool debug_auto_start, bool robot_sleep_mode)
        {
            Show_params = show_params;
            Show_raw_data = show_raw_data;
            Show_selection = show_selection;
            Show_graph = show_graph;
            Enable_excel_file = enable_excel_file;
            Debug_auto_start = debug_auto_start;
            Robot_sleep_mode = robot_sleep_mode;
        }
    }
}
