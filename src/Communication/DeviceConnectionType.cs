/*
 * Tells whether a device is reached over the network or over USB.
 */
namespace Com.HP.App.Device.Communication
{
    public enum DeviceConnectionType
    {
        Network,
        Usb
    };
}
