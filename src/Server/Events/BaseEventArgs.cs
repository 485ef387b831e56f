using System;

namespace Server.Events
{
    /// <summary>
    /// Base of every event sent through Manager.Publish; the Publisher stamps Publish_time just
    /// before the subscribers are called.
    /// </summary>
    public class BaseEventArgs : EventArgs
    {
        public DateTime Publish_time { get; set; }
    }
}
