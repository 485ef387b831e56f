using static Server.GlobalVariables;

namespace Server.Events
{
    /// <summary>
    /// A message to show the user, with an optional image.
    /// </summary>
    public class UserMessageEvent : BaseEventArgs
    {
        public string Header { get; set; }
        public string Message { get; set; }
        public string Image_path { get; set; }

        public UserMessageEvent(string header, string message, string image_path)
        {
            Header = header;
            Message = message;
            Image_path = image_path;
        }
    }

    /// <summary>
    /// A notification; only one of the four texts is filled. Clear removes those shown, and
    /// Action names what the user can do ("Burn." for a software update).
    /// </summary>
    public class UserNotificationEvent : BaseEventArgs
    {
        public string Notification { get; set; }
        public string Robot_user_message { get; set; }
        public string System_failure { get; set; }
        public string Stop_reason { get; set; }
        public bool Clear { get; set; }
        public string Action { get; set; }

        public UserNotificationEvent(string notification, string robot_user_message, string system_failure, string stop_reason, bool clear, string action)
        {
            Notification = notification;
            Robot_user_message = robot_user_message;
            System_failure = system_failure;
            Stop_reason = stop_reason;
            Clear = clear;
            Action = action;
        }
    }

    /// <summary>
    /// Progress of a download, burn or save; Percent is NaN when unknown and Text may be null.
    /// </summary>
    public class UpdateProgressBarEvent : BaseEventArgs
    {
        public ProcesState Proces_state { get; set; }
        public double Percent { get; set; }
        public string Text { get; set; }

        public UpdateProgressBarEvent(ProcesState proces_state, double percent, string text)
        {
            Proces_state = proces_state;
            Percent = percent;
            Text = text;
        }
    }

    /// <summary>
    /// End of a firmware burn.
    /// </summary>
    public class BurningResponseEvent : BaseEventArgs
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        public BurningResponseEvent(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }
}
