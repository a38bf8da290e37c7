using System;
using System.Collections.Generic;

namespace CalraRen
{
    /// <summary>
    /// Reply to an advert search: one page of the ads found.
    /// </summary>
    public class AdSearchObject
    {
        public string Status { get; set; }
        public string ProcName { get; set; }
        public string ErrorDesc { get; set; }
        public List<AdSearchResult> Results { get; set; }
    }

    /// <summary>
    /// One ad found by a search. Cnt is its photo count, MessageCnt the messages the searching
    /// user has on it; MeetTime is null for an ad without a set time.
    /// </summary>
    public class AdSearchResult
    {
        public string encAdvertGUID { get; set; }
        public string encUserGUID { get; set; }
        public string Headline { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string ThumbUrl { get; set; }
        public int Cnt { get; set; }
        public bool Host { get; set; }
        public bool Owner { get; set; }
        public bool ImagesUnlocked { get; set; }
        public int MessageCnt { get; set; }
        public DateTime? MeetTime { get; set; }
        public int IsOnline { get; set; }
    }
}
