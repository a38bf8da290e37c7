// Stand-in for Plugin.CurrentActivity: accepts the activity the head hands in; nothing here asks for it.
namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation
    {
        public void Init(object activity, object bundle)
        {
        }
    }
}
