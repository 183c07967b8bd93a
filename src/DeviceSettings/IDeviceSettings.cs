/*
 * An interface with no members, used to type the settings that GetDeviceData and SetDeviceData
 * exchange.
 */
namespace Com.HP.App.Device.DeviceSettings
{
    public interface IDeviceSettings
    {
    }
}
