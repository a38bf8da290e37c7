/*
 * Two property-only classes with no logic: CreateMessageResponse holds a created message's status,
 * error text, string identifiers and body, and nests CImage arrays for full-size and thumbnail
 * images.
 */
using System;

namespace CalraRen
{
    public class CreateMessageResponse
    {
        public string Status { get; set; }
        public string ProcName { get; set; }
        public string ErrorDesc { get; set; }
        public string encAdvertGuid { get; set; }
        public string encUserGuid { get; set; }
        public string encUserGuid2 { get; set; }
        public string encLastMessageGuid { get; set; }
        public string encMessageGUID { get; set; }
        /// <summary>
        /// Typed as object, so any value, including null, can be stored, and callers must check the
        /// runtime type before using it.
        /// </summary>
        public object EntryDate { get; set; }
        public object UpdateDate { get; set; }
        public long MessageType { get; set; }
        public long Lat { get; set; }
        public long Lng { get; set; }
        public string Body { get; set; }
        public string IpAddr { get; set; }
        /// <summary>
        /// Nothing here ties the lengths or order of Images and ThumbImages together, and either
        /// may be null.
        /// </summary>
        public CImage[] Images { get; set; }
        public CImage[] ThumbImages { get; set; }
        public object ImageUrl { get; set; }
        public object ThumbImageUrl { get; set; }
    }

    public class CImage
    {
        public long Cnt { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// Image content is held as a string, separate from the Uri in Url.
        /// </summary>
        public string ImageData{ get; set; }
        public Uri Url { get; set; }
        public object Description { get; set; }
    }

}
