/*
 * Holds one message reply together with the listing details attached to it, plus two nested record
 * types for attributes and images. None of the classes contains logic; each property just stores
 * what is assigned.
 */
using System;

namespace CalraRen
{
    public class GetMessageResponse
    {
        public string Status { get; set; }
        public string ProcName { get; set; }
        /// <summary>
        /// Typed as object rather than string, so it can hold any value, including a non-string
        /// structure. Callers must check its runtime type before treating it as text.
        /// </summary>
        public object ErrorDesc { get; set; }
        public string EncMessageGuid { get; set; }
        public DateTimeOffset EntryDate { get; set; }
        public DateTimeOffset UpdateDate { get; set; }
        public string EncUserGuid { get; set; }
        public string EncUserGuid2 { get; set; }
        public string EncLastMessageGuid { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// The only nullable date in this class, so a missing meeting time stays null instead of
        /// becoming a default DateTimeOffset.
        /// </summary>
        public DateTimeOffset? MeetTime { get; set; }
        public bool Host { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public long Radius { get; set; }
        public string Category { get; set; }
        public string Headline { get; set; }
        public string Description { get; set; }
        public string Zip { get; set; }
        public string Height { get; set; }
        public bool ImagesUnlocked { get; set; }
        public string Weight { get; set; }
        public GetMsgAttribList[] AttribList { get; set; }
        public MsgImage[] Images { get; set; }
    }
    public class GetMsgAttribList
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }
    public class MsgImage
    {
        public long Cnt { get; set; }
        public string ContentType { get; set; }
        public Uri Url { get; set; }
        public string Description { get; set; }
        public object ImageData { get; set; }
    }
}
