/*
 * Receives the device's log messages, split into informational and error calls, each with a type.
 */
namespace Com.HP.App.HPTools.LogTools
{
    public interface ILogger
    {
        void LogInfo(string message, LogMessageType type);

        void LogError(string message, LogMessageType type);
    }
}
