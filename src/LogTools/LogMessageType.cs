/*
 * Kind of a log message: debugging or informational.
 */
namespace Com.HP.App.HPTools.LogTools
{
    public enum LogMessageType
    {
        Debugging,
        Informational
    };
}
