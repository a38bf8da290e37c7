/*
 * Supplies the request targets for the app server. The base addresses are read from the
 * CALRAREN_SERVER environment variable on every access and fall back to built-in hosts, and the
 * qr= constants are appended after the "?".
 */
using System;

namespace CalraRen.Helper
{
    /// <summary>
    /// The server's base address and the query names of its calls. Each name is the first pair of
    /// a query that is appended to a base address ending in "?".
    /// </summary>
    public static class APIs
    {
        /// <summary>
        /// This is a property rather than a constant, so a change to CALRAREN_SERVER takes effect
        /// on the next access. Callers append query pairs directly, so an override must also end in
        /// "?".
        /// </summary>
        public static string MAIN_URL => Environment.GetEnvironmentVariable("CALRAREN_SERVER") ?? "https://appapi.example/appserver?";
        /// <summary>
        /// With no override, the public static map endpoint is used. With an override, the path is
        /// resolved against the server's host, and the leading "/" replaces any path it had. new
        /// Uri throws if the override is not an absolute URI.
        /// </summary>
        public static string STATIC_MAP_URL => Environment.GetEnvironmentVariable("CALRAREN_SERVER") == null ? "https://maps.googleapis.com/maps/api/staticmap?" : new Uri(new Uri(MAIN_URL), "/maps/api/staticmap?").ToString();
        public const string VERSION = "1";

        /// <summary>
        /// Each constant holds only the first query pair, so further parameters follow as
        /// "&amp;name=value".
        /// </summary>
        public const string LOGIN_USER = "qr=loginuser";
        public const string CREATE_USER = "qr=createuser";
        public const string FORGOT_PASSWORD = "qr=forgotpassword";
        public const string GET_USER = "qr=getuser";
        public const string EDIT_USER = "qr=edituser";
        public const string DELETE_USER = "qr=deleteuser";
        public const string REGISTER_USER_LOCATION = "qr=registeruserlocation";
        public const string REGISTER_USER_TOKEN = "qr=registerusertoken";
        public const string GET_TABLES = "qr=gettables";

        public const string SEARCH_ADVERT = "qr=searchadvert";
        public const string CREATE_ADVERT = "qr=createadvert";
        public const string EDIT_ADVERT = "qr=editadvert";
        public const string GET_ADVERT = "qr=getadvert";
        public const string GET_ADVERT_COUNT = "qr=getadvertcount";
        public const string GET_ADVERT_STATUS = "qr=getadvertstatus";
        public const string ACTIVATE_ADVERT = "qr=activateadvert";
        public const string DEACTIVATE_ADVERT = "qr=deactivateadvert";
        public const string DELETE_ADVERT = "qr=deleteadvert";
        public const string FLAG_ADVERT = "qr=flagadvert";

        public const string SEARCH_MESSAGE = "qr=searchmessage";
        public const string CREATE_MESSAGE = "qr=createmessage";
        public const string CREATE_MESSAGE_PICTURE = "qr=createmessagepicture";
        public const string CREATE_MESSAGE_LOCATION = "qr=createmessagelocation";
        public const string SET_USER_HISTORY_DELETE_DATE = "qr=setuserdeletehistorydate";
        public const string SET_MORE_REPLIES = "qr=setmorerepliesadvert";
    }
}
