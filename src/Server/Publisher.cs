using Server.Events;
using System;

namespace Server
{
    /// <summary>
    /// One shared event hub; Instance hands out the single shared object, though the public
    /// constructor still allows others.
    /// </summary>
    public class Publisher 
    {
	    /// <summary>
	    /// Volatile so the double-checked lock in Instance does not see a half-built object.
	    /// </summary>
	    private static volatile Publisher instance;
        private static readonly object lockObj = new object();

        public static Publisher Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new Publisher();
                        }
                    }
                        
                }
                return instance;
            }
        }
        public event EventHandler<BaseEventArgs> Raise_custom_event;

        public void Publish(BaseEventArgs e)
        {
            On_raise_custom_event(e);
        }
        protected virtual void On_raise_custom_event(BaseEventArgs e)
        {
            // Copy taken so a subscriber leaving between the null check and the call cannot cause
            // a null call.
            EventHandler<BaseEventArgs> raiseEvent = Raise_custom_event;

            // Event will be null if there are no subscribers 
            if (raiseEvent != null)
            {
                // Invoke the Event handler(s).
                // The publish time property of the Event Args gives Event
                // Handlers all registered to this event, the time when the 
                // Raise Custom Event was raised. The Subscriber of the Event
                // can then use this time stamp to calculate the actual latency
                // of the event.
                e.Publish_time = DateTime.Now;

                // Handlers run on the publishing thread, so a Windows Forms subscriber must
                // marshal to its UI thread.
                raiseEvent(this, e);
            }
        }
        // Constructor
        public Publisher()
        {
        }
    }
}
