using System;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The Manager is static, so every test that touches it runs in this one collection.
    /// </summary>
    [CollectionDefinition("Manager")]
    public class ManagerCollection : ICollectionFixture<ConnectedRobot>
    {
    }

    /// <summary>
    /// The client's start as the README example does it: Client_up, an RX robot stand-in on a
    /// serial link, Add_new_device and Find_robot on its port, until the robot is connected.
    /// </summary>
    public sealed class ConnectedRobot : IDisposable
    {
        public const int TIMEOUT_MS = 20000;

        public SerialLink Link { get; } = new SerialLink("RX");

        public ConnectedRobot()
        {
            Manager.Client_up(GlobalVariables.ClientType.Robotools, "Robotools", "1.2.3", 7);
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot, Link.Port_name);
            // Then the connection thread reads the calibration state and the background thread
            // downloads the settings (after its network checks): the tests start when both are done.
            Wait_for<EepromParametersResponseEvent>(e => e.Full_settings && !e.Download_start, () =>
                Wait_for<CalibrationStateEvent>(e => true, () =>
                    Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RX_robot, () => Manager.Find_robot(true, Link.Port_name), 60000), 60000), 90000);
        }

        /// <summary>
        /// Runs the action and returns the first published event of type T that matches, or fails.
        /// </summary>
        public static T Wait_for<T>(Func<T, bool> match, Action action, int timeout = TIMEOUT_MS) where T : BaseEventArgs
        {
            T found = null;
            var arrived = new ManualResetEvent(false);
            EventHandler<BaseEventArgs> handler = (sender, e) =>
            {
                if (found == null && e is T t && match(t))
                {
                    found = t;
                    arrived.Set();
                }
            };
            Publisher.Instance.Raise_custom_event += handler;
            try
            {
                action();
                Assert.True(arrived.WaitOne(timeout), "no " + typeof(T).Name + " came");
                return found;
            }
            finally
            {
                Publisher.Instance.Raise_custom_event -= handler;
            }
        }

        /// <summary>
        /// The Manager's background thread runs a wake-up while this event is set (nothing public
        /// shows it).
        /// </summary>
        public static ManualResetEvent Background_thread_pause_event =>
            (ManualResetEvent)typeof(Manager).GetField("Robot_background_thread_pause_event", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Waits until the condition holds, or fails.
        /// </summary>
        public static void Wait_until(Func<bool> condition, string what, int timeout = TIMEOUT_MS)
        {
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(waited.ElapsedMilliseconds < timeout, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Link.Dispose();
        }
    }
}
