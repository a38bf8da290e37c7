namespace CalraRen
{
    /// <summary>
    /// The names of the page now shown and of the one shown before it.
    /// </summary>
    public static class GlobalResources
    {
        public static string _CurrentActivePage;
        public static string _PreviousActivePage;
    }
}
