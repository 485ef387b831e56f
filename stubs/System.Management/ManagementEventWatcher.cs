// Stands in for System.Management.ManagementEventWatcher, EventArrivedEventArgs and
// EventArrivedEventHandler: while started, a background thread looks at this machine's serial ports
// every second (or every WITHIN seconds) and raises EventArrived for each change the query selects —
// Win32_DeviceChangeEvent with EventType 2 (a port appeared) or 3 (a port went), and
// __InstanceCreationEvent / __InstanceDeletionEvent whose TargetInstance is the Win32_PnPEntity
// that appeared or went.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject new_event)
        {
            NewEvent = new_event;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public class ManagementEventWatcher
    {
        private const ushort DEVICE_ARRIVAL = 2;
        private const ushort DEVICE_REMOVAL = 3;
        private const double DEFAULT_POLL_SECONDS = 1;

        private readonly EventQuery query;
        private readonly object start_lock = new object();
        private ManualResetEvent stop_event;

        public ManagementEventWatcher(string query) : this(new WqlEventQuery(query))
        {
        }

        public ManagementEventWatcher(EventQuery query)
        {
            this.query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        /// <summary>
        /// Starts watching from the current set of ports; a second Start while running does nothing.
        /// An event class other than the three above throws ManagementException.
        /// </summary>
        public void Start()
        {
            Wql wql = Wql.Parse(query.QueryString);
            string event_class = wql.Class_name.ToLowerInvariant();
            if (event_class != "win32_devicechangeevent" && event_class != "__instancecreationevent" && event_class != "__instancedeletionevent")
                throw new ManagementException("Invalid class " + wql.Class_name);

            lock (start_lock)
            {
                if (stop_event != null)
                    return;
                stop_event = new ManualResetEvent(false);
                ManualResetEvent stop = stop_event;
                TimeSpan interval = TimeSpan.FromSeconds(wql.Within_seconds ?? DEFAULT_POLL_SECONDS);
                Dictionary<string, ManagementObject> previous = Current_entities();

                Thread poller = new Thread(() =>
                {
                    while (!stop.WaitOne(interval))
                    {
                        Dictionary<string, ManagementObject> current = Current_entities();
                        foreach (ManagementBaseObject change in Changes(previous, current))
                        {
                            if (!stop.WaitOne(0) && wql.Matches(change))
                                EventArrived?.Invoke(this, new EventArrivedEventArgs(change));
                        }
                        previous = current;
                    }
                });
                poller.IsBackground = true;
                poller.Name = "ManagementEventWatcher";
                poller.Start();
            }
        }

        /// <summary>
        /// Ends the polling thread without waiting for it, so it may be called from an EventArrived
        /// handler.
        /// </summary>
        public void Stop()
        {
            lock (start_lock)
            {
                if (stop_event == null)
                    return;
                stop_event.Set();
                stop_event = null;
            }
        }

        private static Dictionary<string, ManagementObject> Current_entities()
        {
            return Local_machine.Pnp_entities().ToDictionary(x => (string)x["DeviceID"]);
        }

        /// <summary>
        /// For every entity that appeared: a device-change event (EventType 2, serial ports only) and
        /// an instance-creation event; for every one that went: EventType 3 and instance deletion.
        /// </summary>
        private static IEnumerable<ManagementBaseObject> Changes(Dictionary<string, ManagementObject> previous, Dictionary<string, ManagementObject> current)
        {
            foreach (KeyValuePair<string, ManagementObject> added in current.Where(x => !previous.ContainsKey(x.Key)))
            {
                if ((string)added.Value["PNPClass"] == "Ports")
                    yield return Device_change(DEVICE_ARRIVAL);
                yield return Instance_event("__InstanceCreationEvent", added.Value);
            }
            foreach (KeyValuePair<string, ManagementObject> removed in previous.Where(x => !current.ContainsKey(x.Key)))
            {
                if ((string)removed.Value["PNPClass"] == "Ports")
                    yield return Device_change(DEVICE_REMOVAL);
                yield return Instance_event("__InstanceDeletionEvent", removed.Value);
            }
        }

        private static ManagementBaseObject Device_change(ushort event_type)
        {
            ManagementBaseObject change = new ManagementBaseObject("Win32_DeviceChangeEvent");
            change.Add("EventType", event_type, CimType.UInt16);
            return change;
        }

        private static ManagementBaseObject Instance_event(string class_name, ManagementObject target)
        {
            ManagementBaseObject instance_event = new ManagementBaseObject(class_name);
            instance_event.Add("TargetInstance", target, CimType.Object);
            return instance_event;
        }
    }
}
