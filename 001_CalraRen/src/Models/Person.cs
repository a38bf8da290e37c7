using Xamarin.Forms;

namespace CalraRen.Models
{
    /// <summary>
    /// One ad row of the browsing, day and ads-manager lists. MessageID carries whatever the list
    /// that built the row packs into it.
    /// </summary>
    public class Person
    {
        public string AdID { get; set; }
        public string MessageID { get; set; }
        public string Headline { get; set; }
        public string Description { get; set; }
        public string HeadlineTextColor { get; set; }
        public string HostTravelImage { get; set; }
        public string M4MBadge { get; set; }
        public string AdImage { get; set; }
        public string ImageLocked { get; set; }
        public string PhotoCount { get; set; }
        public int IsOnline { get; set; }
        public bool Owner { get; set; }
        public bool IsHidden { get; set; }
        public bool HideAdLabelText { get; set; }
        public string HideAdButtonSource { get; set; }
        public string TotalReplies { get; set; }
        public bool Expired { get; set; }
        public bool Flagged { get; set; }
        public string ExpiryDate { get; set; }
        public string FinalAdStatus { get; set; }
        public GridLength EndOfAdSpacing { get; set; }
    }
}
