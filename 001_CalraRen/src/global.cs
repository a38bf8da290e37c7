/*
 * Defines the Newtonsoft.Json shapes that JSON responses are deserialized into: a list of image
 * URLs, a user profile with personal details and settings, and grouped lookup tables, plus a
 * minimal shape with only the fields the response classes share. In each response class, Status,
 * ProcName and ErrorDesc are marked Required.Always, so deserialization throws if any of them is
 * missing or null. Every other property is optional and keeps its default when absent. Nested
 * arrays carry repeated items: Images under the image result, Attriblist under the profile, and
 * Lookuptablelist rows inside each Lookuptablelistlist group.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CalraRen
{
    /// <summary>
    /// Holds only the three required fields, so it can read any JSON object that has them;
    /// Newtonsoft ignores extra properties by default, so a fuller response still deserializes into
    /// it.
    /// </summary>
    public class UnknownResponse
    {
        // UnknownResponse

        [JsonProperty("Status", Required = Required.Always)]
        public string Status { get; set; }

        [JsonProperty("ProcName", Required = Required.Always)]
        public string ProcName { get; set; }

        [JsonProperty("ErrorDesc", Required = Required.Always)]
        public string ErrorDesc { get; set; }
    }


    // Message Sent

    public class ImageMessageSentResponse
    {
        [JsonProperty("Status", Required = Required.Always)]
        public string Status { get; set; }

        [JsonProperty("ProcName", Required = Required.Always)]
        public string ProcName { get; set; }

        [JsonProperty("ErrorDesc", Required = Required.Always)]
        public string ErrorDesc { get; set; }

        /// <summary>
        /// Images must also be present and non-null, though an empty JSON array satisfies the rule
        /// and yields an empty list.
        /// </summary>
        [JsonProperty("Images", Required = Required.Always)]
        public List<Images> Images { get; set; }
    }

    public class Images
    {
        [JsonProperty("url", Required = Required.Always)]
        public string url { get; set; }
    }






    // Login User
    public class LoginUserObjects
    {
        [JsonProperty("Status", Required = Required.Always)]

        public string Status { get; set; }

        [JsonProperty("ProcName", Required = Required.Always)]
        public string ProcName { get; set; }

        /// <summary>
        /// Typed as object, so a string, a number or a nested JSON value all bind; under
        /// Required.Always only absence or an explicit null throws.
        /// </summary>
        [JsonProperty("ErrorDesc", Required = Required.Always)]
        public object ErrorDesc { get; set; }

        /// <summary>
        /// From here on nothing is required: a missing key leaves the default, so absent strings
        /// stay null.
        /// </summary>
        [JsonProperty("encUserGUID")]
        public string encUserGUID { get; set; }

        /// <summary>
        /// If EntryDate is absent it stays DateTime.MinValue rather than null, because the type is
        /// not nullable; UpdateDate and DOB behave the same way.
        /// </summary>
        [JsonProperty("EntryDate")]
        public DateTime EntryDate { get; set; }

        [JsonProperty("UpdateDate")]
        public DateTime UpdateDate { get; set; }

        [JsonProperty("GuidSecret")]
        public string GuidSecret { get; set; }

        //Personal Information
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("DOB")]
        public DateTime DOB { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("Passwd")]
        public string Passwd { get; set; }

        [JsonProperty("Street")]
        public string Street { get; set; }

        [JsonProperty("City")]
        public string City { get; set; }

        [JsonProperty("State")]
        public string State { get; set; }

        [JsonProperty("Zip")]
        public string Zip { get; set; }

        [JsonProperty("Country")]
        public string Country { get; set; }

        [JsonProperty("Phone")]
        public string Phone { get; set; }

        [JsonProperty("PhoneType")]
        public string PhoneType { get; set; }

        [JsonProperty("AccountType")]
        public string AccountType { get; set; }

        [JsonProperty("Lang")]
        public string Lang { get; set; }

        [JsonProperty("IPAddr")]
        public string IPAddr { get; set; }

        [JsonProperty("MeasureUnit")]
        public string MeasureUnit { get; set; }

        [JsonProperty("Height")]
        public string Height { get; set; }

        [JsonProperty("Weight")]
        public string Weight { get; set; }

        /// <summary>
        /// Attribute entries arrive as Id/Value string pairs; a missing AttribList leaves the array
        /// null, not empty.
        /// </summary>
        [JsonProperty("AttribList")]
        public Attriblist[] AttribList { get; set; }


        // Metrics
        [JsonProperty("SavePasswd")]
        public bool SavePasswd { get; set; }

        [JsonProperty("NotifySound")]
        public bool NotifySound { get; set; }

        [JsonProperty("NotifyVibrate")]
        public bool NotifyVibrate { get; set; }

        [JsonProperty("KeepAlive")]
        public bool KeepAlive { get; set; }

        [JsonProperty("ShowAge")]
        public bool ShowAge { get; set; }

        [JsonProperty("ActiveNews")]
        public bool ActiveNews { get; set; }

        [JsonProperty("Active")]
        public bool Active { get; set; }

        /// <summary>
        /// Missing counts read as 0, which cannot be told apart from a real zero.
        /// </summary>
        [JsonProperty("AdvertCount")]
        public int AdvertCount { get; set; }

        [JsonProperty("UnreadMessageCount")]
        public int UnreadMessageCount { get; set; }

        [JsonProperty("ExpiryDays")]
        public int ExpiryDays { get; set; }

        [JsonProperty("Blurlevel")]
        public double Blurlevel { get; set; }

        [JsonProperty("Obscurlevel")]
        public double Obscurlevel { get; set; }
    }

    public class Attriblist
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }

    //GetTables
    public class GetTablesObjects
    {
        [JsonProperty("Status", Required = Required.Always)]

        public string Status { get; set; }

        [JsonProperty("ProcName", Required = Required.Always)]
        public string ProcName { get; set; }

        [JsonProperty("ErrorDesc", Required = Required.Always)]
        public object ErrorDesc { get; set; }

        /// <summary>
        /// Optional, so a response without it deserializes with a null array; each element is a
        /// named group that holds its own rows.
        /// </summary>
        [JsonProperty("LookupTableListList")]
        public Lookuptablelistlist[] LookupTableListList { get; set; }
    }

    public class Lookuptablelistlist
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("FldName")]
        public string FldName { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("LookupTableList")]
        public Lookuptablelist[] LookupTableList { get; set; }
    }

    /// <summary>
    /// Leaf row of a lookup group: one Id with its Description.
    /// </summary>
    public class Lookuptablelist
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }
    }
}
