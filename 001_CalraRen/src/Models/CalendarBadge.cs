namespace CalraRen.Models
{
    /// <summary>
    /// Reply to the advert-status and flag calls. For the status call Info is "N|M", two counts
    /// whose sum is the number on the calendar badge.
    /// </summary>
    public class CalendarBadge
    {
        public string Status { get; set; }
        public string ProcName { get; set; }
        public string ErrorDesc { get; set; }
        public string Info { get; set; }
    }
}
