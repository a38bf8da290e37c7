/*
 * Declares how shared code sends analytics events, either alone or with one key-value pair.
 */
namespace CalraRen.DependencyServices
{
    public interface IEventTracker
    {
        void SendEvent(string eventName);
        void SendEvent(string eventName, string key, string value);
    }
}
