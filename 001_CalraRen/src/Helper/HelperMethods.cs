/*
 * Wraps the app's signed server traffic and some page helpers behind one shared instance. Each
 * request URL goes through MakeRequest, which appends a UTC timestamp and the user GUID, signs the
 * result with an HMAC keyed by Settings.UserSecret, and prepends the server address. The Server*
 * methods then send the request and return the raw body. The background calls parse its JSON
 * Status and turn failures into a fallback value instead of throwing. AddStatRows creates value
 * labels tagged with field names, and ShowStats later finds those labels by attribute id to fill
 * them.
 */
using FFImageLoading;
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLCrypto;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using CalraRen.Models;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace CalraRen.Helper
{
    public class HelperMethods
    {
        static HelperMethods helperMethods;
        /// <summary>
        /// Created on first access and returned on every later one, so all callers share a single
        /// instance; the values it works with come from Settings and Constants.
        /// </summary>
        public static HelperMethods Instance
        {
            get
            {
                if (helperMethods == null)
                {
                    helperMethods = new HelperMethods();
                }
                return helperMethods;
            }
        }
        #region Server calls
        /// <summary>
        /// Despite the name, this sends oJson as a UTF-8 JSON body with POST. The body is returned
        /// whatever the HTTP status; a timeout after 20 seconds or a network failure surfaces as an
        /// exception for the caller to catch.
        /// </summary>
        public async Task<string> ServerGetAsync(string originalUrl, JObject oJson)
        {
            string getCallUrl = MakeRequest(originalUrl);
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);
            var response = await client.PostAsync(getCallUrl, new StringContent(oJson.ToString(), Encoding.UTF8, "application/json"));
            string responseString = response.Content.ReadAsStringAsync().Result;
            return responseString;
        }
        /// <summary>
        /// Same flow with a GET and no body, so parameters travel only in the signed query string.
        /// </summary>
        public async Task<string> ServerGetRequestAsync(string originalUrl)
        {
            string getCallUrl = MakeRequest(originalUrl);
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);
            var response = await client.GetAsync(getCallUrl);
            string responseString = response.Content.ReadAsStringAsync().Result;
            return responseString;
        }
        public async Task<string> ServerPostAsync(string originalUrl, List<KeyValuePair<string, string>> keys)
        {
            string getCallUrl = MakeRequest(originalUrl);
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);
            client.DefaultRequestHeaders.Add("Accept", "application/x-www-form-urlencoded");
            var request = new HttpRequestMessage(HttpMethod.Post, getCallUrl);
            request.Content = new FormUrlEncodedContent(keys);
            var response = await client.SendAsync(request);
            string responseString = response.Content.ReadAsStringAsync().Result;
            return responseString;
        }
        #endregion

        #region Cryptography and timestamp
        /// <summary>
        /// The '&amp;' joins only form valid parameters if url already holds a query string. ts and
        /// huid are added before signing, so both fall inside the HMAC, which covers this relative
        /// part but not Settings.MainServerURL. Any exception yields an empty string rather than a
        /// partial URL.
        /// </summary>
        public string MakeRequest(string url)
        {
            string serverUrl = "";
            try
            {
                string timestamp = getTimeStamp();
                url = url + "&ts=" + timestamp + "&huid=" + Settings.UserGuid;
                string hmac = MakeHmac(url);
                serverUrl = Settings.MainServerURL + url + hmac;
            }
            catch (Exception)
            {

            }
            return serverUrl;
        }
        /// <summary>
        /// Builds the year followed by two-digit month, day, hour, minute and second; month 3, day
        /// 7 at 9:04:05 gives "...0307090405", and the zero padding keeps every field at a fixed
        /// width.
        /// </summary>
        private string getTimeStamp()
        {
            string timestamp = "";
            try
            {
                var dt = System.DateTime.UtcNow;
                string month = dt.Month.ToString();
                string day = dt.Day.ToString();
                string hour = dt.Hour.ToString();
                string minute = dt.Minute.ToString();
                string second = dt.Second.ToString();
                if (month.Length < 2) month = "0" + month;
                if (day.Length < 2) day = "0" + day;
                if (hour.Length < 2) hour = "0" + hour;
                if (minute.Length < 2) minute = "0" + minute;
                if (second.Length < 2) second = "0" + second;
                timestamp = dt.Year.ToString() + month + day + hour + minute + second;
            }
            catch (Exception)
            {

            }
            return timestamp;
        }
        /// <summary>
        /// Computes HMAC-SHA256 over the UTF-8 bytes of data, keyed by the UTF-8 bytes of
        /// Settings.UserSecret. "X2" writes each of the 32 bytes as two hex digits, which gives 64
        /// lowercase characters. The result carries the "&amp;hmac=" prefix so MakeRequest can
        /// concatenate it directly.
        /// </summary>
        public string MakeHmac(string data)
        {
            string hmacStr = "";
            byte[] keyByte = Encoding.UTF8.GetBytes(Settings.UserSecret);
            byte[] messageBytes = Encoding.UTF8.GetBytes(data);
            var macAlgorithmProvider = WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(MacAlgorithm.HmacSha256);
            var hash = macAlgorithmProvider.CreateHash(keyByte);
            hash.Append(messageBytes);
            byte[] mac = hash.GetValueAndReset();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < mac.Length; i++)
            {
                sb.Append(mac[i].ToString("X2"));
            }
            hmacStr = sb.ToString();
            hmacStr = hmacStr.Replace("-", "").ToLower();
            return "&hmac=" + hmacStr;
        }
        #endregion

        #region BackGround Calls
        /// <summary>
        /// Picks a calendar icon name from Info, which arrives as "a|b" and is summed. "3|4" gives
        /// 7 and "calendaricon_7", or "calendaricon_on_7" when isOn is set. Above 9 the name ends
        /// in "_9_plus", and 0 gives no suffix. A failed request gives "calendaricon" without
        /// consulting isOn.
        /// </summary>
        public async Task<string> GetExpiredAds(bool isOn = false)
        {
            int expiredAds = 0;
            string getCallResponse = "";
            string getCallUrl = APIs.GET_ADVERT_STATUS;

            try
            {
                getCallResponse = await ServerGetRequestAsync(getCallUrl);
            }
            catch (Exception)
            {
                return "calendaricon";
            }
            try
            {
                CalendarBadge expiredAdJson = JsonConvert.DeserializeObject<CalendarBadge>(getCallResponse);
                string status = expiredAdJson.Status;
                // The list is rebuilt on each successful parse from indices 0 to n-1, capped at
                // twelve entries because the break comes after index 11 is added: n = 20 gives 0
                // through 11, and n = 5 gives 0 through 4.
                Constants.expired_ads_ids.Clear();
                // Fewer than two parts or non-numeric text throws and lands in the catch, which
                // returns the zero-count icon.
                string[] info = expiredAdJson.Info.Split('|');
                expiredAds = int.Parse(info[0].ToString()) + int.Parse(info[1].ToString());
                for (int i = 0; i < expiredAds; i++)
                {
                    Constants.expired_ads_ids.Add(i);
                    if (i > 10)
                        break;
                }
                return await Task.FromResult(expiredAds > 9 ? isOn ? "calendaricon_on_9_plus" : "calendaricon_9_plus" : expiredAds == 0 ? isOn ? "calendaricon_on" : "calendaricon" : (isOn ? "calendaricon_on_" : "calendaricon_") + expiredAds);
            }
            catch (Exception)
            {
                return isOn ? "calendaricon_on" : "calendaricon";
            }

        }
        /// <summary>
        /// Repeats the login post with the stored credentials, device token and version; phonetype
        /// is "FCM" on Android and "APNS" elsewhere. On "ACK" it returns the server's unread count
        /// and also stores AdvertCount and ExpiryDays in Settings. Any other reply or failure
        /// returns the cached Settings.UnReadMessageCount.
        /// </summary>
        public async Task<int> GetUnreadMessageCount(bool isOn = false)
        {
            int unreadMessages = Settings.UnReadMessageCount;
            string version = Settings.AppCurrentVersion;
            string getCallResponse = "";
            string getCallUrl = APIs.LOGIN_USER;
            var nvc = new List<KeyValuePair<string, string>>();
            nvc.Add(new KeyValuePair<string, string>("email", Settings.UserEmail));
            nvc.Add(new KeyValuePair<string, string>("passwd", Settings.UserPassword));
            nvc.Add(new KeyValuePair<string, string>("AppCenterGUID", Settings.DeviceToken));
            nvc.Add(new KeyValuePair<string, string>("version", version));
            nvc.Add(new KeyValuePair<string, string>("phonetype", Device.RuntimePlatform == Device.Android ? "FCM" : "APNS"));
            try
            {
                // A failed post leaves the body empty, so no status is read below and the cached
                // count comes back.
                getCallResponse = await ServerPostAsync(getCallUrl, nvc);
            }
            catch (Exception)
            {

            }
            string status = "";
            try
            {
                UnknownResponse userInfo = JsonConvert.DeserializeObject<UnknownResponse>(getCallResponse);
                try
                {
                    status = userInfo.Status;
                }
                catch (Exception) { }
                if (status == "ACK")
                {
                    LoginUserObjects user = JsonConvert.DeserializeObject<LoginUserObjects>(getCallResponse);
                    unreadMessages = user.UnreadMessageCount;
                    Settings.AdvertCount = user.AdvertCount;
                    Settings.ExpiryDays = user.ExpiryDays.ToString();

                }
            }
            catch (Exception)
            {
                return unreadMessages;
            }
            return unreadMessages;
        }
        /// <summary>
        /// Returns true only when the server acknowledges the posted position. A stored position is
        /// reused when both coordinates parse above zero. Otherwise a fresh fix at best accuracy is
        /// requested and saved. Denied permission, a locating error, a zero coordinate or an empty
        /// UserGuid return false before anything is posted.
        /// </summary>
        public async Task<bool> UpdateLocation()
        {
            string lat = "", lng = "";
            bool wasUpdated = false;
            string getCallUrl = APIs.REGISTER_USER_LOCATION;
            try
            {
                // Only an explicit Denied stops here; other statuses, and an exception from the
                // check itself, go on to locating.
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
                if (status == PermissionStatus.Denied)
                {
                    return false;
                }
            }
            catch (Exception) { }
            Location location = new Location();
            try
            {
                // Coordinates at or below zero count as missing, so a stored negative latitude or
                // longitude triggers a fresh fix on every call; an unparsable stored value throws
                // into the catch-all below.
                if (double.Parse(Settings.LastPositionLatitude) <= 0 || double.Parse(Settings.LastPositionLongitude) <= 0)
                {
                    var request = new GeolocationRequest(GeolocationAccuracy.Best);
                    CancellationTokenSource cts = new CancellationTokenSource();
                    location = await Geolocation.GetLocationAsync(request, cts.Token);
                    if (location != null)
                    {
                        lat = location.Latitude.ToString();
                        lng = location.Longitude.ToString();
                        Settings.LastPositionLatitude = lat;
                        Settings.LastPositionLongitude = lng;
                    }
                    else
                    {
                        lat = "0";
                        lng = "0";
                    }
                }
                else
                {
                    location.Latitude = double.Parse(Settings.LastPositionLatitude);
                    location.Longitude = double.Parse(Settings.LastPositionLongitude);
                    lat = Settings.LastPositionLatitude.ToString();
                    lng = Settings.LastPositionLongitude.ToString();
                }

            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                Debug.Write(fnsEx.Message);
                return await Task.FromResult(wasUpdated);
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                Debug.Write(fneEx.Message);
                return await Task.FromResult(wasUpdated);
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                Debug.Write(pEx.Message);
                return await Task.FromResult(wasUpdated);
            }
            catch (Exception ex)
            {
                // Unable to get location
                Debug.Write(ex.Message);
                return await Task.FromResult(wasUpdated);
            }
            var nvc = new List<KeyValuePair<string, string>>();
            try
            {
                // When no fix was obtained, location is null here, so reading Latitude throws and
                // the catch returns false; the "0" strings set above are never posted.
                if (location.Latitude == 0 || location.Longitude == 0 || string.IsNullOrEmpty(Settings.UserGuid))
                    return await Task.FromResult(wasUpdated);
                nvc.Add(new KeyValuePair<string, string>("lat", lat));
                nvc.Add(new KeyValuePair<string, string>("lng", lng));
                nvc.Add(new KeyValuePair<string, string>("encuserguid", Settings.UserGuid));
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);
                return await Task.FromResult(wasUpdated);
            }
            try
            {
                var result = await ServerPostAsync(getCallUrl, nvc);
                wasUpdated = JsonConvert.DeserializeObject<UnknownResponse>(result).Status == "ACK";
            }
            catch (Exception)
            {
                wasUpdated = false;
            }

            return await Task.FromResult(wasUpdated);
        }
        /// <summary>
        /// Registers Settings.DeviceToken against the user GUID; true only for an "ACK" reply,
        /// false for any other reply or exception.
        /// </summary>
        public async Task<bool> UpdateDeviceToken()
        {
            bool wasUpdated = false;
            string getCallUrl = APIs.REGISTER_USER_TOKEN;
            var nvc = new List<KeyValuePair<string, string>>();
            nvc.Add(new KeyValuePair<string, string>("AppCenterGUID", Settings.DeviceToken));
            nvc.Add(new KeyValuePair<string, string>("encuserguid", Settings.UserGuid));
            try
            {
                var result = await ServerPostAsync(getCallUrl, nvc);
                wasUpdated = JsonConvert.DeserializeObject<UnknownResponse>(result).Status == "ACK";
            }
            catch (Exception)
            {
                wasUpdated = false;
            }
            return await Task.FromResult(wasUpdated);
        }
        #endregion

        #region Permissions
        /// <summary>
        /// The rationale query's result is ignored. When the status is not Granted, permission is
        /// requested once, and the result is whether the final status is Granted.
        /// </summary>
        public async Task<bool> CheckCameraPermission()
        {
            bool allowed = true;
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            if (status != PermissionStatus.Granted)
            {
                await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera);
                allowed = false;
                status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
            }
            if (status == PermissionStatus.Granted)
            {
                allowed = true;
            }
            return await Task.FromResult(allowed);
        }
        /// <summary>
        /// Uses the same check-then-request flow with storage permission on Android and photos
        /// permission on every other platform.
        /// </summary>
        public async Task<bool> CheckGalleryPermission()
        {
            bool allowed = true;
            if (Device.RuntimePlatform == Device.Android)
            {
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage);
                    allowed = false;
                    status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }
                if (status == PermissionStatus.Granted)
                {
                    allowed = true;
                }
            }
            else
            {
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos);
                    allowed = false;
                    status = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>();
                }
                if (status == PermissionStatus.Granted)
                {
                    allowed = true;
                }
            }
            return await Task.FromResult(allowed);
        }
        #endregion

        /// <summary>
        /// A height in centimetres as the pages show it: whole feet and the inches rounded, e.g.
        /// 170 gives "5ft 7in".
        /// </summary>
        public string ConvertToFT(int centimetres)
        {
            // Rounding happens once on total inches before the split, so 182 cm is 71.65, which
            // rounds to 72 and gives "6ft 0in" rather than "5ft 12in".
            int inches = (int)Math.Round(centimetres / 2.54);
            return (inches / 12).ToString() + "ft " + (inches % 12).ToString() + "in";
        }

        /// <summary>
        /// Rounds to whole pounds, e.g. 70 kg × 2.2046 = 154.32 gives "154".
        /// </summary>
        public string ConvertToLB(double kg)
        {
            return Math.Round(kg * 2.2046, 0).ToString();
        }

        /// <summary>
        /// Builds one stats row per lookup table in the layout and returns the value labels, each
        /// carrying its field name in ClassId.
        /// </summary>
        public List<Label> AddStatRows(GetTablesObjects tables, StackLayout layout)
        {
            var labels = new List<Label>();
            // Clearing first means a repeated call replaces the rows. The returned labels follow
            // the order of tables.LookupTableListList.
            layout.Children.Clear();
            foreach (var table in tables.LookupTableListList)
            {
                // ShowStats finds this label by ClassId; if two tables share a FldName, Find
                // returns only the first of them.
                Label valueLabel = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, TextColor = Color.Gray, Text = "", FontSize = 14, ClassId = table.FldName };
                StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                row.Children.Add(new Label { HorizontalOptions = LayoutOptions.Start, TextColor = Color.Gray, Text = table.Description, FontSize = 14 });
                row.Children.Add(valueLabel);
                labels.Add(valueLabel);
                layout.Children.Add(new Frame { Margin = 0, Padding = 3, BackgroundColor = Color.FromHex("#2E2020"), BorderColor = Color.FromHex("#4D9C8888"), HorizontalOptions = LayoutOptions.FillAndExpand, Content = row });
            }
            return labels;
        }

        /// <summary>
        /// Shows the ad owner's age, height, weight and attributes in their labels, a "No Response"
        /// in grey, and returns the summary of the answered ones, e.g. "21 YO | 168cm | Athletic | ".
        /// </summary>
        public string ShowStats(AdDetailsObject ad, Label ageLabel, Label heightLabel, Label weightLabel, List<Label> statLabels)
        {
            // "No Response" maps to 0, and other non-numeric text throws FormatException to the
            // caller; a real 0 also displays as "No Response".
            int height = ad.Height == "No Response" ? 0 : int.Parse(ad.Height);
            double weight = ad.Weight == "No Response" ? 0 : double.Parse(ad.Weight);
            bool metric = Settings.UserMeasurementUnit == "Metric";
            // new DateTime() is the start of year 1, so adding the time lived lands in year 1 plus
            // whole years, and subtracting 1 gives the age; 20 years 11 months lands in year 21
            // and shows 20. Any unit setting other than "Metric" shows feet and pounds.
            string summary = ShowStat(ageLabel, ad.ShowAge ? ((new DateTime() + (DateTime.Now - ad.DOB)).Year - 1) + " YO" : "No Response")
                + ShowStat(heightLabel, height == 0 ? "No Response" : metric ? height + "cm" : ConvertToFT(height))
                + ShowStat(weightLabel, weight == 0 ? "No Response" : metric ? weight + "kg" : ConvertToLB(weight) + "lb");
            foreach (Attriblist attrib in ad.AttribList)
            {
                // An attribute matching no label passes null, and ShowStat then only adds its
                // value to the summary.
                summary += ShowStat(statLabels.Find(l => l.ClassId == attrib.Id), attrib.Value);
            }
            return summary;
        }

        string ShowStat(Label label, string value)
        {
            if (label != null)
            {
                label.Text = value;
                label.TextColor = value == "No Response" ? Color.FromHex("#5D5B5B") : Color.White;
            }
            return value == "No Response" ? "" : value + " | ";
        }

        /// <summary>
        /// Returns true only for "ACK". "ERR" with "BADADVERT", any other status, a failed request
        /// (which leaves the body empty) and an unparsable reply all give false. tid is appended
        /// only when non-empty.
        /// </summary>
        public async Task<bool> ReportAdvert(string id, int code, string tid = "")
        {
            bool wasUpdated = false;
            string getCallResponse = "";
            string getCallUrl = APIs.FLAG_ADVERT + "&aid=" + id + "&fo=" + code;
            if (!string.IsNullOrEmpty(tid))
                getCallUrl = getCallUrl + "&tid=" + tid;
            try
            {
                getCallResponse = await ServerGetRequestAsync(getCallUrl);
            }
            catch (Exception)
            {
                wasUpdated = false;
            }
            try
            {
                Models.CalendarBadge res = JsonConvert.DeserializeObject<Models.CalendarBadge>(getCallResponse);
                if (res.Status == "ACK")
                {
                    wasUpdated = true;
                }
                else if (res.Status == "ERR" && res.ErrorDesc == "BADADVERT")
                    wasUpdated = false;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            return await Task.FromResult(wasUpdated);
        }
        /// <summary>
        /// Returns Info as an integer on "ACK", and 0 for other statuses, failed requests or
        /// non-integer Info.
        /// </summary>
        public async Task<int> GetAdCount()
        {
            int count = 0;
            string getCallResponse = "";
            string getCallUrl = APIs.GET_ADVERT_COUNT;
            try
            {
                getCallResponse = await ServerGetRequestAsync(getCallUrl);
            }
            catch (Exception)
            {
                return count;
            }
            try
            {
                Models.AdCountModel res = JsonConvert.DeserializeObject<Models.AdCountModel>(getCallResponse);
                string status = res.Status;
                if (status == "ACK")
                {
                    count = int.Parse(res.Info);
                    return count;
                }
            }
            catch (Exception)
            {
                return count;
            }
            return count;
        }

    }
}
