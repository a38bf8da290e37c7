/*
 * Holds a server reply that JsonConvert deserializes by property name. The advert and user calls
 * in AdCreation and AdRSVP use it, and they read Status first.
 */
using System;
using System.Collections.Generic;

namespace CalraRen
{
    /// <summary>
    /// Reply to the advert and user calls. Status, ProcName and ErrorDesc come with every reply;
    /// the other fields only with the calls that return an advert or a user.
    /// </summary>
    public class AdDetailsObject
    {
        /// <summary>
        /// Callers treat only "ACK" as success; any other value is handled as a failure.
        /// </summary>
        public string Status { get; set; }
        public string ProcName { get; set; }
        public string ErrorDesc { get; set; }

        public string encAdvertGUID { get; set; }
        public string OwnerGUID { get; set; }
        public bool Owner { get; set; }
        public bool Host { get; set; }
        public string Category { get; set; }
        public string Headline { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Null means the ad has no meet time, which AdCreation shows as open time with no date.
        /// </summary>
        public DateTime? MeetTime { get; set; }
        public bool OpenTime { get; set; }
        public DateTime EntryDate { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Radius { get; set; }

        public bool Active { get; set; }
        public bool Expired { get; set; }
        public bool Flagged { get; set; }
        public bool FlaggedByUser { get; set; }
        public bool IsDeleted { get; set; }

        public int MessageCnt { get; set; }
        public int MessageUserCnt { get; set; }
        public bool ImagesUnlocked { get; set; }
        /// <summary>
        /// AdCreation fills its five photo slots from the first five URLs here. AdRSVP sends the
        /// first one, or an empty string if there is none, with each message.
        /// </summary>
        public List<ServerImage> Images { get; set; }
        public List<ServerImage> ThumbImages { get; set; }

        public DateTime DOB { get; set; }
        public bool ShowAge { get; set; }
        public string Height { get; set; }
        public string Weight { get; set; }
        public List<Attriblist> AttribList { get; set; }
        public int IsOnline { get; set; }
        public bool ShowIsOnline { get; set; }
        public int UnreadMessageCount { get; set; }
        public NotifyAdvertNearbyList[] NotifyAdvertNearbyList { get; set; }
    }
}
