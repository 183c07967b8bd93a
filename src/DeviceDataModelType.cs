/*
 * Names the data model a device follows; WsType is its only value.
 */
namespace Com.HP.App.Device
{
    public enum DeviceDataModelType
    {
        WsType
    };
}
