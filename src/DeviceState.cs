/*
 * Condition of a device; Good is its only value.
 */
namespace Com.HP.App.Device
{
    public enum DeviceState
    {
        Good
    };
}
