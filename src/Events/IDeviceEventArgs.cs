/*
 * Interface exposing one read-only DevicePropertys value for event argument types.
 */
namespace ObviTix.Events
{
    using ObviTix.Entity;

    public interface IDeviceEventArgs
    {
        DevicePropertys DevicePropertys { get; }
    }
}
