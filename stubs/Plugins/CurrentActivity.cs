// Stand-in for Plugin.CurrentActivity: keeps the activity the head hands in.
namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation
    {
        public object Activity { get; set; }

        public void Init(object activity, object bundle)
        {
            Activity = activity;
        }
    }
}
