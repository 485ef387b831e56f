using Prism.Events;

namespace Server.Events
{
    /// <summary>
    /// Sent through Manager.EventAggregator (not Manager.Publish) once a newer client setup has
    /// been downloaded; the event type is also its own payload.
    /// </summary>
    public class NewVersionAvailableEvent : PubSubEvent<NewVersionAvailableEvent>
    {
        public string Version { get; set; }
        public string Setup_file { get; set; }
        public bool Is_mandatory { get; set; }

        public NewVersionAvailableEvent()
        {
        }

        public NewVersionAvailableEvent(string version, string setup_file, bool is_mandatory)
        {
            Version = version;
            Setup_file = setup_file;
            Is_mandatory = is_mandatory;
        }
    }
}
