using static Server.GlobalVariables;

namespace Server.Events
{
    /// <summary>
    /// A finished built-in test, with the errors it reported.
    /// </summary>
    public class BitTestResultsEvent : BaseEventArgs
    {
        public BIT Bit { get; set; }

        public BitTestResultsEvent(BIT bit)
        {
            Bit = bit;
        }
    }

    /// <summary>
    /// A production procedure the client has to carry out; the test waits until it is done.
    /// </summary>
    public class ProductionProcedureTestEvent : BaseEventArgs
    {
        public ProductionProcedures Production_procedures { get; set; }

        public ProductionProcedureTestEvent(ProductionProcedures production_procedures)
        {
            Production_procedures = production_procedures;
        }
    }

    /// <summary>
    /// A message (and image) to show during or at the end of a test, with the buttons to offer.
    /// </summary>
    public class TestResultEvent : BaseEventArgs
    {
        public Test Test { get; set; }
        public string Message { get; set; }
        public string Image_path { get; set; }
        public DialogsUserButton Ok_button { get; set; }
        public DialogsUserButton Cancel_button { get; set; }
        public bool Show_test_tree { get; set; }
        public bool Show_test_tree_text { get; set; }

        public TestResultEvent(Test test, string message, string image_path, DialogsUserButton ok_button, DialogsUserButton cancel_button, bool show_test_tree, bool show_test_tree_text)
        {
            Test = test;
            Message = message;
            Image_path = image_path;
            Ok_button = ok_button;
            Cancel_button = cancel_button;
            Show_test_tree = show_test_tree;
            Show_test_tree_text = show_test_tree_text;
        }
    }

    /// <summary>
    /// The running test's current command and parameter.
    /// </summary>
    public class UpdateTestResultEvent : BaseEventArgs
    {
        public Test Test { get; set; }
        public TestCommand Test_command { get; set; }
        public TestCommandParam Test_command_param { get; set; }

        public UpdateTestResultEvent(Test test, TestCommand test_command, TestCommandParam test_command_param)
        {
            Test = test;
            Test_command = test_command;
            Test_command_param = test_command_param;
        }
    }

    /// <summary>
    /// One result row for the test tree.
    /// </summary>
    public class UpdateTestTreeEvent : BaseEventArgs
    {
        public TestTreeType Test_tree { get; set; }
        public int Loop_index { get; set; }
        public bool Clear_tree { get; set; }
        public bool Retry_file_active { get; set; }
        public bool Calibration_file_active { get; set; }
        public bool Command_end { get; set; }
        public Test Test { get; set; }

        public UpdateTestTreeEvent(TestTreeType test_tree, int loop_index, bool clear_tree, bool retry_file_active, bool calibration_file_active, bool command_end, Test test)
        {
            Test_tree = test_tree;
            Loop_index = loop_index;
            Clear_tree = clear_tree;
            Retry_file_active = retry_file_active;
            Calibration_file_active = calibration_file_active;
            Command_end = command_end;
            Test = test;
        }
    }
}
