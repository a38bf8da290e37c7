namespace CalraRen.Models
{
    /// <summary>
    /// Reply to the advert-count call; Info holds the count as text.
    /// </summary>
    public class AdCountModel
    {
        public string Status { get; set; }
        public string ProcName { get; set; }
        public string Info { get; set; }
    }
}
