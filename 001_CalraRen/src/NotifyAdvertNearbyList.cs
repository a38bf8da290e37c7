namespace CalraRen
{
    /// <summary>
    /// One nearby-ad notification switch of the user: Id names the category, Value whether it is on.
    /// </summary>
    public class NotifyAdvertNearbyList
    {
        public string Id { get; set; }
        public bool Value { get; set; }
    }
}
