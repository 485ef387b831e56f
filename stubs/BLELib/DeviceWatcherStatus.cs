// Stands in for the WinRT enum Windows.Devices.Enumeration.DeviceWatcherStatus that BleAPI
// reports as its discovery state.
namespace Windows.Devices.Enumeration
{
    public enum DeviceWatcherStatus
    {
        Created = 0,
        Started = 1,
        EnumerationCompleted = 2,
        Stopping = 3,
        Stopped = 4,
        Aborted = 5
    }
}
